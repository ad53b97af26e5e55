/*
 * Routes one of two inputs to a single "Output". Execute takes the selector from the Control port
 * when it is linked, otherwise from the Control property. A value of 0 forwards "Input 0" and any
 * other value forwards "Input 1". The first data input connection creates Output, typed like the
 * connecting source, and every data input connection retypes both data inputs to the source's type.
 * Once both data inputs are disconnected, Output is removed and the inputs take IDataObject again.
 */
using Jaldefen.Mve.Core;
using Jaldefen.Mve;
using Jaldefen.Mve.Numerics;

namespace Jaldefen.Mve.Elementals
{
	/// <summary>
	/// Module switches data from its two ports depending on control port
	/// </summary>
	internal class GenericJunction : Module
	{
		private bool changed;
		
		/// <summary>
		/// Selector value: 0 picks Input 0; any other value, including negatives, picks Input 1.
		/// </summary>
		private int control;

		private InPort input0;
		private InPort input1;
		private OutPort output;
		public int Control
		{
			get
			{
				return control;
			}
			set
			{
				control=value;
				changed=true;
			}
		}

		/// <summary>
		/// with positive ports (input[0] and input[1]) and with negative ports (output)  
		/// </summary>
		public GenericJunction() : base()
		{
			AddInPort("Input 0",typeof(Core.IDataObject),true,false);
			AddInPort("Input 1",typeof(Core.IDataObject),true,false);
			AddInPort("Control",typeof(Integer),false,true);
			input0=GetInPort("Input 0");
			input1=GetInPort("Input 1");
			PortConnecting+=new Module.PortConnectingEventHandler(GenericJunction_PortConnecting);
			PortDisconnecting+=new PortDisconnectingEventHandler(GenericJunction_PortDisconnecting);
		}

		/// <summary>
		/// Is called when disconnecting some port. When the last linked "Input" port is disconnected
		/// the output negative port "Output" is removed and both inputs take IDataObject again.
		/// </summary>
		private void GenericJunction_PortDisconnecting(object source, InPort portTo, out bool allowed)
		{
			allowed=true;
			if(portTo==input0)
			{
				if(input1.Link==null)
				{
					RemoveOutPort("Output");
					output=null;
					input1.PortType=typeof(Core.IDataObject);
					input0.PortType=typeof(Core.IDataObject);
				}
			}
			
			if(portTo==input1)
			{
				if(input0.Link==null)
				{
					RemoveOutPort("Output");
					output=null;
					input1.PortType=typeof(Core.IDataObject);
					input0.PortType=typeof(Core.IDataObject);
				}
			}						
		}


		/// <summary>
		/// Is called when connecting some port. When one of the "Input" ports is connected its
		/// output negative port "Output" is added.
		/// </summary>
		private void GenericJunction_PortConnecting(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			allowed=true;
			// The Control port leaves Output and the data inputs as they are.
			if(portTo!=input0 && portTo!=input1)
				return;
			// Output is created on the first connection after both inputs were free.
			if(output==null)
			{
				AddOutPort("Output",portFrom.PortType);
				output=GetOutPort("Output");
			}
			input0.PortType=portFrom.PortType;
			input1.PortType=portFrom.PortType;
		}


		/// <summary>
		/// Performs module's action.
		/// </summary>
		public override void Execute() 
		{
			// A linked Control port overrides the property on every run and overwrites the stored
			// field, so the last received value remains after the link is removed.
			if(GetInPort("Control").Link!=null)			
			{
				Integer i=(Integer)GetInput("Control");
				// a switch by the Control input marks Output changed, as one by the property does
				changed|=(i.Value==0)!=(control==0);
				control=i.Value;
			}
			if(control==0)
			{
				// Only the selected input is updated this run; the other input is not touched.
				UpdateInput("Input 0");
				// IsDataSame of the chosen input tells downstream whether the forwarded object
				// changed; a switch of input since the last run marks it changed too.
				SetOutput("Output", GetInput("Input 0"),IsDataSame("Input 0")&&!changed);
			}											
			else
			{
				UpdateInput("Input 1");
				SetOutput("Output", GetInput("Input 1"),IsDataSame("Input 1")&&!changed);
			}
			changed=false;
		}
	}
}
