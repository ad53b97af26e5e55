using System;
using System.Collections;
using System.Drawing;

namespace Jaldefen.Mve.Core
{
	/// <summary>Kind of change of a module's ports.</summary>
	public enum PortChangeType { Add, Remove, RenameType, PositionOrder }

	/// <summary>Run state of a module; the values index the editor's state images.</summary>
	public enum ModuleState { Running = 0, Finished = 1, Ready = 2, Failed = 3 }

	/// <summary>A named, typed port of a module.</summary>
	public abstract class Port
	{
		private Module owner;
		private string name;
		private Type portType;

		internal Port(Module owner, string name, Type portType)
		{
			this.owner = owner;
			this.name = name;
			this.portType = portType;
		}

		public string Name { get { return name; } }
		public Module Owner { get { return owner; } }

		/// <summary>Side of the module the port stands on; -1 = automatic.</summary>
		public int Position { get; set; } = -1;

		/// <summary>Data type of the port; a change is announced through PortsChanged.</summary>
		public Type PortType
		{
			get { return portType; }
			set
			{
				if (portType == value)
					return;
				portType = value;
				owner.OnPortsChanged(this, PortChangeType.RenameType);
			}
		}

		public override string ToString()
		{
			return name + " (" + portType.Name + ")";
		}
	}

	/// <summary>An input port: linked to at most one output port.</summary>
	public class InPort : Port
	{
		private bool required, autoUpdate;
		private ArrayList path = new ArrayList();
		internal OutPort link;
		// what the owner saw at its last Execute
		internal OutPort seenLink;
		internal int seenVersion;

		internal InPort(Module owner, string name, Type portType, bool required, bool autoUpdate)
			: base(owner, name, portType)
		{
			this.required = required;
			this.autoUpdate = autoUpdate;
		}

		public bool Required { get { return required; } }
		/// <summary>The upstream module is updated before the owner executes.</summary>
		public bool AutoUpdate { get { return autoUpdate; } }
		/// <summary>The linked output port, or null.</summary>
		public OutPort Link { get { return link; } }
		/// <summary>Control points of the incoming connection.</summary>
		public ArrayList Path { get { return path; } }

		/// <summary>Drops the link and its control points.</summary>
		internal void Unlink()
		{
			if (link != null)
				link.links.Remove(this);
			link = null;
			path.Clear();
		}
	}

	/// <summary>An output port: holds the data the owner set and feeds any number of inputs.</summary>
	public class OutPort : Port
	{
		internal ArrayList links = new ArrayList();
		internal IDataObject data;
		internal int version;

		internal OutPort(Module owner, string name, Type portType)
			: base(owner, name, portType)
		{
		}

		/// <summary>True when some linked input updates the owner automatically.</summary>
		public bool EvokeUpdate
		{
			get
			{
				foreach (InPort inPort in links)
					if (inPort.AutoUpdate)
						return true;
				return false;
			}
		}

		/// <summary>The input ports linked to this port.</summary>
		public ICollection Links { get { return ArrayList.ReadOnly(links); } }
	}

	/// <summary>A vertex of a connection's polyline.</summary>
	public class ControlPoint
	{
		private Point point;

		public ControlPoint(Point point)
		{
			this.point = point;
		}

		public int X { get { return point.X; } set { point.X = value; } }
		public int Y { get { return point.Y; } set { point.Y = value; } }
		public Point Point { get { return point; } set { point = value; } }
	}
}
