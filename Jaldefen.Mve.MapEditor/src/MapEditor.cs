/*
 * Main MDI window of the map editor: it builds the menus, the toolbar and the tool windows, opens
 * maps from the arguments and from the saved configuration, and routes each command to the active
 * map. Console output and Trace messages are caught by the nested writer and listener on whatever
 * thread writes them, queued under one lock, and moved into the Output and Debug windows by a 200
 * ms timer. Each View item and its tool window point at each other through Tag, so the menu, the
 * close box and the saved layout share one visibility state. Item enablement is recomputed from
 * the active map's state on each MDI activation and after Run and Stop. On closing, the open file
 * names and the tool windows' layout go back into the configuration.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.MapEditor
{
	/// <summary>Main window of the editor, the MDI parent of the maps.</summary>
	public class MapEditor : Form
	{
		/// <summary>
		/// filter shared by the Open and Save As dialogs; the first pair is the one selected by
		/// default.
		/// </summary>
		private const string MAP_FILTER = "Maps (*.xml)|*.xml|All files (*.*)|*.*";

		private MenuStrip menu;
		private ToolStripMenuItem menuFile;
		private ToolStripMenuItem itemNew;
		private ToolStripMenuItem itemOpen;
		private ToolStripMenuItem itemSave;
		private ToolStripMenuItem itemSaveAs;
		private ToolStripMenuItem itemClose;
		private ToolStripMenuItem itemRecent;
		private ToolStripMenuItem itemExit;
		private ToolStripMenuItem menuEdit;
		private ToolStripMenuItem itemCut;
		private ToolStripMenuItem itemCopy;
		private ToolStripMenuItem itemPaste;
		private ToolStripMenuItem itemDelete;
		private ToolStripMenuItem itemSelectAll;
		private ToolStripMenuItem itemRotate;
		private ToolStripMenuItem itemGroup;
		private ToolStripMenuItem itemUngroup;
		private ToolStripMenuItem menuMap;
		private ToolStripMenuItem itemRun;
		private ToolStripMenuItem itemStop;
		private ToolStripMenuItem itemShowMapLevel;
		private ToolStripMenuItem menuView;
		private ToolStripMenuItem itemModuleView;
		private ToolStripMenuItem itemOutput;
		private ToolStripMenuItem itemDebug;
		private ToolStripMenuItem itemMemory;
		private ToolStripMenuItem menuTools;
		private ToolStripMenuItem itemOptions;
		private ToolStripMenuItem menuHelp;
		private ToolStripMenuItem itemAbout;
		private ToolStrip toolBar;
		private ToolStripButton buttonRun;
		private ToolStripButton buttonStop;
		/// <summary>
		/// count of runs of the active map, kept between 1 and 1,000,000; a change is written to
		/// the map's NRuns.
		/// </summary>
		private ToolStripNumericUpDown numericRuns;
		private StatusStrip statusBar;
		private ToolStripStatusLabel statusModified;

		/// <summary>
		/// read once at construction for layout, history and open files; written back in
		/// OnFormClosing.
		/// </summary>
		private MEConfig meConfig;
		private ModuleView moduleView;
		private TextBox outputText;
		private ScrolledDataGrid debugGrid;
		private DataTable debugTable = new DataTable("Debug");
		private MemoryView memoryView;
		/// <summary>
		/// Console.Out as it was before the redirect: OutputWriter still echoes to it, and Dispose
		/// puts it back.
		/// </summary>
		private TextWriter standardOutput;
		private DebugListener debugListener;
		// text and rows written on any thread, shown by the timer on the windows' thread: a flood
		// of output then cannot flood the windows' messages
		private StringBuilder pendingOutput = new StringBuilder();
		/// <summary>
		/// rows of { time, message } queued by DebugListener; guarded by the lock on pendingOutput,
		/// not by a lock of its own.
		/// </summary>
		private ArrayList pendingDebug = new ArrayList();
		/// <summary>
		/// a Windows Forms timer, so Tick runs on the windows' thread and may touch the text box
		/// and the grid.
		/// </summary>
		private Timer flushTimer = new Timer();

		/// <summary>
		/// last cut or copied group, null until the first Cut or Copy; one for all maps, so a group
		/// can be pasted into another map.
		/// </summary>
		private MapCopy? clipboard;
		/// <summary>
		/// raised before each use and never lowered, so new maps are titled Map1, Map2 and so on.
		/// </summary>
		private int countNewMaps;

		public MapEditor(string[] args)
		{
			// the count must match the Loader.Step calls below, one per loading phase.
			Loader.SetCountSteps(4);

			Loader.Step("Reading configuration");
			meConfig = new MEConfig();

			Loader.Step("Creating windows");
			InitializeComponent();
			outputText = new TextBox();
			outputText.Multiline = true;
			outputText.ReadOnly = true;
			// zero lifts the text box's own length limit; the timer limits what arrives instead.
			outputText.MaxLength = 0;
			outputText.ScrollBars = ScrollBars.Both;
			// the point and the window's display flag are only defaults: a saved position, size
			// and display flag replace them.
			CreateToolWindow("Output", outputText, MEConfig.OUTPUT, itemOutput, new Point(20, 520), true);
			debugTable.Columns.Add("Time");
			debugTable.Columns.Add("Message");
			// no new-row line: Mono's grid fails on entering an empty grid that offers one
			debugTable.DefaultView.AllowNew = false;
			debugGrid = new ScrolledDataGrid();
			debugGrid.ReadOnly = true;
			debugGrid.CaptionVisible = false;
			debugGrid.PreferredColumnWidth = 240;
			debugGrid.DataSource = debugTable;
			CreateToolWindow("Debug", debugGrid, MEConfig.DEBUG, itemDebug, new Point(560, 520), false);
			// unlike Output and Debug, Memory gets no saved position and is not shown by OnShown
			// or saved by OnFormClosing; it appears only when its item is clicked.
			memoryView = new MemoryView();
			memoryView.Owner = this;
			memoryView.Tag = itemMemory;
			memoryView.FormClosing += new FormClosingEventHandler(toolWindow_FormClosing);
			itemMemory.Tag = memoryView;

			// kept before SetOut so that OutputWriter can still reach the real console.
			standardOutput = Console.Out;
			Console.SetOut(new OutputWriter(this));
			debugListener = new DebugListener(this);
			Trace.Listeners.Add(debugListener);
			flushTimer.Interval = 200;
			flushTimer.Tick += new EventHandler(flushTimer_Tick);
			// started after the writer and listener are installed, so nothing they queue waits for
			// a later start.
			flushTimer.Start();

			Loader.Step("Loading modules");
			moduleView = new ModuleView(this);
			moduleView.Item = itemModuleView;
			// Mono would scale it to its font when shown: the saved size would grow at each start
			moduleView.AutoScale = false;
			moduleView.Owner = this;
			// default: 330 pixels left of the right edge of the primary screen's working area.
			moduleView.Location = meConfig.GetWindowPosition(MEConfig.MODULE_VIEW, new Point(Screen.PrimaryScreen.WorkingArea.Right - 330, 80));
			moduleView.Size = meConfig.GetWindowSize(MEConfig.MODULE_VIEW, new Size(230, 480));
			itemModuleView.Tag = moduleView;
			itemModuleView.Checked = meConfig.IsWindowDiplayed(MEConfig.MODULE_VIEW, true);

			Loader.Step("Opening maps");
			UpdateRecent();
			// command-line names first, then the maps open at the last exit; OpenMap returns an
			// already open map, so a file in both lists opens once, and a failing file shows its
			// error and the loop goes on.
			foreach (string[] names in new string[][] { args, meConfig.OpenFiles })
				foreach (string name in names)
					OpenMap(name);
			// sets the items even when no map could be opened.
			OnMdiChildActivate(EventArgs.Empty);
		}

		private void InitializeComponent()
		{
			this.menu = new System.Windows.Forms.MenuStrip();
			this.menuFile = new System.Windows.Forms.ToolStripMenuItem("&File");
			this.itemNew = NewItem("&New", new System.EventHandler(this.itemNew_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.N);
			this.itemOpen = NewItem("&Open...", new System.EventHandler(this.itemOpen_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.O);
			this.itemSave = NewItem("&Save", new System.EventHandler(this.itemSave_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.S);
			this.itemSaveAs = NewItem("Save &As...", new System.EventHandler(this.itemSaveAs_Click));
			this.itemClose = NewItem("&Close", new System.EventHandler(this.itemClose_Click));
			this.itemRecent = new System.Windows.Forms.ToolStripMenuItem("&Recent Maps");
			this.itemExit = NewItem("E&xit", new System.EventHandler(this.itemExit_Click));
			this.menuEdit = new System.Windows.Forms.ToolStripMenuItem("&Edit");
			this.itemCut = NewItem("Cu&t", new System.EventHandler(this.itemCut_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.X);
			this.itemCopy = NewItem("&Copy", new System.EventHandler(this.itemCopy_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C);
			this.itemPaste = NewItem("&Paste", new System.EventHandler(this.itemPaste_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V);
			this.itemDelete = NewItem("&Delete", new System.EventHandler(this.itemDelete_Click), System.Windows.Forms.Keys.Delete);
			this.itemSelectAll = NewItem("Select &All", new System.EventHandler(this.itemSelectAll_Click), System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.A);
			this.itemRotate = NewItem("&Rotate", new System.EventHandler(this.itemRotate_Click));
			this.itemGroup = NewItem("&Group", new System.EventHandler(this.itemGroup_Click));
			this.itemUngroup = NewItem("&Ungroup", new System.EventHandler(this.itemUngroup_Click));
			this.menuMap = new System.Windows.Forms.ToolStripMenuItem("&Map");
			this.itemRun = NewItem("&Run", new System.EventHandler(this.itemRun_Click), System.Windows.Forms.Keys.F5);
			this.itemStop = NewItem("&Stop", new System.EventHandler(this.itemStop_Click));
			this.itemShowMapLevel = NewItem("Show Map &Level", new System.EventHandler(this.itemShowMapLevel_Click));
			this.menuView = new System.Windows.Forms.ToolStripMenuItem("&View");
			this.itemModuleView = NewItem("&Module View", new System.EventHandler(this.itemWindow_Click));
			this.itemOutput = NewItem("&Output", new System.EventHandler(this.itemWindow_Click));
			this.itemDebug = NewItem("&Debug", new System.EventHandler(this.itemWindow_Click));
			this.itemMemory = NewItem("M&emory", new System.EventHandler(this.itemWindow_Click));
			this.menuTools = new System.Windows.Forms.ToolStripMenuItem("&Tools");
			this.itemOptions = NewItem("&Options...", new System.EventHandler(this.itemOptions_Click));
			this.menuHelp = new System.Windows.Forms.ToolStripMenuItem("&Help");
			this.itemAbout = NewItem("&About...", new System.EventHandler(this.itemAbout_Click));
			this.toolBar = new System.Windows.Forms.ToolStrip();
			this.buttonRun = new System.Windows.Forms.ToolStripButton("Run", null, new System.EventHandler(this.itemRun_Click));
			this.buttonStop = new System.Windows.Forms.ToolStripButton("Stop", null, new System.EventHandler(this.itemStop_Click));
			this.numericRuns = new Jaldefen.Mve.MapEditor.ToolStripNumericUpDown();
			this.statusBar = new System.Windows.Forms.StatusStrip();
			this.statusModified = new System.Windows.Forms.ToolStripStatusLabel();
			this.menu.SuspendLayout();
			this.toolBar.SuspendLayout();
			this.statusBar.SuspendLayout();
			this.SuspendLayout();
			// 
			// menu
			// 
			this.menu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.menuFile, this.menuEdit, this.menuMap, this.menuView, this.menuTools, this.menuHelp});
			this.menuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.itemNew, this.itemOpen, this.itemSave, this.itemSaveAs, this.itemClose,
				new System.Windows.Forms.ToolStripSeparator(), this.itemRecent,
				new System.Windows.Forms.ToolStripSeparator(), this.itemExit});
			this.menuEdit.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.itemCut, this.itemCopy, this.itemPaste, this.itemDelete,
				new System.Windows.Forms.ToolStripSeparator(), this.itemSelectAll, this.itemRotate, this.itemGroup, this.itemUngroup});
			this.menuMap.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.itemRun, this.itemStop, this.itemShowMapLevel});
			this.menuView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.itemModuleView, this.itemOutput, this.itemDebug, this.itemMemory});
			this.menuTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.itemOptions});
			this.menuHelp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.itemAbout});
			this.menu.Name = "menu";
			// 
			// toolBar
			// 
			this.toolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.buttonRun, this.buttonStop, this.numericRuns});
			this.toolBar.Name = "toolBar";
			this.numericRuns.Control.MinimumSize = new System.Drawing.Size(80, 0);
			this.numericRuns.Minimum = new decimal(1);
			this.numericRuns.Maximum = new decimal(1000000);
			this.numericRuns.ToolTipText = "Count of runs";
			this.numericRuns.ValueChanged += new System.EventHandler(this.numericRuns_ValueChanged);
			// 
			// statusBar
			// 
			this.statusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.statusModified});
			this.statusBar.Name = "statusBar";
			// 
			// MapEditor
			// 
			this.ClientSize = new System.Drawing.Size(900, 640);
			this.Controls.Add(this.toolBar);
			this.Controls.Add(this.menu);
			this.Controls.Add(this.statusBar);
			this.IsMdiContainer = true;
			this.MainMenuStrip = this.menu;
			this.Name = "MapEditor";
			this.Text = "Map Editor";
			this.menu.ResumeLayout(false);
			this.toolBar.ResumeLayout(false);
			this.statusBar.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		// the shortcut keys are set through the property: Mono registers them only there
		private static ToolStripMenuItem NewItem(string text, EventHandler click, Keys shortcutKeys = Keys.None)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, null, click);
			item.ShortcutKeys = shortcutKeys;
			return item;
		}

		#region Windows

		/// <summary>
		/// wraps content in a sizable tool window owned by the editor, with a 520 by 180 default
		/// size, and links window and item both ways through Tag. The window is not shown here:
		/// OnShown applies the item's check mark once the editor is visible.
		/// </summary>
		private void CreateToolWindow(string text, Control content, string name, ToolStripMenuItem item, Point position, bool display)
		{
			Form window = new Form();
			window.Text = text;
			window.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			window.ShowInTaskbar = false;
			window.StartPosition = FormStartPosition.Manual;
			window.Location = meConfig.GetWindowPosition(name, position);
			window.Size = meConfig.GetWindowSize(name, new Size(520, 180));
			content.Dock = DockStyle.Fill;
			window.Controls.Add(content);
			window.Owner = this;
			window.Tag = item;
			window.FormClosing += new FormClosingEventHandler(toolWindow_FormClosing);
			item.Tag = window;
			item.Checked = meConfig.IsWindowDiplayed(name, display);
		}

		protected override void OnShown(EventArgs evn)
		{
			base.OnShown(evn);
			// only these three windows are shown at start; Memory stays hidden.
			foreach (ToolStripMenuItem item in new ToolStripMenuItem[] { itemModuleView, itemOutput, itemDebug })
				((Form)item.Tag).Visible = item.Checked;
		}

		private void itemWindow_Click(object sender, EventArgs evn)
		{
			ToolStripMenuItem item = (ToolStripMenuItem)sender;
			// the check mark is the window's display state: the window follows it, and
			// toolWindow_FormClosing reuses this handler.
			item.Checked = !item.Checked;
			((Form)item.Tag).Visible = item.Checked;
		}

		private void toolWindow_FormClosing(object sender, FormClosingEventArgs evn)
		{
			// the user's close box only hides the window through its item, so the check mark stays
			// in step and the window is kept for later; other reasons, such as the application
			// exiting, close it normally.
			if (evn.CloseReason == CloseReason.UserClosing)
			{
				evn.Cancel = true;
				((ToolStripMenuItem)((Form)sender).Tag).PerformClick();
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs evn)
		{
			base.OnFormClosing(evn);
			// a handler that cancelled the close leaves the configuration untouched.
			if (evn.Cancel)
				return;

			// only maps with a file name are remembered; unsaved new maps are not reopened.
			ArrayList files = new ArrayList();
			foreach (Form child in MdiChildren)
				if (child is GMap && ((GMap)child).FileName != null)
					files.Add(((GMap)child).FileName);
			meConfig.OpenFiles = (string[])files.ToArray(typeof(string));
			meConfig.SetWindowDisplay(MEConfig.MODULE_VIEW, itemModuleView.Checked);
			// only Output and Debug get position and size saved here; the module view only its
			// display flag.
			foreach (ToolStripMenuItem item in new ToolStripMenuItem[] { itemOutput, itemDebug })
			{
				string name = item == itemOutput ? MEConfig.OUTPUT : MEConfig.DEBUG;
				meConfig.SetWindowDisplay(name, item.Checked);
				meConfig.SetWindowPosition(name, ((Form)item.Tag).Location);
				meConfig.SetWindowSize(name, ((Form)item.Tag).Size);
			}
		}

		private void flushTimer_Tick(object sender, EventArgs evn)
		{
			// Mono hangs on scrolling a window while a form of another thread (a module's window)
			// runs its own message loop: the text waits until that window closes
			foreach (Form form in Application.OpenForms)
				if (form.InvokeRequired)
					return;
			// the buffers are swapped out under the lock and shown after it, so writers on other
			// threads wait only for the copy.
			string text;
			object[] rows;
			lock (pendingOutput)
			{
				text = pendingOutput.ToString();
				pendingOutput.Length = 0;
				rows = pendingDebug.ToArray();
				pendingDebug.Clear();
			}
			// the text box is slow: a flood shows only its newest part (standard output keeps all)
			if (text.Length > 20000)
				text = text.Substring(text.Length - 20000);
			// for example 25,000 pending characters leave their last 20,000 in the window.
			if (text.Length > 0)
				outputText.AppendText(text);
			// Mono's grid rebuilds all its rows at each added row: the rows go in while it is
			// unbound, and the Debug window keeps only the newest rows
			if (rows.Length == 0)
				return;
			debugGrid.DataSource = null;
			// for example 2,500 queued rows add only the last 1,000; if the table already held
			// 400, the loop below then drops those 400 oldest rows, keeping 1,000.
			for (int i = Math.Max(0, rows.Length - 1000); i < rows.Length; i++)
				debugTable.Rows.Add((object[])rows[i]);
			while (debugTable.Rows.Count > 1000)
				debugTable.Rows.RemoveAt(0);
			debugGrid.DataSource = debugTable;
			// scrolls to the newest row, which is last after the adds and the trimming.
			debugGrid.ScrollTo(debugTable.Rows.Count - 1);
		}

		protected override void Dispose(bool disposing)
		{
			// a set standardOutput shows the constructor got as far as the redirect; restoring the
			// console and removing the listener stops later writes from reaching this form.
			if (disposing && standardOutput != null)
			{
				flushTimer.Dispose();
				Console.SetOut(standardOutput);
				Trace.Listeners.Remove(debugListener);
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Shows the error in a message box with the icon of its state, on the owner's thread.
		/// </summary>
		internal static void ErrorDialog(Form owner, Exception e, ExceptionState state)
		{
			// called off the owner's thread, the dialog is posted with BeginInvoke and the caller
			// returns at once, without waiting for the box.
			if (owner.InvokeRequired)
			{
				owner.BeginInvoke(new Action<Form, Exception, ExceptionState>(ErrorDialog), owner, e, state);
				return;
			}
			// Error and Warning get their own icons, any other state the Information icon; the
			// state's name is the caption.
			MessageBoxIcon icon = state == ExceptionState.Error ? MessageBoxIcon.Error
				: state == ExceptionState.Warning ? MessageBoxIcon.Warning : MessageBoxIcon.Information;
			MessageBox.Show(owner, e.Message, state.ToString(), MessageBoxButtons.OK, icon);
		}

		#endregion

		#region State of the items

		internal void SetStatusBar(bool modified)
		{
			statusModified.Text = modified ? "Modified" : "";
		}

		/// <summary>
		/// Save needs both flags; Paste also needs a clipboard. Cut, Copy and Delete are left to
		/// ActivateEditItems.
		/// </summary>
		internal void ActivateMapItems(bool enable, bool saved)
		{
			itemSave.Enabled = enable && saved;
			itemSaveAs.Enabled = itemClose.Enabled = itemSelectAll.Enabled = itemShowMapLevel.Enabled = numericRuns.Enabled = enable;
			itemPaste.Enabled = enable && clipboard != null;
		}

		internal void ActivateRunItems(GUIState state)
		{
			// Run only when idle, Stop only while running; NoMap disables both.
			itemRun.Enabled = buttonRun.Enabled = state == GUIState.MapIdle;
			itemStop.Enabled = buttonStop.Enabled = state == GUIState.MapRunning;
		}

		internal void ActivateEditItems(bool enable, ModuleItems items)
		{
			itemCut.Enabled = itemCopy.Enabled = itemDelete.Enabled = enable;
			// Rotate and Group need some selected item; Ungroup only a selected module group.
			itemRotate.Enabled = itemGroup.Enabled = enable && items != ModuleItems.None;
			itemUngroup.Enabled = enable && items == ModuleItems.ModuleGroup;
		}

		protected override void OnMdiChildActivate(EventArgs evn)
		{
			base.OnMdiChildActivate(evn);
			GMap map = ActiveMdiChild as GMap;
			// the map may already be disposed when the activation posted from its FormClosed
			// arrives.
			if (map != null && !map.IsDisposed)
			{
				// map items are enabled only while the map is idle, so none can be used during a
				// run.
				ActivateMapItems(map.MapState == GUIState.MapIdle, map.MapSave);
				ActivateRunItems(map.MapState);
			}
			else
			{
				// without an editable map everything is disabled and the status text cleared; edit
				// items are reset only here.
				ActivateMapItems(false, false);
				ActivateRunItems(GUIState.NoMap);
				ActivateEditItems(false, ModuleItems.None);
				SetStatusBar(false);
			}
		}

		#endregion

		#region File

		private void UpdateRecent()
		{
			itemRecent.DropDownItems.Clear();
			string[] history = meConfig.HistoryOpenedMaps;
			// numbered from the end of the history: for { a, b, c } the menu reads 1 c, 2 b, 3 a.
			for (int i = history.Length - 1; i >= 0; i--)
			{
				ToolStripMenuItem item = new ToolStripMenuItem(history.Length - i + " " + history[i], null, new EventHandler(itemRecentMap_Click));
				item.Tag = history[i];
				itemRecent.DropDownItems.Add(item);
			}
			itemRecent.Enabled = history.Length > 0;
		}

		internal GMap OpenMap(string name)
		{
			try
			{
				// made absolute before the comparison; a match returns that map without reloading
				// it or touching the history.
				name = Path.GetFullPath(name);
				foreach (Form child in MdiChildren)
					if (child is GMap && ((GMap)child).FileName == name)
						return (GMap)child;

				GMap map = new GMap(this, name);
				ShowMap(map);
				meConfig.InsertMapIntoHistory(name);
				meConfig.LastMapDir = Path.GetDirectoryName(name);
				UpdateRecent();
				return map;
			}
			catch (Exception e)
			{
				// any failure, from a bad path to a failing load, is shown and gives null; the
				// constructor ignores the result.
				ErrorDialog(this, e, ExceptionState.Error);
				return null;
			}
		}

		/// <summary>
		/// returns false after showing the error, which lets the save handlers cancel a map's
		/// closing.
		/// </summary>
		private bool SaveMap(GMap map, string name)
		{
			try
			{
				map.SaveToFile(name);
				meConfig.InsertMapIntoHistory(name);
				meConfig.LastMapDir = Path.GetDirectoryName(name);
				UpdateRecent();
				return true;
			}
			catch (Exception e)
			{
				ErrorDialog(this, e, ExceptionState.Error);
				return false;
			}
		}

		private void itemNew_Click(object sender, EventArgs evn)
		{
			GMap map = new GMap(this);
			// pre-increment: the first new map is Map1.
			map.Text = "Map" + ++countNewMaps;
			ShowMap(map);
		}

		private void ShowMap(GMap map)
		{
			// Mono would scale the map's modules to its own font on the first show
			map.AutoScale = false;
			// Mono does not activate anything when the last map closes: the items follow after it
			map.FormClosed += delegate { BeginInvoke(new Action<EventArgs>(OnMdiChildActivate), EventArgs.Empty); };
			// the parent is set before Show so the map opens inside the editor.
			map.MdiParent = this;
			map.Show();
		}

		private void itemOpen_Click(object sender, EventArgs evn)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = MAP_FILTER;
			dialog.InitialDirectory = meConfig.LastMapDir;
			if (dialog.ShowDialog(this) == DialogResult.OK)
				OpenMap(dialog.FileName);
		}

		private void itemRecentMap_Click(object sender, EventArgs evn)
		{
			OpenMap((string)((ToolStripMenuItem)sender).Tag);
		}

		/// <summary>Saves the map given as sender (a closing map) or the active map.</summary>
		internal void itemSave_Click(object sender, EventArgs evn)
		{
			// a closing map passes itself as sender; from the menu the sender is the item, so the
			// active map is used.
			GMap map = sender as GMap ?? ActiveMdiChild as GMap;
			if (map != null && !SaveMap(map, map.FileName) && evn is CancelEventArgs)
				((CancelEventArgs)evn).Cancel = CancelClose = true;
		}

		internal void itemSaveAs_Click(object sender, EventArgs evn)
		{
			GMap map = sender as GMap ?? ActiveMdiChild as GMap;
			if (map == null)
				return;
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.Filter = MAP_FILTER;
			dialog.InitialDirectory = meConfig.LastMapDir;
			// the map's title is offered as the file name.
			dialog.FileName = map.Text;
			// a cancelled dialog and a failed save both cancel the closing; from the menu, evn is
			// plain EventArgs and nothing is cancelled.
			if ((dialog.ShowDialog(this) != DialogResult.OK || !SaveMap(map, dialog.FileName)) && evn is CancelEventArgs)
				((CancelEventArgs)evn).Cancel = CancelClose = true;
		}

		private void itemClose_Click(object sender, EventArgs evn)
		{
			if (ActiveMdiChild != null)
				ActiveMdiChild.Close();
		}

		private void itemExit_Click(object sender, EventArgs evn)
		{
			Close();
		}

		#endregion

		#region Edit

		/// <summary>The active map when it can be edited, else null.</summary>
		private GMap EditedMap
		{
			get
			{
				GMap map = ActiveMdiChild as GMap;
				// a blocked map counts as none, so every edit command below returns without
				// effect.
				return map == null || map.Blocked ? null : map;
			}
		}

		private void itemCut_Click(object sender, EventArgs evn)
		{
			GMap map = EditedMap;
			if (map == null)
				return;
			// the cut group becomes the clipboard and Paste is enabled even if it was off.
			clipboard = map.SelectedGroup.Cut();
			itemPaste.Enabled = true;
			map.Refresh();
		}

		private void itemCopy_Click(object sender, EventArgs evn)
		{
			GMap map = EditedMap;
			if (map == null)
				return;
			clipboard = map.SelectedGroup.Copy();
			itemPaste.Enabled = true;
		}

		private void itemPaste_Click(object sender, EventArgs evn)
		{
			GMap map = EditedMap;
			if (map == null || clipboard == null)
				return;
			// the clipboard is kept, so the same group can be pasted again.
			map.SelectedGroup.Paste(clipboard.Value);
			map.Refresh();
		}

		private void itemDelete_Click(object sender, EventArgs evn)
		{
			GMap map = EditedMap;
			if (map == null)
				return;
			map.SelectedGroup.Remove();
			map.Refresh();
		}

		private void itemSelectAll_Click(object sender, EventArgs evn)
		{
			GMap map = EditedMap;
			if (map == null)
				return;
			// clearing first leaves exactly every item selected.
			map.SelectedGroup.UnselectAll();
			map.SelectedGroup.SelectAll();
			map.Refresh();
		}

		private void itemRotate_Click(object sender, EventArgs evn)
		{
			GMap map = EditedMap;
			if (map != null)
				map.SelectedGroup.Rotate();
		}

		private void itemGroup_Click(object sender, EventArgs evn)
		{
			GMap map = EditedMap;
			if (map == null)
				return;
			map.SelectedGroup.CreateGroup();
			// group and ungroup mark the map modified here; the other edit commands leave that to
			// the group's methods.
			map.SetMapModified();
		}

		private void itemUngroup_Click(object sender, EventArgs evn)
		{
			GMap map = EditedMap;
			if (map == null)
				return;
			map.SelectedGroup.DisposeGroup();
			map.SetMapModified();
		}

		#endregion

		#region Map

		private void itemRun_Click(object sender, EventArgs evn)
		{
			GMap map = ActiveMdiChild as GMap;
			if (map == null || map.MapState != GUIState.MapIdle)
				return;
			// map items are disabled before Start so the map cannot be edited or saved during the
			// run; Start gets the running-time and parallel-update options.
			ActivateMapItems(false, false);
			ActivateRunItems(GUIState.MapRunning);
			map.Start(ShowRunningTime, ParallelUpdates);
		}

		private void itemStop_Click(object sender, EventArgs evn)
		{
			GMap map = ActiveMdiChild as GMap;
			if (map == null)
				return;
			// the map's Stop gets StopTimeoutMS; map items come back enabled, while the run items
			// follow the state the map reports afterwards.
			map.Stop(StopTimeoutMS);
			ActivateMapItems(true, map.MapSave);
			ActivateRunItems(map.MapState);
		}

		private void itemShowMapLevel_Click(object sender, EventArgs evn)
		{
			GMap map = ActiveMdiChild as GMap;
			if (map == null)
				return;
			// levels are marked before the display flag is toggled, on each click.
			map.MarkModulesLvl();
			map.ShowMapLevel = !map.ShowMapLevel;
		}

		private void numericRuns_ValueChanged(object sender, EventArgs evn)
		{
			GMap map = ActiveMdiChild as GMap;
			// the comparison keeps a value that does not change, such as one set through
			// CountOfRuns from the map itself, from marking the map modified.
			if (map != null && map.MapModule.NRuns != (int)numericRuns.Value)
			{
				map.MapModule.NRuns = (int)numericRuns.Value;
				map.SetMapModified();
			}
		}

		private void itemOptions_Click(object sender, EventArgs evn)
		{
			new DialogOptions(this).ShowDialog(this);
		}

		private void itemAbout_Click(object sender, EventArgs evn)
		{
			new DialogAbout().ShowDialog(this);
		}

		#endregion

		#region Properties

		internal ModuleView ModuleView
		{
			get { return moduleView; }
		}

		internal MEConfig MEConfig
		{
			get { return meConfig; }
		}

		/// <summary>Folder of the program, the base of relative library paths.</summary>
		internal string DefaultPath
		{
			// trimmed and appended once, so the path ends in exactly one separator whether or not
			// the base directory had one.
			get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar; }
		}

		internal int CountOfRuns
		{
			// raises ValueChanged, which may write to the active map.
			set { numericRuns.Value = value; }
		}

		/// <summary>Set by a map whose closing the user cancelled; the MDI close then stops too.</summary>
		internal bool CancelClose { get; set; }
		/// <summary>
		/// fixed at 3000 ms; passed to each map's Stop.
		/// </summary>
		internal int StopTimeoutMS { get; } = 3000;
		internal bool ShowStatusChange { get; set; } = true;
		internal bool ShowRunningTime { get; set; }
		internal bool ParallelUpdates { get; set; }
		internal bool AutoExperimentIncrement { get; set; }
		internal bool LineAntialiasing { get; set; }
		internal bool AlignToNeighbour { get; set; }
		internal bool AlignToNearPoint { get; set; }
		internal bool MoveAdjancetControlPoints { get; set; }

		/// <summary>
		/// forwards to Globals, so the setting is program-wide rather than kept by the editor.
		/// </summary>
		internal bool EnableLogging
		{
			get { return Globals.EnableLogging; }
			set { Globals.EnableLogging = value; }
		}

		internal bool CatchExceptions
		{
			get { return Globals.CatchExceptions; }
			set { Globals.CatchExceptions = value; }
		}

		/// <summary>
		/// DebugLevel0, 1 and 2 read and write indexes 0, 1 and 2 of Globals.DebugLevels.
		/// </summary>
		internal Globals.WriteTarget DebugLevel0
		{
			get { return Globals.DebugLevels[0]; }
			set { Globals.DebugLevels[0] = value; }
		}

		internal Globals.WriteTarget DebugLevel1
		{
			get { return Globals.DebugLevels[1]; }
			set { Globals.DebugLevels[1] = value; }
		}

		internal Globals.WriteTarget DebugLevel2
		{
			get { return Globals.DebugLevels[2]; }
			set { Globals.DebugLevels[2] = value; }
		}

		#endregion

		/// <summary>Standard output: written to the original output and to the Output window.</summary>
		private class OutputWriter : TextWriter
		{
			private MapEditor mapEditor;

			internal OutputWriter(MapEditor mapEditor)
			{
				this.mapEditor = mapEditor;
			}

			public override Encoding Encoding
			{
				// reports the original console's encoding, which receives every write too.
				get { return mapEditor.standardOutput.Encoding; }
			}

			public override void Write(char value)
			{
				// char and char[] writes funnel into Write(string), and the base TextWriter's
				// other overloads reach one of these three, so each piece goes to both places
				// once.
				Write(value.ToString());
			}

			public override void Write(char[] buffer, int index, int count)
			{
				Write(new string(buffer, index, count));
			}

			public override void Write(string value)
			{
				// the console write happens outside the lock; only the append shares the lock with
				// the timer and the debug listener.
				mapEditor.standardOutput.Write(value);
				lock (mapEditor.pendingOutput)
					mapEditor.pendingOutput.Append(value);
			}
		}

		/// <summary>Debug-target messages: a row each in the Debug window.</summary>
		private class DebugListener : TraceListener
		{
			private MapEditor mapEditor;

			internal DebugListener(MapEditor mapEditor)
			{
				this.mapEditor = mapEditor;
			}

			public override void Write(string message)
			{
				// each Write becomes its own row, even a partial line.
				WriteLine(message);
			}

			public override void WriteLine(string message)
			{
				// locks pendingOutput, the one lock the timer takes for both buffers; the time
				// stamp is when the row was queued, to the millisecond, not when it is shown.
				lock (mapEditor.pendingOutput)
					mapEditor.pendingDebug.Add(new object[] { DateTime.Now.ToString("HH:mm:ss.fff"), message });
			}
		}
	}
}
