using System;
using System.Collections;
using System.Windows.Forms;

namespace Jaldefen.Mve.Core
{
	/// <summary>
	/// A group of modules shown as one. The modules stay in the map; the group's ports are the
	/// inner modules' own ports that are not linked only inside the group.
	/// </summary>
	public class ModuleGroup : Module
	{
		private ArrayList modules = new ArrayList();

		public ModuleGroup()
		{
		}

		/// <summary>The modules of the group.</summary>
		public ArrayList Modules { get { return modules; } }

		public override bool isGroup { get { return true; } }

		/// <summary>The modules inside the group and inside its inner groups.</summary>
		private ArrayList Leaves
		{
			get
			{
				ArrayList leaves = new ArrayList();
				foreach (Module module in modules)
					if (module.isGroup)
						leaves.AddRange(((ModuleGroup)module).Leaves);
					else
						leaves.Add(module);
				return leaves;
			}
		}

		public override ICollection InPorts
		{
			get
			{
				ArrayList leaves = Leaves, ports = new ArrayList();
				foreach (Module module in leaves)
					foreach (InPort port in module.InPorts)
						if (port.Link == null || !leaves.Contains(port.Link.Owner))
							ports.Add(port);
				return ports;
			}
		}

		public override ICollection OutPorts
		{
			get
			{
				ArrayList leaves = Leaves, ports = new ArrayList();
				foreach (Module module in leaves)
					foreach (OutPort port in module.OutPorts)
					{
						bool outside = port.links.Count == 0;
						foreach (InPort link in port.links)
							outside |= !leaves.Contains(link.Owner);
						if (outside)
							ports.Add(port);
					}
				return ports;
			}
		}

		/// <summary>True for an inner input port that the group exposes.</summary>
		public bool ContainsInPort(InPort port)
		{
			return ((ArrayList)InPorts).Contains(port);
		}

		public override ModuleSetup InvokeSetup()
		{
			return new ModuleGroupSetup(this);
		}

		public override void WriteConfig(System.Xml.XmlElement config)
		{
		}

		public override void ReadConfig(System.Xml.XmlElement config)
		{
		}

		/// <summary>A group does nothing itself; its modules run.</summary>
		public override void Execute()
		{
		}
	}

	/// <summary>The setups of a group's modules, one tab each.</summary>
	public class ModuleGroupSetup : ModuleSetup
	{
		private ArrayList setups = new ArrayList();

		public ModuleGroupSetup(ModuleGroup group)
		{
			TabControl tabs = new TabControl();
			tabs.Dock = DockStyle.Fill;
			foreach (Module module in group.Modules)
			{
				ModuleSetup setup = module.InvokeSetup();
				if (setup == null)
					continue;
				TabPage page = new TabPage(module.Name);
				setup.Dock = DockStyle.Fill;
				page.Controls.Add(setup);
				tabs.TabPages.Add(page);
				setups.Add(setup);
			}
			Controls.Add(tabs);
			Size = GuifiedModuleSetup.defaultSize;
		}

		public override bool OnOkClick()
		{
			bool ok = true;
			foreach (ModuleSetup setup in setups)
				ok &= setup.OnOkClick();
			return ok;
		}

		public override bool OnStornoClick()
		{
			bool ok = true;
			foreach (ModuleSetup setup in setups)
				ok &= setup.OnStornoClick();
			return ok;
		}
	}
}
