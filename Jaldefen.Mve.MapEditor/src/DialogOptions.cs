/*
 * Shows a modal options window for a MapEditor and copies its settings both ways. The constructor
 * fills each checkbox from the matching MapEditor property. Each of the three debug levels is a
 * set of flags, which is split across a row of three checkboxes. Clicking OK writes every value
 * back and then repaints the active map window. The Storno button has no handler, so cancelling
 * leaves the editor as it was.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.MapEditor
{
	public class DialogOptions : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button buttonOk;
		private System.Windows.Forms.Button buttonStorno;

        // added methods for debugLevel checboxes checking/unchecking
        private void SetDebugLevelCheckBoxes(CheckBox console, CheckBox debug, CheckBox log, Globals.WriteTarget level)
        {
            // Each box is checked exactly when its flag bit is set, and any other bits are
            // ignored. For example, Console|Log checks the console and log boxes and clears the
            // debug box.
            console.Checked = ((level & Globals.WriteTarget.Console) == Globals.WriteTarget.Console);
            debug.Checked = ((level & Globals.WriteTarget.Debug) == Globals.WriteTarget.Debug);
            log.Checked = ((level & Globals.WriteTarget.Log) == Globals.WriteTarget.Log);
        }

        /// <summary>
        /// Builds the inverse of SetDebugLevelCheckBoxes. It starts from 0 and ORs in one flag per
        /// checked box, so three unchecked boxes give 0. Bits outside Console, Debug and Log are
        /// not kept when a level goes through this round trip.
        /// </summary>
        private Globals.WriteTarget GetDebugLevelCheckBoxes(CheckBox console, CheckBox debug, CheckBox log)
        {
            Globals.WriteTarget level = 0;

            if (console.Checked)
                level |= Globals.WriteTarget.Console;

            if (debug.Checked)
                level |= Globals.WriteTarget.Debug;

            if (log.Checked)
                level |= Globals.WriteTarget.Log;

            return level;
        }

        private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabPageGeneral;
		private System.Windows.Forms.CheckBox showRunningTime;
		private System.Windows.Forms.TabPage tabPageEdit;
		private System.Windows.Forms.CheckBox alignToNearPoint;
		private System.Windows.Forms.CheckBox alignToNeighbour;
		private System.Windows.Forms.CheckBox moveAdjancetControlPoins;
		private System.Windows.Forms.TabPage tabPageGraphics;
		private System.Windows.Forms.CheckBox lineAntialiasing;
		private CheckBox parallelUpdatesCB;
		private CheckBox cbShowStatusChange;
		private Label label1;
		private Label label2;
		private CheckBox cbCatchExceptions;
		private TabPage tabPageExperiments;
		private CheckBox cbAutoExperimentIncrement;
		private CheckBox cbLogExperiments;
		private TabPage tabDebugLevel;
		private CheckBox cbLevel2Log;
		private CheckBox cbLevel1Log;
		private CheckBox cbLevel0Log;
		private CheckBox cbLevel2Debug;
		private CheckBox cbLevel1Debug;
		private CheckBox cbLevel0Debug;
		private CheckBox cbLevel2Con;
		private CheckBox cbLevel1Con;
		private CheckBox cbLevel0Con;
		private Label label8;
		private Label label7;
		private Label label6;
		private Label label5;
		private Label label4;
		private Label label3;
		/// <summary>
		/// InitializeComponent must run before the copying below, because the checkbox fields are
		/// null until it creates them.
		/// </summary>
		internal DialogOptions(MapEditor mapEditor)
		{  	
			// 
			// Required.
			//
			InitializeComponent();

			// The editor is kept so that buttonOk_Click can write the edited values back to the
			// same object.
			this.mapEditor = mapEditor;
			this.showRunningTime.Checked = this.mapEditor.ShowRunningTime;			
			this.moveAdjancetControlPoins.Checked = this.mapEditor.MoveAdjancetControlPoints;
			this.alignToNeighbour.Checked = this.mapEditor.AlignToNeighbour;
			this.alignToNearPoint.Checked = this.mapEditor.AlignToNearPoint;
			this.lineAntialiasing.Checked = this.mapEditor.LineAntialiasing;
			this.parallelUpdatesCB.Checked = this.mapEditor.ParallelUpdates;
			this.cbLogExperiments.Checked = this.mapEditor.EnableLogging;
			this.cbAutoExperimentIncrement.Checked = this.mapEditor.AutoExperimentIncrement;
			this.cbShowStatusChange.Checked = this.mapEditor.ShowStatusChange;
			this.cbCatchExceptions.Checked = this.mapEditor.CatchExceptions;

            // added debuglevels contexts to config form
            SetDebugLevelCheckBoxes(cbLevel0Con, cbLevel0Debug, cbLevel0Log, this.mapEditor.DebugLevel0);
            // Rows are matched by index, so level 1 uses the level 1 Con, Debug and Log boxes.
            // Keep the same pairing in buttonOk_Click.
            SetDebugLevelCheckBoxes(cbLevel1Con, cbLevel1Debug, cbLevel1Log, this.mapEditor.DebugLevel1);
            SetDebugLevelCheckBoxes(cbLevel2Con, cbLevel2Debug, cbLevel2Log, this.mapEditor.DebugLevel2);
		}

		private void InitializeComponent()
		{
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.showRunningTime = new System.Windows.Forms.CheckBox();
            this.tabPageEdit = new System.Windows.Forms.TabPage();
            this.alignToNearPoint = new System.Windows.Forms.CheckBox();
            this.alignToNeighbour = new System.Windows.Forms.CheckBox();
            this.moveAdjancetControlPoins = new System.Windows.Forms.CheckBox();
            this.tabPageGraphics = new System.Windows.Forms.TabPage();
            this.lineAntialiasing = new System.Windows.Forms.CheckBox();
            this.buttonOk = new System.Windows.Forms.Button();
            this.buttonStorno = new System.Windows.Forms.Button();
            this.parallelUpdatesCB = new System.Windows.Forms.CheckBox();
            this.cbShowStatusChange = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbCatchExceptions = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tabPageExperiments = new System.Windows.Forms.TabPage();
            this.cbLogExperiments = new System.Windows.Forms.CheckBox();
            this.cbAutoExperimentIncrement = new System.Windows.Forms.CheckBox();
            this.tabDebugLevel = new System.Windows.Forms.TabPage();
            this.label8 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.cbLevel0Con = new System.Windows.Forms.CheckBox();
            this.cbLevel1Con = new System.Windows.Forms.CheckBox();
            this.cbLevel2Con = new System.Windows.Forms.CheckBox();
            this.cbLevel0Debug = new System.Windows.Forms.CheckBox();
            this.cbLevel1Debug = new System.Windows.Forms.CheckBox();
            this.cbLevel2Debug = new System.Windows.Forms.CheckBox();
            this.cbLevel0Log = new System.Windows.Forms.CheckBox();
            this.cbLevel1Log = new System.Windows.Forms.CheckBox();
            this.cbLevel2Log = new System.Windows.Forms.CheckBox();
            this.tabControl.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.tabPageEdit.SuspendLayout();
            this.tabPageGraphics.SuspendLayout();
            this.tabPageExperiments.SuspendLayout();
            this.tabDebugLevel.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPageGeneral);
            this.tabControl.Controls.Add(this.tabPageEdit);
            this.tabControl.Controls.Add(this.tabPageGraphics);
            this.tabControl.Controls.Add(this.tabPageExperiments);
            this.tabControl.Controls.Add(this.tabDebugLevel);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(319, 168);
            this.tabControl.TabIndex = 2;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.BackColor = System.Drawing.Color.Transparent;
            this.tabPageGeneral.Controls.Add(this.label2);
            this.tabPageGeneral.Controls.Add(this.cbCatchExceptions);
            this.tabPageGeneral.Controls.Add(this.label1);
            this.tabPageGeneral.Controls.Add(this.cbShowStatusChange);
            this.tabPageGeneral.Controls.Add(this.parallelUpdatesCB);
            this.tabPageGeneral.Controls.Add(this.showRunningTime);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Size = new System.Drawing.Size(311, 142);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // showRunningTime
            // 
            this.showRunningTime.Location = new System.Drawing.Point(8, 16);
            this.showRunningTime.Name = "showRunningTime";
            this.showRunningTime.Size = new System.Drawing.Size(128, 16);
            this.showRunningTime.TabIndex = 3;
            this.showRunningTime.Text = "Show running time";
            // 
            // tabPageEdit
            // 
            this.tabPageEdit.Controls.Add(this.moveAdjancetControlPoins);
            this.tabPageEdit.Controls.Add(this.alignToNearPoint);
            this.tabPageEdit.Controls.Add(this.alignToNeighbour);
            this.tabPageEdit.Location = new System.Drawing.Point(4, 22);
            this.tabPageEdit.Name = "tabPageEdit";
            this.tabPageEdit.Size = new System.Drawing.Size(311, 142);
            this.tabPageEdit.TabIndex = 1;
            this.tabPageEdit.Text = "Edit";
            this.tabPageEdit.UseVisualStyleBackColor = true;
            // 
            // alignToNearPoint
            // 
            this.alignToNearPoint.Location = new System.Drawing.Point(8, 72);
            this.alignToNearPoint.Name = "alignToNearPoint";
            this.alignToNearPoint.Size = new System.Drawing.Size(128, 16);
            this.alignToNearPoint.TabIndex = 5;
            this.alignToNearPoint.Text = "Align to near point";
            // 
            // alignToNeighbour
            // 
            this.alignToNeighbour.Location = new System.Drawing.Point(8, 48);
            this.alignToNeighbour.Name = "alignToNeighbour";
            this.alignToNeighbour.Size = new System.Drawing.Size(128, 16);
            this.alignToNeighbour.TabIndex = 4;
            this.alignToNeighbour.Text = "Align to neighbour";
            // 
            // moveAdjancetControlPoins
            // 
            this.moveAdjancetControlPoins.Location = new System.Drawing.Point(8, 16);
            this.moveAdjancetControlPoins.Name = "moveAdjancetControlPoins";
            this.moveAdjancetControlPoins.Size = new System.Drawing.Size(176, 16);
            this.moveAdjancetControlPoins.TabIndex = 6;
            this.moveAdjancetControlPoins.Text = "Move adjancet control poins";
            // 
            // tabPageGraphics
            // 
            this.tabPageGraphics.Controls.Add(this.lineAntialiasing);
            this.tabPageGraphics.Location = new System.Drawing.Point(4, 22);
            this.tabPageGraphics.Name = "tabPageGraphics";
            this.tabPageGraphics.Size = new System.Drawing.Size(311, 142);
            this.tabPageGraphics.TabIndex = 2;
            this.tabPageGraphics.Text = "Graphics";
            this.tabPageGraphics.UseVisualStyleBackColor = true;
            // 
            // lineAntialiasing
            // 
            this.lineAntialiasing.Location = new System.Drawing.Point(8, 16);
            this.lineAntialiasing.Name = "lineAntialiasing";
            this.lineAntialiasing.Size = new System.Drawing.Size(112, 16);
            this.lineAntialiasing.TabIndex = 7;
            this.lineAntialiasing.Text = "Line antialiasing";
            // 
            // buttonOk
            // 
            this.buttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOk.Location = new System.Drawing.Point(128, 176);
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.Size = new System.Drawing.Size(64, 23);
            this.buttonOk.TabIndex = 0;
            this.buttonOk.Text = "OK";
            this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
            // 
            // buttonStorno
            // 
            this.buttonStorno.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.buttonStorno.Location = new System.Drawing.Point(200, 176);
            this.buttonStorno.Name = "buttonStorno";
            this.buttonStorno.Size = new System.Drawing.Size(64, 23);
            this.buttonStorno.TabIndex = 1;
            this.buttonStorno.Text = "Storno";
            // 
            // parallelUpdatesCB
            // 
            this.parallelUpdatesCB.Location = new System.Drawing.Point(8, 38);
            this.parallelUpdatesCB.Name = "parallelUpdatesCB";
            this.parallelUpdatesCB.Size = new System.Drawing.Size(128, 16);
            this.parallelUpdatesCB.TabIndex = 4;
            this.parallelUpdatesCB.Text = "Parallel updates";
            // 
            // cbShowStatusChange
            // 
            this.cbShowStatusChange.AutoSize = true;
            this.cbShowStatusChange.Location = new System.Drawing.Point(8, 60);
            this.cbShowStatusChange.Name = "cbShowStatusChange";
            this.cbShowStatusChange.Size = new System.Drawing.Size(213, 17);
            this.cbShowStatusChange.TabIndex = 5;
            this.cbShowStatusChange.Text = "Show status change on module buttons";
            this.cbShowStatusChange.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label1.Location = new System.Drawing.Point(8, 80);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(243, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "[ie.: to improve map performance during rendering]";
            // 
            // cbCatchExceptions
            // 
            this.cbCatchExceptions.AutoSize = true;
            this.cbCatchExceptions.Location = new System.Drawing.Point(8, 96);
            this.cbCatchExceptions.Name = "cbCatchExceptions";
            this.cbCatchExceptions.Size = new System.Drawing.Size(108, 17);
            this.cbCatchExceptions.TabIndex = 7;
            this.cbCatchExceptions.Text = "Catch exceptions";
            this.cbCatchExceptions.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.ForeColor = System.Drawing.SystemColors.GrayText;
            this.label2.Location = new System.Drawing.Point(8, 116);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(150, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "[ie.: to allow easier debugging]";
            // 
            // tabPageExperiments
            // 
            this.tabPageExperiments.Controls.Add(this.cbLogExperiments);
            this.tabPageExperiments.Controls.Add(this.cbAutoExperimentIncrement);
            this.tabPageExperiments.Location = new System.Drawing.Point(4, 22);
            this.tabPageExperiments.Name = "tabPageExperiments";
            this.tabPageExperiments.Size = new System.Drawing.Size(311, 142);
            this.tabPageExperiments.TabIndex = 3;
            this.tabPageExperiments.Text = "Experiment logging";
            this.tabPageExperiments.UseVisualStyleBackColor = true;
            // 
            // cbLogExperiments
            // 
            this.cbLogExperiments.AutoSize = true;
            this.cbLogExperiments.Location = new System.Drawing.Point(8, 16);
            this.cbLogExperiments.Name = "cbLogExperiments";
            this.cbLogExperiments.Size = new System.Drawing.Size(150, 17);
            this.cbLogExperiments.TabIndex = 1;
            this.cbLogExperiments.Text = "Enable experiment logging";
            this.cbLogExperiments.UseVisualStyleBackColor = true;
            // 
            // cbAutoExperimentIncrement
            // 
            this.cbAutoExperimentIncrement.AutoSize = true;
            this.cbAutoExperimentIncrement.Location = new System.Drawing.Point(8, 39);
            this.cbAutoExperimentIncrement.Name = "cbAutoExperimentIncrement";
            this.cbAutoExperimentIncrement.Size = new System.Drawing.Size(192, 17);
            this.cbAutoExperimentIncrement.TabIndex = 0;
            this.cbAutoExperimentIncrement.Text = "New experiment with each map run";
            this.cbAutoExperimentIncrement.UseVisualStyleBackColor = true;
            // 
            // tabDebugLevel
            // 
            this.tabDebugLevel.Controls.Add(this.cbLevel2Log);
            this.tabDebugLevel.Controls.Add(this.cbLevel1Log);
            this.tabDebugLevel.Controls.Add(this.cbLevel0Log);
            this.tabDebugLevel.Controls.Add(this.cbLevel2Debug);
            this.tabDebugLevel.Controls.Add(this.cbLevel1Debug);
            this.tabDebugLevel.Controls.Add(this.cbLevel0Debug);
            this.tabDebugLevel.Controls.Add(this.cbLevel2Con);
            this.tabDebugLevel.Controls.Add(this.cbLevel1Con);
            this.tabDebugLevel.Controls.Add(this.cbLevel0Con);
            this.tabDebugLevel.Controls.Add(this.label8);
            this.tabDebugLevel.Controls.Add(this.label7);
            this.tabDebugLevel.Controls.Add(this.label6);
            this.tabDebugLevel.Controls.Add(this.label5);
            this.tabDebugLevel.Controls.Add(this.label4);
            this.tabDebugLevel.Controls.Add(this.label3);
            this.tabDebugLevel.Location = new System.Drawing.Point(4, 22);
            this.tabDebugLevel.Name = "tabDebugLevel";
            this.tabDebugLevel.Size = new System.Drawing.Size(311, 142);
            this.tabDebugLevel.TabIndex = 4;
            this.tabDebugLevel.Text = "Debug level";
            this.tabDebugLevel.UseVisualStyleBackColor = true;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(245, 9);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(25, 13);
            this.label8.TabIndex = 5;
            this.label8.Text = "Log";
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(153, 9);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(72, 13);
            this.label7.TabIndex = 4;
            this.label7.Text = "Debug/Trace";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(96, 9);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(45, 13);
            this.label6.TabIndex = 3;
            this.label6.Text = "Console";
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 96);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(73, 13);
            this.label5.TabIndex = 2;
            this.label5.Text = "Debug level 2";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 63);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(73, 13);
            this.label4.TabIndex = 1;
            this.label4.Text = "Debug level 1";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 13);
            this.label3.TabIndex = 0;
            this.label3.Text = "Debug level 0";
            // 
            // cbLevel0Con
            // 
            this.cbLevel0Con.AutoSize = true;
            this.cbLevel0Con.Location = new System.Drawing.Point(112, 31);
            this.cbLevel0Con.Name = "cbLevel0Con";
            this.cbLevel0Con.Size = new System.Drawing.Size(15, 14);
            this.cbLevel0Con.TabIndex = 6;
            this.cbLevel0Con.UseVisualStyleBackColor = true;
            // 
            // cbLevel1Con
            // 
            this.cbLevel1Con.AutoSize = true;
            this.cbLevel1Con.Location = new System.Drawing.Point(112, 62);
            this.cbLevel1Con.Name = "cbLevel1Con";
            this.cbLevel1Con.Size = new System.Drawing.Size(15, 14);
            this.cbLevel1Con.TabIndex = 7;
            this.cbLevel1Con.UseVisualStyleBackColor = true;
            // 
            // cbLevel2Con
            // 
            this.cbLevel2Con.AutoSize = true;
            this.cbLevel2Con.Location = new System.Drawing.Point(112, 95);
            this.cbLevel2Con.Name = "cbLevel2Con";
            this.cbLevel2Con.Size = new System.Drawing.Size(15, 14);
            this.cbLevel2Con.TabIndex = 8;
            this.cbLevel2Con.UseVisualStyleBackColor = true;
            // 
            // cbLevel0Debug
            // 
            this.cbLevel0Debug.AutoSize = true;
            this.cbLevel0Debug.Location = new System.Drawing.Point(181, 31);
            this.cbLevel0Debug.Name = "cbLevel0Debug";
            this.cbLevel0Debug.Size = new System.Drawing.Size(15, 14);
            this.cbLevel0Debug.TabIndex = 9;
            this.cbLevel0Debug.UseVisualStyleBackColor = true;
            // 
            // cbLevel1Debug
            // 
            this.cbLevel1Debug.AutoSize = true;
            this.cbLevel1Debug.Location = new System.Drawing.Point(181, 62);
            this.cbLevel1Debug.Name = "cbLevel1Debug";
            this.cbLevel1Debug.Size = new System.Drawing.Size(15, 14);
            this.cbLevel1Debug.TabIndex = 10;
            this.cbLevel1Debug.UseVisualStyleBackColor = true;
            // 
            // cbLevel2Debug
            // 
            this.cbLevel2Debug.AutoSize = true;
            this.cbLevel2Debug.Location = new System.Drawing.Point(181, 95);
            this.cbLevel2Debug.Name = "cbLevel2Debug";
            this.cbLevel2Debug.Size = new System.Drawing.Size(15, 14);
            this.cbLevel2Debug.TabIndex = 11;
            this.cbLevel2Debug.UseVisualStyleBackColor = true;
            // 
            // cbLevel0Log
            // 
            this.cbLevel0Log.AutoSize = true;
            this.cbLevel0Log.Location = new System.Drawing.Point(250, 31);
            this.cbLevel0Log.Name = "cbLevel0Log";
            this.cbLevel0Log.Size = new System.Drawing.Size(15, 14);
            this.cbLevel0Log.TabIndex = 12;
            this.cbLevel0Log.UseVisualStyleBackColor = true;
            // 
            // cbLevel1Log
            // 
            this.cbLevel1Log.AutoSize = true;
            this.cbLevel1Log.Location = new System.Drawing.Point(250, 62);
            this.cbLevel1Log.Name = "cbLevel1Log";
            this.cbLevel1Log.Size = new System.Drawing.Size(15, 14);
            this.cbLevel1Log.TabIndex = 13;
            this.cbLevel1Log.UseVisualStyleBackColor = true;
            // 
            // cbLevel2Log
            // 
            this.cbLevel2Log.AutoSize = true;
            this.cbLevel2Log.Location = new System.Drawing.Point(250, 95);
            this.cbLevel2Log.Name = "cbLevel2Log";
            this.cbLevel2Log.Size = new System.Drawing.Size(15, 14);
            this.cbLevel2Log.TabIndex = 14;
            this.cbLevel2Log.UseVisualStyleBackColor = true;
            // 
            // DialogOptions
            // 
            this.AcceptButton = this.buttonOk;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.buttonStorno;
            this.ClientSize = new System.Drawing.Size(319, 208);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.buttonOk);
            this.Controls.Add(this.buttonStorno);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DialogOptions";
            this.Text = "Options";
            this.tabControl.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.tabPageEdit.ResumeLayout(false);
            this.tabPageGraphics.ResumeLayout(false);
            this.tabPageExperiments.ResumeLayout(false);
            this.tabPageExperiments.PerformLayout();
            this.tabDebugLevel.ResumeLayout(false);
            this.tabDebugLevel.PerformLayout();
            this.ResumeLayout(false);

		}
		/// <summary>
		/// This is the editor passed to the constructor. Its properties are read when the dialog
		/// opens and written only on OK.
		/// </summary>
		private MapEditor mapEditor;
		/// <summary>
		/// Runs before the dialog closes with DialogResult.OK. It copies each checkbox back to the
		/// property it was filled from in the constructor.
		/// </summary>
		private void buttonOk_Click(object sender, System.EventArgs evn)
		{
			mapEditor.ShowRunningTime = showRunningTime.Checked;
			mapEditor.MoveAdjancetControlPoints = moveAdjancetControlPoins.Checked;
			mapEditor.AlignToNeighbour = alignToNeighbour.Checked;
			mapEditor.AlignToNearPoint = alignToNearPoint.Checked;
			mapEditor.LineAntialiasing = lineAntialiasing.Checked;
			mapEditor.ParallelUpdates = parallelUpdatesCB.Checked;
			mapEditor.EnableLogging = cbLogExperiments.Checked;
			mapEditor.AutoExperimentIncrement = cbAutoExperimentIncrement.Checked;
			mapEditor.ShowStatusChange = cbShowStatusChange.Checked;
			mapEditor.CatchExceptions = cbCatchExceptions.Checked;

            // added handle for debuglevel options
            mapEditor.DebugLevel0 = GetDebugLevelCheckBoxes(cbLevel0Con, cbLevel0Debug, cbLevel0Log);
            mapEditor.DebugLevel1 = GetDebugLevelCheckBoxes(cbLevel1Con, cbLevel1Debug, cbLevel1Log);
            mapEditor.DebugLevel2 = GetDebugLevelCheckBoxes(cbLevel2Con, cbLevel2Debug, cbLevel2Log);
            // The as cast gives null when no MDI child is active or the active child is not a
            // GMap, and then no refresh happens. Otherwise the repaint applies settings such as
            // line antialiasing to the map at once.
            GMap map = mapEditor.ActiveMdiChild as GMap;
			if (map != null)
				map.Refresh();
		}
	}
}
