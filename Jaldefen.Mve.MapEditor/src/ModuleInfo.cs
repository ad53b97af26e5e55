/*
 * A read-only panel showing a module type's icon and full name, a given name, and the author, date
 * and description read through ModuleInfoAttribute. InitializeComponent builds the fixed layout
 * once; UpdateInfo then fills the fields and tooltips, or clears them when the type is null.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Mve.MapEditor
{
	public class ModuleInfo : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.PictureBox icon;
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.TextBox name;
		private System.Windows.Forms.TextBox autor;
		private System.Windows.Forms.TextBox date;
		private System.Windows.Forms.TextBox type;
		private System.Windows.Forms.RichTextBox description;
		/// <summary>
		/// Created with the field, not in InitializeComponent, so Dispose releases it separately.
		/// </summary>
		private ToolTip toolTip = new ToolTip();

		internal ModuleInfo()
		{
			InitializeComponent();
		}

		private void InitializeComponent() {
			this.icon = new System.Windows.Forms.PictureBox();
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.description = new System.Windows.Forms.RichTextBox();
			this.name = new System.Windows.Forms.TextBox();
			this.autor = new System.Windows.Forms.TextBox();
			this.date = new System.Windows.Forms.TextBox();
			this.type = new System.Windows.Forms.TextBox();
			this.groupBox.SuspendLayout();
			this.SuspendLayout();
			this.icon.Location = new System.Drawing.Point(16, 32);
			this.icon.Name = "icon";
			this.icon.Size = new System.Drawing.Size(32, 32);
			this.icon.TabIndex = 11;
			this.icon.TabStop = false;
			this.groupBox.Controls.Add(this.description);
			this.groupBox.Location = new System.Drawing.Point(8, 80);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(200, 144);
			this.groupBox.TabIndex = 7;
			this.groupBox.TabStop = false;
			this.groupBox.Text = "Description";
			this.description.Anchor = (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right);
			this.description.AutoSize = true;
			this.description.BackColor = System.Drawing.SystemColors.Control;
			this.description.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.description.Location = new System.Drawing.Point(8, 16);
			this.description.Name = "description";
			this.description.ReadOnly = true;
			this.description.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
			this.description.Size = new System.Drawing.Size(184, 120);
			this.description.TabIndex = 0;
			this.description.TabStop = false;
			this.description.Text = "";
			this.name.BackColor = System.Drawing.SystemColors.Control;
			this.name.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.name.Location = new System.Drawing.Point(64, 24);
			this.name.Name = "name";
			this.name.ReadOnly = true;
			this.name.Size = new System.Drawing.Size(144, 13);
			this.name.TabIndex = 13;
			this.name.Text = "Name:";
			this.autor.BackColor = System.Drawing.SystemColors.Control;
			this.autor.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.autor.Location = new System.Drawing.Point(64, 40);
			this.autor.Name = "autor";
			this.autor.ReadOnly = true;
			this.autor.Size = new System.Drawing.Size(144, 13);
			this.autor.TabIndex = 14;
			this.autor.Text = "Author:";
			this.date.BackColor = System.Drawing.SystemColors.Control;
			this.date.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.date.Location = new System.Drawing.Point(64, 56);
			this.date.Name = "date";
			this.date.ReadOnly = true;
			this.date.Size = new System.Drawing.Size(144, 13);
			this.date.TabIndex = 15;
			this.date.Text = "Date:";
			this.type.BackColor = System.Drawing.SystemColors.Control;
			this.type.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.type.Location = new System.Drawing.Point(8, 8);
			this.type.Name = "type";
			this.type.ReadOnly = true;
			this.type.Size = new System.Drawing.Size(200, 13);
			this.type.TabIndex = 16;
			this.type.Text = "Type:";
			this.Controls.Add(this.type);
			this.Controls.Add(this.date);
			this.Controls.Add(this.autor);
			this.Controls.Add(this.name);
			this.Controls.Add(this.icon);
			this.Controls.Add(this.groupBox);
			this.Name = "ModuleInfo";
			this.Size = new System.Drawing.Size(216, 256);
			this.groupBox.ResumeLayout(false);
			this.ResumeLayout(false);

		}	

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				toolTip.Dispose();
			base.Dispose(disposing);
		}

		internal void UpdateInfo(Type type, string name)
		{
			if (type == null)
			{
				// Clears every tooltip so text from the previously shown type no longer appears.
				toolTip.RemoveAll();
				icon.Image = null;
				this.type.Text = "Type: ";
				this.name.Text = "Name:";
				autor.Text = "Author:";
				date.Text = "Date:";
				description.Text = "";
			}
			else
			{
				icon.Image = Jaldefen.Mve.Core.ModuleInfoAttribute.GetIcon (type).ToBitmap();
			
				this.type.Text = "Type: " + type.FullName;
				// The tooltip repeats the full text, which the fixed-width boxes may cut off.
				toolTip.SetToolTip (this.type, type.FullName);
			
				this.name.Text = "Name: " + name;
				toolTip.SetToolTip (this.name, name);
			
				autor.Text = "Author: " + Jaldefen.Mve.Core.ModuleInfoAttribute.GetAutor (type);
				toolTip.SetToolTip (autor, Jaldefen.Mve.Core.ModuleInfoAttribute.GetAutor (type));
			
				date.Text = "Date: " + Jaldefen.Mve.Core.ModuleInfoAttribute.GetDate (type);
				toolTip.SetToolTip (date, Jaldefen.Mve.Core.ModuleInfoAttribute.GetDate (type));

				description.Text = Jaldefen.Mve.Core.ModuleInfoAttribute.GetDescription (type);
			}
		}
	}
}
