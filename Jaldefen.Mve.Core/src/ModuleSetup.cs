using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace Jaldefen.Mve.Core
{
	/// <summary>A module's setup panel, shown by the editor's setup dialog.</summary>
	public class ModuleSetup : UserControl
	{
		/// <summary>Applies the panel; false keeps the dialog open.</summary>
		public virtual bool OnOkClick()
		{
			return true;
		}

		/// <summary>Drops the panel's changes; false keeps the dialog open.</summary>
		public virtual bool OnStornoClick()
		{
			return true;
		}
	}

	/// <summary>The default setup: a property grid on the module's settings.</summary>
	public class GuifiedModuleSetup : ModuleSetup
	{
		public static Size minimumSize = new Size(250, 200);
		public static Size defaultSize = new Size(320, 360);

		private Module module;
		private XmlElement shown;

		public GuifiedModuleSetup(Module module)
		{
			this.module = module;
			shown = new XmlDocument().CreateElement("config");
			module.WriteConfig(shown);
			PropertyGrid grid = new PropertyGrid();
			grid.Dock = DockStyle.Fill;
			grid.SelectedObject = module;
			Controls.Add(grid);
			Size = defaultSize;
		}

		/// <summary>Restores the settings shown at open.</summary>
		public override bool OnStornoClick()
		{
			module.ReadConfig(shown);
			return true;
		}
	}
}
