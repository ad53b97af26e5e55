/*
 * Holds the editable graph of modules: a single list holding both plain modules and groups, links
 * from output ports to input ports, and the XML form of the whole. Names are unique across that
 * list, and connections, groups and lookups find modules by name. AddConnection records a link on
 * both ports only after Refusal and the target module's own consent accept it, and Refusal keeps
 * the graph free of cycles. SaveIntoXML writes modules, then connections, then groups; LoadFromXML
 * reads items in file order, defers connections until both ports exist, and gathers failures into
 * one exception at the end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.Xml;

namespace Jaldefen.Mve.Core
{
	/// <summary>The map: its modules, their connections and groups.</summary>
	public class MapModule
	{
		/// <summary>
		/// Groups sit in this list beside their members, so a group's name also counts against
		/// duplicates.
		/// </summary>
		private ArrayList modules = new ArrayList();
		private int nRuns = 1;
		public FormWindowState mapWindowState = FormWindowState.Normal;
		/// <summary>
		/// Default window size of the map, replaced by the saved width and height on load.
		/// </summary>
		public Size mapSize = new Size(720, 540);

		/// <summary>All modules, grouped ones and the groups included.</summary>
		public ArrayList Modules { get { return modules; } }

		/// <summary>Number of runs per execution.</summary>
		public int NRuns { get { return nRuns; } set { nRuns = value; } }

		#region Modules

		public Module AddModule(string name, Type type)
		{
			// true lets a module type with a non-public parameterless constructor be created.
			Module module = (Module)Activator.CreateInstance(type, true);
			module.name = name;
			return AddModule(module);
		}

		public Module AddModule(Module module)
		{
			// A duplicate or blank name throws MveException before the module is added.
			CheckName(module.Name);
			modules.Add(module);
			return module;
		}

		/// <summary>Removes the module (a group with its modules) and drops its links.</summary>
		public void RemoveModule(Module module)
		{
			// A group is emptied by removing each member through this method, iterating a copy
			// because each call takes the member out of the group's list.
			if (module.isGroup)
				foreach (Module inner in new ArrayList(((ModuleGroup)module).Modules))
					RemoveModule(inner);
			else
			{
				foreach (InPort port in module.InPorts)
					port.Unlink();
				foreach (OutPort port in module.OutPorts)
					foreach (InPort inPort in new ArrayList(port.links))
						inPort.Unlink();
			}
			if (module.group != null)
				module.group.Modules.Remove(module);
			modules.Remove(module);
		}

		public Module GetModule(string name)
		{
			foreach (Module module in modules)
				if (module.Name == name)
					return module;
			return null;
		}

		/// <summary>
		/// Comparison is exact and case-sensitive; whitespace-only names count as empty.
		/// </summary>
		private void CheckName(string name)
		{
			if (name == null || name.Trim() == "")
				throw new MveException((Module)null, "A module name may not be empty.");
			if (GetModule(name) != null)
				throw new MveException((Module)null, "The name " + name + " is already used in the map.");
		}

		public void RenameModule(string oldName, string newName)
		{
			Module module = GetModule(oldName);
			// Returning on an unchanged name must come before CheckName, which would otherwise
			// refuse the module's own name as already used.
			if (oldName == newName)
				return;
			CheckName(newName);
			module.name = newName;
		}

		/// <summary>
		/// A name not used in the map: baseName followed by the first free number from 1, or
		/// baseName itself when keepFree and it is free.
		/// </summary>
		public string FindNonDupliciteName(string baseName, bool keepFree)
		{
			// Example: baseName "Filter" with "Filter" and "Filter1" in use returns "Filter2";
			// with keepFree false a numbered name is returned even when "Filter" is free.
			if (keepFree && GetModule(baseName) == null)
				return baseName;
			for (int i = 1; ; i++)
				if (GetModule(baseName + i) == null)
					return baseName + i;
		}

		public void RenameToNonDuplicateName(Module module, string name, bool keepFree)
		{
			module.name = FindNonDupliciteName(name, keepFree);
		}

		#endregion

		#region Connections

		/// <summary>Why the link may not be made, or null.</summary>
		private string Refusal(OutPort from, InPort to)
		{
			// Checks run in order: same module, input already linked, type mismatch (the output's
			// type must be assignable to the input's), then cycle.
			if (from.Owner == to.Owner)
				return "A module cannot be connected to itself.";
			if (to.Link != null)
				return "The input " + to.Name + " of " + to.Owner.Name + " is already connected.";
			if (!to.PortType.IsAssignableFrom(from.PortType))
				return "The output " + from.Name + " (" + from.PortType.Name + ") does not fit the input "
					+ to.Name + " (" + to.PortType.Name + ").";
			// A link from→to closes a cycle exactly when to's module already reaches from's
			// module: with A→B present, a link B→A finds Feeds(A, B) true.
			if (Feeds(to.Owner, from.Owner, new ArrayList()))
				return "The connection would close a cycle.";
			return null;
		}

		/// <summary>True when module's outputs lead to target.</summary>
		private static bool Feeds(Module module, Module target, ArrayList seen)
		{
			// Depth-first walk along output links; seen keeps a module from being expanded twice.
			if (module == target)
				return true;
			if (seen.Contains(module))
				return false;
			seen.Add(module);
			foreach (OutPort port in module.OutPorts)
				foreach (InPort link in port.links)
					if (Feeds(link.Owner, target, seen))
						return true;
			return false;
		}

		public bool IsConnectable(OutPort from, InPort to)
		{
			return Refusal(from, to) == null;
		}

		public void AddConnection(OutPort from, InPort to)
		{
			string refusal = Refusal(from, to);
			// The target module is asked only after the map's own checks pass, and its refusal is
			// reported through the same exception.
			if (refusal == null && !to.Owner.OnPortConnecting(from, to))
				refusal = to.Owner.Name + " refused the connection.";
			if (refusal != null)
				throw new MveException(to.Owner, refusal);
			// The link is stored on both ends: the input's single link and the output's list of
			// inputs.
			to.link = from;
			from.links.Add(to);
		}

		public void RemoveConnection(OutPort from, InPort to)
		{
			if (to.Link != from)
				throw new MveException(to.Owner, "The ports are not connected.");
			// A veto by the module is signalled as MveConnectException, so callers can tell it
			// from a wrong pair of ports.
			if (!to.Owner.OnPortDisconnecting(to))
				throw new MveConnectException(to.Owner, to.Owner.Name + " refused to remove the connection.");
			to.Unlink();
		}

		#endregion

		#region Groups

		public ModuleGroup CreateGroup(string name, string[] moduleNames)
		{
			ModuleGroup group = new ModuleGroup();
			group.name = name;
			CheckName(name);
			// Every member name is resolved before any module's group is set, so an unknown name
			// throws while the members are still unchanged.
			foreach (string moduleName in moduleNames)
			{
				Module module = GetModule(moduleName);
				if (module == null)
					throw new MveException((Module)null, "No module " + moduleName + " in the map.");
				group.Modules.Add(module);
			}
			foreach (Module module in group.Modules)
				module.group = group;
			group.Position = TopLeft(group.Modules);
			modules.Add(group);
			return group;
		}

		public void DisposeGroup(string groupName)
		{
			ModuleGroup group = (ModuleGroup)GetModule(groupName);
			// Offset between where the group stands and its members' top-left; shifting members by
			// it keeps their layout at the group's place. A group at (100,50) whose members'
			// top-left is (20,10) moves a member at (30,10) to (110,50).
			Size moved = (Size)group.Position - (Size)TopLeft(group.Modules);
			foreach (Module module in group.Modules)
			{
				module.Position += moved;
				module.group = group.group;
			}
			// A nested group hands its members to the outer group in its own place.
			if (group.group != null)
			{
				group.group.Modules.Remove(group);
				group.group.Modules.AddRange(group.Modules);
			}
			modules.Remove(group);
		}

		/// <summary>The top-left of the modules' positions: where a group of them stands when it is made.</summary>
		private static Point TopLeft(ArrayList modules)
		{
			// An empty list yields Point.Empty; positions (30,10) and (20,40) yield (20,10).
			Point position = Point.Empty;
			for (int i = 0; i < modules.Count; i++)
			{
				Point next = ((Module)modules[i]).Position;
				position = i == 0 ? next : new Point(Math.Min(position.X, next.X), Math.Min(position.Y, next.Y));
			}
			return position;
		}

		#endregion

		#region XML

		/// <summary>Saves everything the map holds.</summary>
		public void SaveIntoXML(string path)
		{
			XmlDocument doc = new XmlDocument();
			XmlElement map = doc.CreateElement("map");
			doc.AppendChild(map);
			map.SetAttribute("nruns", nRuns.ToString());
			map.SetAttribute("width", mapSize.Width.ToString());
			map.SetAttribute("height", mapSize.Height.ToString());
			map.SetAttribute("state", mapWindowState.ToString());
			foreach (Module module in modules)
			{
				// Groups are written after the connections, so on load every member module exists
				// before its group is built.
				if (module.isGroup)
					continue;
				XmlElement item = Element(map, "module", module);
				item.SetAttribute("type", module.GetType().FullName);
				item.SetAttribute("library", Globals.GetLibraryName(module.GetType()));
				item.SetAttribute("setup", module.SetupPosition.X + " " + module.SetupPosition.Y + " "
					+ module.GuifiedSetupSize.Width + " " + module.GuifiedSetupSize.Height);
				// Only sides with a non-empty port order are written, as space-separated indexes
				// that Numbers reads back.
				for (int side = 0; side < 4; side++)
					if (module.PortPermutations[side] != null && module.PortPermutations[side].Count > 0)
					{
						XmlElement order = doc.CreateElement("ports");
						order.SetAttribute("side", side.ToString());
						order.InnerText = string.Join(" ", module.PortPermutations[side].ConvertAll(i => i.ToString()).ToArray());
						item.AppendChild(order);
					}
				XmlElement config = doc.CreateElement("config");
				module.WriteConfig(config);
				item.AppendChild(config);
			}
			foreach (Module module in modules)
				foreach (InPort port in module.isGroup ? new ArrayList() : module.InPorts)
					if (port.Link != null)
					{
						XmlElement item = doc.CreateElement("connection");
						item.SetAttribute("from", port.Link.Owner.Name);
						item.SetAttribute("output", port.Link.Name);
						item.SetAttribute("to", module.Name);
						item.SetAttribute("input", port.Name);
						foreach (ControlPoint point in port.Path)
						{
							XmlElement p = doc.CreateElement("point");
							p.SetAttribute("x", point.X.ToString());
							p.SetAttribute("y", point.Y.ToString());
							item.AppendChild(p);
						}
						map.AppendChild(item);
					}
			foreach (Module module in modules)
				if (module.isGroup)
				{
					XmlElement item = Element(map, "group", module);
					foreach (Module inner in ((ModuleGroup)module).Modules)
					{
						XmlElement member = doc.CreateElement("member");
						member.SetAttribute("name", inner.Name);
						item.AppendChild(member);
					}
				}
			doc.Save(path);
		}

		private static XmlElement Element(XmlElement map, string name, Module module)
		{
			XmlElement item = map.OwnerDocument.CreateElement(name);
			item.SetAttribute("name", module.Name);
			item.SetAttribute("x", module.Position.X.ToString());
			item.SetAttribute("y", module.Position.Y.ToString());
			item.SetAttribute("orientation", module.Orientation.ToString());
			map.AppendChild(item);
			return item;
		}

		private static int[] Numbers(string text)
		{
			// Splits on spaces and drops empty pieces: " 3  4 " gives {3, 4}; any other text
			// throws FormatException.
			return Array.ConvertAll(text.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries), int.Parse);
		}

		/// <summary>Loads a saved map; what cannot be restored is reported as MveException at the end.</summary>
		public void LoadFromXML(string path)
		{
			XmlDocument doc = new XmlDocument();
			try
			{
				doc.Load(path);
			}
			catch (Exception e)
			{
				throw new MveException((Module)null, "Cannot read the map " + path + ": " + e.Message);
			}
			// The map is cleared only after the file parsed, so an unreadable file leaves the
			// current map untouched.
			modules.Clear();
			XmlElement map = doc.DocumentElement;
			nRuns = int.Parse(map.GetAttribute("nruns"));
			mapSize = new Size(int.Parse(map.GetAttribute("width")), int.Parse(map.GetAttribute("height")));
			mapWindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), map.GetAttribute("state"));
			ArrayList errors = new ArrayList();
			ArrayList connections = new ArrayList();
			foreach (XmlElement item in map.ChildNodes)
			{
				// A failing item is recorded under its name and loading goes on; a module that
				// fails after AddModule stays in the map with what was restored so far.
				try
				{
					switch (item.Name)
					{
						case "module":
							// The type is sought only in the library named in the file, which is
							// loaded from the library paths when not yet loaded.
							Type type = Globals.FindType(new string[] { item.GetAttribute("library") }, item.GetAttribute("type"));
							if (type == null)
								throw new MveException((Module)null, "Module type " + item.GetAttribute("type") + " not found.");
							Module module = AddModule(item.GetAttribute("name"), type);
							Place(module, item);
							int[] setup = Numbers(item.GetAttribute("setup"));
							module.SetupPosition = new Point(setup[0], setup[1]);
							module.GuifiedSetupSize = new Size(setup[2], setup[3]);
							foreach (XmlElement child in item.ChildNodes)
								if (child.Name == "ports")
									module.PortPermutations[int.Parse(child.GetAttribute("side"))] = new List<int>(Numbers(child.InnerText));
								else if (child.Name == "config")
									module.ReadConfig(child);
							break;
						case "connection":
							connections.Add(item);
							break;
						case "group":
							ArrayList names = new ArrayList();
							foreach (XmlElement member in item.ChildNodes)
								names.Add(member.GetAttribute("name"));
							Place(CreateGroup(item.GetAttribute("name"), (string[])names.ToArray(typeof(string))), item);
							break;
					}
				}
				catch (Exception e)
				{
					errors.Add(item.GetAttribute("name") + ": " + e.Message);
				}
			}
			// a connection may need the output that another connection creates
			for (bool found = true; found; )
			{
				found = false;
				foreach (XmlElement item in new ArrayList(connections))
				{
					Module from = GetModule(item.GetAttribute("from")), to = GetModule(item.GetAttribute("to"));
					OutPort output = from == null ? null : from.GetOutPort(item.GetAttribute("output"));
					InPort input = to == null ? null : to.GetInPort(item.GetAttribute("input"));
					if (output == null || input == null)
						continue;
					connections.Remove(item);
					found = true;
					try
					{
						AddConnection(output, input);
						foreach (XmlElement p in item.ChildNodes)
							input.Path.Add(new ControlPoint(new Point(int.Parse(p.GetAttribute("x")), int.Parse(p.GetAttribute("y")))));
					}
					catch (Exception e)
					{
						errors.Add(e.Message);
					}
				}
			}
			// Whatever is left when a pass makes no progress is reported by its endpoints.
			foreach (XmlElement item in connections)
				errors.Add("Connection " + item.GetAttribute("from") + "." + item.GetAttribute("output") + " -> "
					+ item.GetAttribute("to") + "." + item.GetAttribute("input") + " cannot be restored.");
			// Everything that could be loaded stays loaded; the exception reports the rest, one
			// line per problem.
			if (errors.Count > 0)
				throw new MveException((Module)null, string.Join(Environment.NewLine, (string[])errors.ToArray(typeof(string))));
		}

		private static void Place(Module module, XmlElement item)
		{
			// A missing attribute reads as an empty string, which int.Parse rejects with
			// FormatException.
			module.Position = new Point(int.Parse(item.GetAttribute("x")), int.Parse(item.GetAttribute("y")));
			module.Orientation = int.Parse(item.GetAttribute("orientation"));
		}

		#endregion
	}
}
