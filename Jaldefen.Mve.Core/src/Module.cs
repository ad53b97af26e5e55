/*
 * The base class for modules. Subclasses declare named, typed input and output ports, read inputs
 * with GetInput and publish results with SetOutput, which raises the output port's version
 * counter. The runtime calls RunExecute, which runs Execute and then records, for each input, the
 * link and its version, plus a string snapshot of the settings. On the next run, IsDataSame and
 * IsAllUserSettingsSame compare against that record, so Execute can skip work when nothing
 * changed. Settings are public read/write properties declared by subclasses; they are turned into
 * invariant strings for change tracking, XML config and DeepCopy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Jaldefen.Mve.Core
{
	/// <summary>
	/// Base of every module: its ports, the data on them, change tracking and settings.
	/// </summary>
	public abstract class Module
	{
		/// <summary>
		/// The handler says through the out parameter whether the link may be made;
		/// OnPortConnecting shows how several handlers combine.
		/// </summary>
		public delegate void PortConnectingEventHandler(object source, OutPort portFrom, InPort portTo, out bool allowed);
		public delegate void PortDisconnectingEventHandler(object source, InPort portTo, out bool allowed);
		public delegate void PortsChangedEventHandler(object source, Port port, PortChangeType change);
		public delegate void StateChangedEventHandler(object source, ModuleState newState);
		public delegate void ProgressInfoChangedEventHandler(object source, float progress);

		public event PortConnectingEventHandler PortConnecting;
		public event PortDisconnectingEventHandler PortDisconnecting;
		public event PortsChangedEventHandler PortsChanged;
		public event StateChangedEventHandler StateChanged;
		public event ProgressInfoChangedEventHandler ProgressInfoChanged;

		private ArrayList inPorts = new ArrayList();
		private ArrayList outPorts = new ArrayList();
		/// <summary>
		/// Four slots, one per module side; the array starts with null entries and this class fills
		/// none of them.
		/// </summary>
		private List<int>[] portPermutations = new List<int>[4];
		internal string name;
		private int orientation;
		// settings seen at the last Execute; null before the first
		private string[] seenSettings;
		/// <summary>
		/// Becomes true only after the first RunExecute whose Execute returned normally; until then
		/// IsDataSame treats every linked input as changed.
		/// </summary>
		internal bool executed;
		/// <summary>
		/// Runtime.ExecuteModule sets this for the length of one Execute and resets it to null
		/// afterwards, so UpdateInput only acts while the module runs.
		/// </summary>
		internal RunContext context;
		internal ModuleGroup group;

		protected Module()
		{
			// The default name is the runtime type's simple name, so a subclass Foo is named
			// "Foo"; DeepCopy then overwrites it with the source's name.
			name = GetType().Name;
		}

		/// <summary>Performs module's action.</summary>
		public abstract void Execute();

		#region Properties

		[Browsable(false)]
		public string Name { get { return name; } }
		[Browsable(false)]
		public virtual ICollection InPorts { get { return inPorts; } }
		[Browsable(false)]
		public virtual ICollection OutPorts { get { return outPorts; } }
		/// <summary>The user's port order, one list per module side.</summary>
		[Browsable(false)]
		public List<int>[] PortPermutations { get { return portPermutations; } }
		/// <summary>Quarter turns, 0..3.</summary>
		[Browsable(false)]
		public int Orientation { get { return orientation; } set { orientation = ((value % 4) + 4) % 4; } }
		[Browsable(false)]
		public Point Position { get; set; }
		[Browsable(false)]
		public Point SetupPosition { get; set; }
		[Browsable(false)]
		public Size GuifiedSetupSize { get; set; }
		/// <summary>Level in the map, computed by Runtime.MarkModulesLvl.</summary>
		[Browsable(false)]
		public int MapLvl { get; internal set; }
		/// <summary>
		/// ModuleGroup returns true here; Runtime skips groups when it collects sinks and walks
		/// their inner modules when it computes levels.
		/// </summary>
		[Browsable(false)]
		public virtual bool isGroup { get { return false; } }
		[Browsable(false)]
		public bool IsInGroup { get { return group != null; } }

		#endregion

		#region Ports

		protected void AddInPort(string name, Type type)
		{
			// Both flags default to true: the port is required and its upstream module is updated
			// before this one executes.
			AddInPort(name, type, true, true);
		}

		protected void AddInPort(string name, Type type, bool required)
		{
			AddInPort(name, type, required, true);
		}

		protected void AddInPort(string name, Type type, bool required, bool autoUpdate)
		{
			// Names are not checked for repeats here, unlike AddOutPort; with two ports of one
			// name, GetInPort returns the first added.
			InPort port = new InPort(this, name, type, required, autoUpdate);
			inPorts.Add(port);
			OnPortsChanged(port, PortChangeType.Add);
		}

		/// <summary>Adds an output port; an existing one of that name is retyped.</summary>
		protected void AddOutPort(string name, Type type)
		{
			// Re-adding an existing name keeps the port and its links; the PortType setter raises
			// RenameType only when the type differs, and no Add is raised.
			OutPort port = GetOutPort(name);
			if (port != null)
			{
				port.PortType = type;
				return;
			}
			port = new OutPort(this, name, type);
			outPorts.Add(port);
			OnPortsChanged(port, PortChangeType.Add);
		}

		/// <summary>Removes an output port and drops its links.</summary>
		protected void RemoveOutPort(string name)
		{
			OutPort port = GetOutPort(name);
			if (port == null)
				return;
			// The loop walks a copy because Unlink removes each input from port.links. Unlinking
			// first leaves no input pointing at the removed port.
			foreach (InPort inPort in new ArrayList(port.links))
				inPort.Unlink();
			outPorts.Remove(port);
			OnPortsChanged(port, PortChangeType.Remove);
		}

		public virtual InPort GetInPort(string name)
		{
			// This walks the virtual InPorts, so a group searches the inner ports it exposes; the
			// first match wins and a missing name gives null.
			foreach (InPort port in InPorts)
				if (port.Name == name)
					return port;
			return null;
		}

		public virtual OutPort GetOutPort(string name)
		{
			foreach (OutPort port in OutPorts)
				if (port.Name == name)
					return port;
			return null;
		}

		public bool ContainsInPort(string name)
		{
			return GetInPort(name) != null;
		}

		public bool ContainsOutPort(string name)
		{
			return GetOutPort(name) != null;
		}

		internal void OnPortsChanged(Port port, PortChangeType change)
		{
			if (PortsChanged != null)
				PortsChanged(this, port, change);
		}

		/// <summary>
		/// Handlers run one by one in subscription order. The first that sets allowed to false
		/// stops the rest and vetoes the link; with no handlers the link is allowed.
		/// </summary>
		internal bool OnPortConnecting(OutPort from, InPort to)
		{
			bool allowed = true;
			if (PortConnecting != null)
				foreach (PortConnectingEventHandler handler in PortConnecting.GetInvocationList())
				{
					handler(this, from, to, out allowed);
					if (!allowed)
						break;
				}
			return allowed;
		}

		internal bool OnPortDisconnecting(InPort to)
		{
			bool allowed = true;
			if (PortDisconnecting != null)
				foreach (PortDisconnectingEventHandler handler in PortDisconnecting.GetInvocationList())
				{
					handler(this, to, out allowed);
					if (!allowed)
						break;
				}
			return allowed;
		}

		#endregion

		#region Data

		/// <summary>The data on the linked output, or null when the port is not linked.</summary>
		protected IDataObject GetInput(string portName)
		{
			InPort port = GetInPort(portName);
			if (port == null)
				throw new MveException(this, "No input port " + portName + ".");
			// An unknown name throws, but an unlinked port gives null, as does a linked output
			// whose owner has not set data yet.
			return port.Link == null ? null : port.Link.data;
		}

		/// <summary>Sets the output data and marks it changed.</summary>
		protected void SetOutput(string portName, IDataObject data)
		{
			SetOutput(portName, data, false);
		}

		/// <summary>Sets the output data; same = true keeps it marked unchanged.</summary>
		protected void SetOutput(string portName, IDataObject data, bool same)
		{
			OutPort port = GetOutPort(portName);
			if (port == null)
				throw new MveException(this, "No output port " + portName + ".");
			// A changed output bumps the version, e.g. from 3 to 4, so a downstream input that saw
			// 3 reports changed; same = true stores new data without bumping.
			port.data = data;
			if (!same)
				port.version++;
		}

		/// <summary>Updates the module linked to the input within the current run.</summary>
		protected void UpdateInput(string portName)
		{
			InPort port = GetInPort(portName);
			// A missing or unlinked port, or a call outside Execute, does nothing. Otherwise the
			// run's context executes the upstream owner at most once and waits if it is already
			// running.
			if (port != null && port.Link != null && context != null)
				context.Update(port.Link.Owner);
		}

		/// <summary>True when neither the link nor its data changed since the last Execute.</summary>
		protected internal bool IsDataSame(string portName)
		{
			InPort port = GetInPort(portName);
			// Before the first execution, only an unlinked input counts as unchanged. After it,
			// both the link object and its version must match, so relinking to another output with
			// an equal version still counts as changed.
			if (!executed)
				return port.Link == null;
			return port.Link == port.seenLink && (port.Link == null || port.Link.version == port.seenVersion);
		}

		protected bool IsAllDataSame()
		{
			foreach (InPort port in InPorts)
				if (!IsDataSame(port.Name))
					return false;
			return true;
		}

		/// <summary>True when the user settings equal those at the last Execute.</summary>
		protected bool IsAllUserSettingsSame()
		{
			// The snapshot is null until the first RunExecute, so the first run always reports
			// changed settings.
			if (seenSettings == null)
				return false;
			string[] now = ReadSettings();
			for (int i = 0; i < now.Length; i++)
				if (now[i] != seenSettings[i])
					return false;
			return true;
		}

		/// <summary>Runs Execute and remembers what it saw.</summary>
		internal void RunExecute()
		{
			// If Execute throws, the lines below are skipped, so the old snapshot stays and the
			// next run sees the same changes again.
			Execute();
			foreach (InPort port in InPorts)
			{
				port.seenLink = port.Link;
				// For an unlinked input the version is recorded as 0, and IsDataSame ignores it
				// because the links compare equal as nulls.
				port.seenVersion = port.Link == null ? 0 : port.Link.version;
			}
			seenSettings = ReadSettings();
			executed = true;
		}

		#endregion

		#region Events and debug

		protected void WriteDebug(string caption, string text)
		{
			Globals.Write(0, Name + ": " + caption + ": " + text);
		}

		/// <summary>Announces the progress of the running module, 0..1.</summary>
		protected void ProgressInfo(double progress)
		{
			if (ProgressInfoChanged != null)
				ProgressInfoChanged(this, (float)progress);
		}

		internal void OnStateChanged(ModuleState state)
		{
			if (StateChanged != null)
				StateChanged(this, state);
		}

		#endregion

		#region Settings

		/// <summary>The module's settings: its own public read/write properties.</summary>
		internal PropertyInfo[] Settings
		{
			get
			{
				List<PropertyInfo> list = new List<PropertyInfo>();
				// Only public, readable, settable, non-indexed instance properties declared below
				// Module count, so Module's own Name, Position and similar are left out.
				// GetSetMethod() also drops properties whose setter is not public.
				foreach (PropertyInfo info in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
					if (info.CanRead && info.CanWrite && info.GetIndexParameters().Length == 0
						&& info.DeclaringType != typeof(Module) && info.DeclaringType.IsSubclassOf(typeof(Module))
						&& info.GetSetMethod() != null)
						list.Add(info);
				return list.ToArray();
			}
		}

		private string[] ReadSettings()
		{
			PropertyInfo[] settings = Settings;
			string[] values = new string[settings.Length];
			for (int i = 0; i < settings.Length; i++)
			{
				object value = settings[i].GetValue(this, null);
				// A null value stays null and WriteConfig skips it. Other values go through the
				// type's TypeConverter with the invariant culture, so saved and compared strings
				// do not depend on the locale.
				values[i] = value == null ? null
					: TypeDescriptor.GetConverter(settings[i].PropertyType).ConvertToInvariantString(value);
			}
			return values;
		}

		/// <summary>Called when user wants to set up this module.</summary>
		public virtual ModuleSetup InvokeSetup()
		{
			// A module with no settings gets no setup panel.
			return Settings.Length > 0 ? new GuifiedModuleSetup(this) : null;
		}

		/// <summary>Saves the module's settings into the map's config element.</summary>
		public virtual void WriteConfig(XmlElement config)
		{
			PropertyInfo[] settings = Settings;
			string[] values = ReadSettings();
			for (int i = 0; i < settings.Length; i++)
			{
				if (values[i] == null)
					continue;
				XmlElement item = config.OwnerDocument.CreateElement("property");
				item.SetAttribute("name", settings[i].Name);
				item.InnerText = values[i];
				config.AppendChild(item);
			}
		}

		/// <summary>Sets the settings back through their setters.</summary>
		public virtual void ReadConfig(XmlElement config)
		{
			foreach (XmlNode node in config.ChildNodes)
			{
				XmlElement item = node as XmlElement;
				if (item == null || item.Name != "property")
					continue;
				// The lookup is by name over the type's public properties, not only Settings.
				// Unknown or read-only names are skipped without error.
				PropertyInfo info = GetType().GetProperty(item.GetAttribute("name"));
				if (info == null || !info.CanWrite)
					continue;
				try
				{
					info.SetValue(this, TypeDescriptor.GetConverter(info.PropertyType).ConvertFromInvariantString(item.InnerText), null);
				}
				catch (TargetInvocationException e)
				{
					// Reflection wraps a setter's exception; the inner one is thrown so callers
					// see the setter's own error.
					throw e.InnerException;
				}
			}
		}

		/// <summary>A new module of the same type, name, position, orientation and settings, without links.</summary>
		public virtual Module DeepCopy()
		{
			// nonPublic = true lets the copy be built through a non-public parameterless
			// constructor. The copy gets its own new ports from that constructor, so it has no
			// links.
			Module copy = (Module)Activator.CreateInstance(GetType(), true);
			copy.name = name;
			copy.Position = Position;
			copy.Orientation = Orientation;
			copy.SetupPosition = SetupPosition;
			copy.GuifiedSetupSize = GuifiedSetupSize;
			XmlDocument doc = new XmlDocument();
			XmlElement config = doc.CreateElement("config");
			// Settings move through the same XML round trip used for saving, so null values are
			// not copied and keep the new instance's defaults.
			WriteConfig(config);
			copy.ReadConfig(config);
			return copy;
		}

		#endregion

		public override string ToString()
		{
			return Name;
		}
	}
}
