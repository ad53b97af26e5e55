/*
 * Dialog wrapping a ModuleInfo control, filled once in the constructor from the given type and
 * name; the caller sets its position.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;

using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.MapEditor {
	public class DialogInfo : System.Windows.Forms.Form	{
		private ModuleInfo moduleInfo;
		private System.Windows.Forms.Button ok;

		internal DialogInfo(Type type, string name) {
			InitializeComponent();
			moduleInfo.UpdateInfo(type, name);
		}

		private void InitializeComponent() {
			this.ok = new System.Windows.Forms.Button();
			this.moduleInfo = new ModuleInfo();
			this.SuspendLayout();
			// 
			// ok
			// 
			this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.ok.Location = new System.Drawing.Point(77, 232);
			this.ok.Name = "ok";
			this.ok.Size = new System.Drawing.Size(64, 23);
			this.ok.TabIndex = 1;
			this.ok.Text = "OK";
			// 
			// moduleInfo
			// 
			this.moduleInfo.Location = new System.Drawing.Point(0, 0);
			this.moduleInfo.Name = "moduleInfo";
			this.moduleInfo.Size = new System.Drawing.Size(216, 232);
			this.moduleInfo.TabIndex = 2;
			// 
			// DialogInfo
			// 
			this.AcceptButton = this.ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.ok;
			this.ClientSize = new System.Drawing.Size(218, 264);
			this.Controls.Add(this.moduleInfo);
			this.Controls.Add(this.ok);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogInfo";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Module info";
			this.ResumeLayout(false);
		}
	}
}
