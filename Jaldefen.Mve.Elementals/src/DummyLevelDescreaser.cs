/*
 * Forwards the object on "Input" to "Output" unchanged. The output port is created when a source
 * connects, typed like that source, and removed on any disconnection. Execute updates the input
 * before reading it and passes IsDataSame along so downstream modules know whether the data
 * changed.
 */
using Jaldefen.Mve.Core;
using Jaldefen.Mve;

namespace Jaldefen.Mve.Elementals
{
	/// <summary>
	/// Module which decrease the level of input data object.
	/// </summary>
	internal class DummyLevelDescreaser : Module
	{
		/// <summary>
		/// with its negative port (input) and positive port (output)
		/// </summary>
		public DummyLevelDescreaser() : base()
		{
			AddInPort("Input",typeof(Core.IDataObject),true,false);
			PortConnecting+=new Module.PortConnectingEventHandler(DummyLevelDescreaser_PortConnecting);
			PortDisconnecting+=new PortDisconnectingEventHandler(DummyLevelDescreaser_PortDisconnecting);
		}

		#region Events

		/// <summary>
		/// Is called when disconnecting some port. When "Input" port is disconnected its
		/// output positive port "Output" is removed.
		/// </summary>
		private void DummyLevelDescreaser_PortDisconnecting(object source, InPort portTo, out bool allowed)
		{
			allowed=true;
			// The module has only one input, so any disconnection concerns "Input" and the output
			// is dropped with it.
			RemoveOutPort("Output");
		}

		/// <summary>
		/// Is called when connecting some port. When "Input" port is connected its
		/// output positive port "Output" is added.
		/// </summary>
		private void DummyLevelDescreaser_PortConnecting(object source, OutPort portFrom, InPort portTo, out bool allowed)
		{
			allowed=true;
			// Output takes the source port's type, so downstream sees the same type as upstream.
			AddOutPort("Output",portFrom.PortType);

		}

		#endregion

		/// <summary>
		/// Performs module's action.
		/// </summary>
		public override void Execute() 
		{
			UpdateInput("Input");

			SetOutput("Output", GetInput("Input"),IsDataSame("Input"));
		}
	}
}
