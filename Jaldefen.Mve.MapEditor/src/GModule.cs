using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.MapEditor;

namespace Jaldefen.Mve.MapEditor
{
	#region class GModule
	/// <summary>
	/// Graphic representation of <see cref="Jaldefen.Mve.Core.Module"/>.
	/// </summary>
	public class GModule : Control
	{
		#region events

		#region OrientationChanged event

		internal delegate void OrientationChangedCallBack (int moduleOrientation);
		internal event OrientationChangedCallBack OnOrientationChangedEvent;

		#endregion

		#endregion
		#region size costants

		/// <summary>
		/// Width of drawing frame around <see cref="GModule"/>.
		/// </summary>
		internal const int SIZE_EDGE = 1;

		#endregion
		#region private fields

		private GMap gMap;
		private Module module;
		private GContent gContent;

		#endregion
		#region constructors

		internal GModule (GMap gMap, Module module, ArrayList tmpGOutPorts)
		{
			this.gMap    = gMap;
			this.module  = module;

			TabStop = false;

			SetStyle (ControlStyles.UserPaint |
			          ControlStyles.AllPaintingInWmPaint |
			          ControlStyles.DoubleBuffer, true);

			gContent = new GContent (this);
			gContent.Location = new Point (11, 0);
			gContent.Parent = this;

			// handlers
			OnOrientationChangedEvent += new OrientationChangedCallBack (OnOrientationChanged);

			module.PortsChanged += new Module.PortsChangedEventHandler (OnPortsChanged);


			// vytvorit porty
			foreach (InPort inPort in module.InPorts)
			{
				GInPort gInPort = new GInPort (this, inPort);
				gInPort.Parent = this;

				// vytvorit pripadne spojeni
				if (tmpGOutPorts != null && inPort.Link != null)
				{
					GConnection gConnection = new GConnection (gMap, inPort.Link, gInPort);
					this.gMap.GConnections.Add (gConnection);

					foreach (ControlPoint controlPoint in inPort.Path)
						gConnection.Add (new GControlPoint (gConnection, controlPoint));
				}
			}

			foreach (OutPort outPort in module.OutPorts)
			{
				GOutPort gOutPort = new GOutPort (this, outPort);
				gOutPort.Parent = this;

				// pridat na seznam pro vytvoreni virtualnich spojeni
				if (tmpGOutPorts != null)
					tmpGOutPorts.Add (gOutPort);
			}

			// nastavit orientaci
			if (OnOrientationChangedEvent != null)
				OnOrientationChangedEvent (this.module.Orientation);

			this.module.StateChanged        += new Module.StateChangedEventHandler        (OnStateChanged);
			this.module.ProgressInfoChanged += new Module.ProgressInfoChangedEventHandler (OnProgressInfo);
		}

		internal GModule (GMap gMap, Module module) : this (gMap, module, null)
		{}

		#endregion
		#region protected methods


		/// <summary>
		/// Appends a new <see cref="GPort"/> to the end of this module.
		/// </summary>
		/// <param name="port">Source port.</param>
		/// <returns>Graphic representation of <see cref="Port"/>.</returns>
		internal GPort AddPort (Port port)
		{
			GPort gPort;
			if (port is InPort)
				gPort = new GInPort (this, (InPort)port);

			else if (port is OutPort)
				gPort = new GOutPort (this, (OutPort)port);

			else
				return null;

			gPort.Parent = this;

			// spocitat pozici, orderer a zapsat do tabulky permutaci
			int position = gPort.Port.Position;

			if (position == -1)
			{
				if (gPort is GInPort)
					position = 0;

				else // gPort is GOutPort
					position = 2;
			}

			gPort.AssignedPosition = position;

			// uchovavani seznamu poradi
			if (Module.PortPermutations[position] != null)
			{
				gPort.AssignedOrder = Module.PortPermutations[position].Count;

				Module.PortPermutations[position].Add (gPort.AssignedOrder);
			}
			else
			{
				Module.PortPermutations[position] = new System.Collections.Generic.List<int> ();

				gPort.AssignedOrder = 0;

				Module.PortPermutations[position].Add (0);
			}

			ModuleUpdate ();

			return gPort;
		}

		/// <summary>
		/// Removes the given port from this module.
		/// </summary>
		/// <param name="gPort">Port to remove</param>
		internal void RemovePort (GPort gPort)
		{
			// disconnect port first
			if (gPort is GInPort)
			{
				GConnection gConnection = ((GInPort)gPort).Link;

				if (gConnection != null)
				{
					if (gConnection.GOutPort != null)
						gConnection.GOutPort.GConnections.Remove (gConnection);

					gMap.GConnections.Remove (gConnection);
				}
			}
			else if (gPort is GOutPort)
			{
				foreach (GConnection gConnection in ((GOutPort)gPort).GConnections)
				{
					if (gConnection.GInPort != null)
						gConnection.GInPort.Link = null;

					gMap.GConnections.Remove (gConnection);
				}
			}
			else
				return;

			// remove port
			if (gPort.AssignedPosition > -1 && Module.PortPermutations[gPort.AssignedPosition] != null)
			{
				System.Collections.Generic.List<int> orderList = Module.PortPermutations[gPort.AssignedPosition];
				int value = orderList[gPort.AssignedOrder];

				orderList.RemoveAt (gPort.AssignedOrder);

				for (int i = 0; i < orderList.Count; i++)
					if (orderList[i] > value)
						orderList[i] = orderList[i] - 1;
			}

			Controls.Remove (gPort);
			gPort.Dispose ();

			ModuleUpdate ();
		}

		#endregion
		#region public methods

		/// <summary>
		/// Finds the graphical representation of <see cref="Port"/>.
		/// </summary>
		/// <param name="port">Source port.</param>
		/// <returns>Graphic representation of <see cref="Port"/>.</returns>
		internal GPort FindPort (Port port)
		{
			foreach (Control control in Controls)
			{
				if (control is GPort && ((GPort)control).Port == port)
					return (GPort)control;
			}
			return null;
		}

		/// <summary>
		/// Redraws the background of this module.
		/// </summary>
		/// <param name="evn">Information about the event.</param>
		protected override void OnPaintBackground (PaintEventArgs evn)
		{
			Graphics gr = evn.Graphics;
			gr.FillRectangle (GContent.BrushC,  0, 0, Width, Height);
			gr.DrawRectangle (GContent.PenDD, 0, 0, Width - 1, Height - 1);
		}
		

		private void OnPortsChanged (object source, Port port, PortChangeType change)
		{
			switch (change)
			{
				case PortChangeType.Add :
					AddPort (port);
					break;

				case PortChangeType.Remove :
					RemovePort (FindPort (port));
					break;

				case PortChangeType.RenameType :
					GPort gPortRT = FindPort (port);
					if (gPortRT != null)
						gPortRT.UpdateType ();
					break;

				case PortChangeType.PositionOrder :
					ModuleUpdate ();
					break;
			}
		}

		private void OnOrientationChanged (int moduleOrientation)
		{
			// vytvoreni fronty pro ulozeni seznamu portu cekajicih na vymezeni pozice
			ArrayList [] al = new ArrayList [4];
			for (int i = 0; i < al.Length; i++)
				al[i] = new ArrayList (5);

			// postaveni seznamu portu, aby byly serazeny
			foreach (Control control in Controls)
			{
				if (control is GPort)
				{
					GPort gPort = (GPort)(control);

					// kdyz je pozice nastavena auto, tak vezmi prirazenou pozici
					int position = gPort.Port.Position;

					if (position == -1)
					{
						if (gPort is GInPort)
							position = 0;

						else // gPort is GOutPort
							position = 2;
					}

					gPort.AssignedPosition = position;
					gPort.AssignedOrder = al[position].Count;
					al[position].Add (gPort);
				}
			}

			// pripadne vytvorit defaultni seznam poradi pro local porty
			System.Collections.Generic.List<int>[] orderLists = Module.PortPermutations;

			for (int i = 0; i < al.Length; i++)
				if (orderLists[i] == null)
				{
					orderLists[i] = new System.Collections.Generic.List<int> (al[i].Count);

					for (int j = 0; j < al[i].Count; j++)
						orderLists[i].Add (j);
				}

			// urcit pocet pozic podle orientace modulu
			for (int i = 0; i < moduleOrientation; i++)
			{
				ArrayList tmp = al[3];
				al[3] = al[2];
				al[2] = al[1];
				al[1] = al[0];
				al[0] = tmp;
			}

			int width, height;

			if (al[0].Count > al[2].Count)
				height = al[0].Count * 11;
			else
				height = al[2].Count * 11;

			if (al[1].Count > al[3].Count)
				width = al[1].Count * 11;
			else
				width = al[3].Count * 11;

			
			// zvetsit na maximalni rozmery pro obsazeni vsech portu
			if (width < GContent.WIDTH)
				width = GContent.WIDTH;

			if (height < GContent.HEIGHT)
				height = GContent.HEIGHT;

			// pole na preventivni odsazeni poli
			int[] edge = {al[0].Count > 0 ? 11 : SIZE_EDGE,
				             al[1].Count > 0 ? 11 : SIZE_EDGE,
				             al[2].Count > 0 ? 11 : SIZE_EDGE,
				             al[3].Count > 0 ? 11 : SIZE_EDGE};

			// nastaveni zvetsenych rozmeru, zarovnat obsah na stred
			Width = edge[0] + width + edge[2];
			Height = edge[1] + height + edge[3];
			gContent.Left = edge[0] + (width - gContent.Width) / 2;
			gContent.Top = edge[1] + (height - gContent.Height) / 2;

			// rozmistit porty na pozice
			int portWidth;
			int portHeight;
			GPort port;

			if (al[0].Count > 0)
			{
				portHeight = height / al[0].Count;
				int southInPin = edge[1] + (portHeight - 11) / 2;

				for (int i = 0; i < al[0].Count; i++)
				{
					port = al[0][i] as GPort;
					port.SetPosition(0, southInPin + orderLists[(4 - moduleOrientation)%4][i] * portHeight, 0, 5);

				}
			}

			if (al[1].Count > 0)
			{
				portWidth = width / al[1].Count;
				int eastInPin = edge[0] + (portWidth - 11) / 2;

				for (int i = 0; i < al[1].Count; i++)
				{
					port = al[1][i] as GPort;
					port.SetPosition(eastInPin + orderLists[(1 + (4 - moduleOrientation))%4][i] * portWidth, 0, 5, 0);
				}
			}

			if (al[2].Count > 0)
			{
				portHeight = height / al[2].Count;
				int northOutPin = edge[1] + (portHeight - 11) / 2;

				for (int i = 0; i < al[2].Count; i++)
				{
					port = al[2][i] as GPort;
					port.SetPosition(Width - 11, northOutPin + orderLists[(2 + (4 - moduleOrientation))%4][i] * portHeight, 10, 5);
				}
			}

			if (al[3].Count > 0)
			{
				portWidth = width / al[3].Count;
				int westOutPin = edge[0] + (portWidth - 11) / 2;

				for (int i = 0; i < al[3].Count; i++)
				{
					port = al[3][i] as GPort;
					port.SetPosition(westOutPin + orderLists[(3 + (4 - moduleOrientation))%4][i] * portWidth, Height - 11, 5, 10);
				}
			}
		}

		private void OnStateChanged (object source, ModuleState newState)
		{
			// raised on the run's thread; the controls belong to the window's thread
			if (InvokeRequired)
			{
				BeginInvoke (new Module.StateChangedEventHandler (OnStateChanged), source, newState);
				return;
			}
			if (((MapEditor)gMap.MdiParent).ShowStatusChange)
				gContent.State = newState;
		}

		private void OnProgressInfo (object source, float progress)
		{
			if (InvokeRequired)
			{
				BeginInvoke (new Module.ProgressInfoChangedEventHandler (OnProgressInfo), source, progress);
				return;
			}
			gContent.ProgressBar = progress;
		}


		private void ModuleUpdate ()
		{
			if (OnOrientationChangedEvent != null)
				OnOrientationChangedEvent (module.Orientation);

			gMap.SetMapModified ();
			gMap.Refresh ();
		}

		#endregion
		#region properties

		/// <summary>
		/// GMap.
		/// </summary>
		internal GMap GMap
		{ get { return gMap; }}

		/// <summary>
		/// Source module.
		/// </summary>
		internal Module Module
		{ get { return module; }}

		/// <summary>
		/// GContent.
		/// </summary>
		internal GContent GContent
		{ get { return gContent; }}

		/// <summary>
		/// Orientation of module.
		/// </summary>
		internal int Orientation
		{
			get { return module.Orientation; }
			set
			{
				module.Orientation = value;
				ModuleUpdate ();
			}
		}

		#endregion
		#region user operations

		/// <summary>
		/// On user request to switch order of ports.
		/// </summary>
		/// <param name="a">First port.</param>
		/// <param name="b">Second port.</param>
		public void SwitchPorts (GPort a, GPort b)
		{
			if (a.AssignedOrder >= 0 && b.AssignedOrder >= 0 && a.AssignedPosition >= 0)
			{
				System.Collections.Generic.List<int> orderList = Module.PortPermutations[a.AssignedPosition];

				int value = orderList[a.AssignedOrder];

				orderList[a.AssignedOrder] = orderList[b.AssignedOrder];
				orderList[b.AssignedOrder] = value;

				ModuleUpdate ();
			}
		}
		#endregion
	}
	#endregion
}
