/*
 * Setup panel for XmlSaver, with a text box for the path and a browse button. The box starts with
 * the saver's current file name. The button opens a save dialog seeded with that text and puts the
 * chosen path back into the box. Only OnOkClick copies the trimmed text into the saver's FileName.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Elementals
{
	/// <summary>
	/// Summary description for XmlSaverSetup.
	/// </summary>
	public class XmlSaverSetup : ModuleSetup
	{
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.ComponentModel.Container components = null;
		private XmlSaver saver=null;
		public XmlSaverSetup(XmlSaver saver)
		{
			// This call is required by the Windows.Forms Designer.
			InitializeComponent();

			this.saver=saver;
			// Edits in the box do not reach the saver until OK is clicked.
			textBox1.Text=saver.FileName;
		}

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(1, 2);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(198, 20);
			this.textBox1.TabIndex = 0;
			this.textBox1.Text = "textBox1";
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			// 
			// button1
			// 
			this.button1.Location = new System.Drawing.Point(207, 2);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(32, 20);
			this.button1.TabIndex = 1;
			this.button1.Text = "...";
			this.button1.Click += new System.EventHandler(this.button1_Click);
			// 
			// XmlSaverSetup
			// 
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Name = "XmlSaverSetup";
			this.Size = new System.Drawing.Size(240, 24);
			this.ResumeLayout(false);

		}
		#endregion

		public override bool OnOkClick()
		{
			// No file is opened here; a bad path only shows up on the next Execute as a "Cannot
			// open file" error.
			saver.FileName=textBox1.Text.Trim();
			return true;
		}

		private void button1_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog sfd=new SaveFileDialog();
			sfd.DefaultExt="xml";
			sfd.FileName=textBox1.Text;
			// The dialog result is not checked; the box simply receives whatever FileName the
			// dialog holds when it closes.
			sfd.ShowDialog();
			textBox1.Text=sfd.FileName;
		}

		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
		
		}
	}
}
