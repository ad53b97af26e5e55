/*
 * Shows a fixed About dialog: an icon loaded from the form's resources and a group of static
 * labels, closed by one OK button that is both the accept and the cancel button, so Enter and
 * Escape both return DialogResult.OK.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Mve.MapEditor {
	public class DialogAbout : System.Windows.Forms.Form	{

		private System.Windows.Forms.Button buttonOK;
		private System.Windows.Forms.GroupBox groupBox;
		private System.Windows.Forms.Label labelCopyright2;
		private System.Windows.Forms.Label labelCopyright1;
		private System.Windows.Forms.Label labelAthor2;
		private System.Windows.Forms.Label labelAuthor1;
		private System.Windows.Forms.Label labelVersion;
		private System.Windows.Forms.Label labelSubname;
		private System.Windows.Forms.Label labelName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.PictureBox picture;

		/// <summary>
		/// Internal, so only this assembly can create the dialog; all content comes from
		/// InitializeComponent.
		/// </summary>
		internal DialogAbout() {
			InitializeComponent();
		}

		private void InitializeComponent()	{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DialogAbout));
			this.buttonOK = new System.Windows.Forms.Button();
			this.groupBox = new System.Windows.Forms.GroupBox();
			this.labelName = new System.Windows.Forms.Label();
			this.picture = new System.Windows.Forms.PictureBox();
			this.labelCopyright2 = new System.Windows.Forms.Label();
			this.labelCopyright1 = new System.Windows.Forms.Label();
			this.labelAthor2 = new System.Windows.Forms.Label();
			this.labelAuthor1 = new System.Windows.Forms.Label();
			this.labelVersion = new System.Windows.Forms.Label();
			this.labelSubname = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.groupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.picture)).BeginInit();
			this.SuspendLayout();
			// 
			// buttonOK
			// 
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.buttonOK.Location = new System.Drawing.Point(104, 232);
			this.buttonOK.Name = "buttonOK";
			this.buttonOK.Size = new System.Drawing.Size(64, 23);
			this.buttonOK.TabIndex = 7;
			this.buttonOK.Text = "OK";
			// 
			// groupBox
			// 
			this.groupBox.Controls.Add(this.label1);
			this.groupBox.Controls.Add(this.label2);
			this.groupBox.Controls.Add(this.labelName);
			this.groupBox.Controls.Add(this.picture);
			this.groupBox.Controls.Add(this.labelCopyright2);
			this.groupBox.Controls.Add(this.labelCopyright1);
			this.groupBox.Controls.Add(this.labelAthor2);
			this.groupBox.Controls.Add(this.labelAuthor1);
			this.groupBox.Controls.Add(this.labelVersion);
			this.groupBox.Controls.Add(this.labelSubname);
			this.groupBox.Location = new System.Drawing.Point(8, 8);
			this.groupBox.Name = "groupBox";
			this.groupBox.Size = new System.Drawing.Size(256, 218);
			this.groupBox.TabIndex = 8;
			this.groupBox.TabStop = false;
			// 
			// labelName
			// 
			this.labelName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.labelName.Location = new System.Drawing.Point(56, 32);
			this.labelName.Name = "labelName";
			this.labelName.Size = new System.Drawing.Size(192, 16);
			this.labelName.TabIndex = 15;
			this.labelName.Text = "Map Editor";
			// 
			// picture
			// 
			this.picture.Image = ((System.Drawing.Image)(resources.GetObject("picture.Image")));
			this.picture.Location = new System.Drawing.Point(12, 24);
			this.picture.Name = "picture";
			this.picture.Size = new System.Drawing.Size(32, 32);
			this.picture.TabIndex = 14;
			this.picture.TabStop = false;
			// 
			// labelCopyright2
			// 
			this.labelCopyright2.Location = new System.Drawing.Point(8, 88);
			this.labelCopyright2.Name = "labelCopyright2";
			this.labelCopyright2.Size = new System.Drawing.Size(240, 32);
			this.labelCopyright2.TabIndex = 13;
			this.labelCopyright2.Text = "© 2004 - 2007 Northfield Institute";
			// 
			// labelCopyright1
			// 
			this.labelCopyright1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.labelCopyright1.Location = new System.Drawing.Point(8, 72);
			this.labelCopyright1.Name = "labelCopyright1";
			this.labelCopyright1.Size = new System.Drawing.Size(240, 16);
			this.labelCopyright1.TabIndex = 12;
			this.labelCopyright1.Text = "Copyright";
			// 
			// labelAthor2
			// 
			this.labelAthor2.Location = new System.Drawing.Point(8, 136);
			this.labelAthor2.Name = "labelAthor2";
			this.labelAthor2.Size = new System.Drawing.Size(240, 40);
			this.labelAthor2.TabIndex = 10;
			this.labelAthor2.Text = "Adam Brook, Beth Carter, Chris Dale, Dana Ellis, Evan Ford, Fay Grant, Glen Hale, Hugo Irwin";
			// 
			// labelAuthor1
			// 
			this.labelAuthor1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.labelAuthor1.Location = new System.Drawing.Point(8, 120);
			this.labelAuthor1.Name = "labelAuthor1";
			this.labelAuthor1.Size = new System.Drawing.Size(240, 16);
			this.labelAuthor1.TabIndex = 9;
			this.labelAuthor1.Text = "MVE Team:";
			// 
			// labelVersion
			// 
			this.labelVersion.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.labelVersion.Location = new System.Drawing.Point(56, 48);
			this.labelVersion.Name = "labelVersion";
			this.labelVersion.Size = new System.Drawing.Size(192, 16);
			this.labelVersion.TabIndex = 8;
			this.labelVersion.Text = "Version 1.0 beta 5";
			// 
			// labelSubname
			// 
			this.labelSubname.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.labelSubname.Location = new System.Drawing.Point(56, 16);
			this.labelSubname.Name = "labelSubname";
			this.labelSubname.Size = new System.Drawing.Size(192, 16);
			this.labelSubname.TabIndex = 7;
			this.labelSubname.Text = "Modular Virtual Environment 2";
			this.labelSubname.Click += new System.EventHandler(this.labelSubname_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 195);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(240, 17);
			this.label1.TabIndex = 17;
			this.label1.Text = "http://mve.example/research/mve2";
			// 
			// label2
			// 
			this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.label2.Location = new System.Drawing.Point(8, 179);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(240, 16);
			this.label2.TabIndex = 16;
			this.label2.Text = "MVE Website:";
			// 
			// DialogAbout
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonOK;
			this.ClientSize = new System.Drawing.Size(274, 263);
			this.Controls.Add(this.groupBox);
			this.Controls.Add(this.buttonOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DialogAbout";
			this.Text = "About Map Editor";
			this.groupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.picture)).EndInit();
			this.ResumeLayout(false);

		}

		#region Special event handlers

		private void labelSubname_Click(object sender, System.EventArgs e)
		{
		}
		#endregion

	}

}
