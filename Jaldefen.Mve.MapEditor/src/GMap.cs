/*
 * Shows a map model as an editable diagram in a child window of the map editor. Modules appear as
 * GModule child controls, and connections are GConnection objects in a list that the form paints
 * itself. Editing methods change the MapModule first, then the graphic objects, then call
 * SetMapModified to flag unsaved changes. The mouse and drag-and-drop handlers share the edit
 * state set by FindConnection and an overlay (drawGraphics, startPoint, endPoint) that OnPaint
 * draws. Start runs the Runtime on a worker thread and sets blocked, which makes most input
 * handlers return early; Stop cancels the run, then aborts it after a timeout.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.MapEditor
{
	/// <summary>Represents model in model/graph view.</summary>
	public class GMap : Form 
	{
		#region Constants
		internal const string DEFAULT_GROUP_NAME = "Group";
		#endregion

		#region Fields
		MapEditor mapEditor;
		MapModule mapModule;
		SelectedGroup selectedGroup;
		/// <summary>
		/// Graphic connections in paint order. FindConnection hit-tests them in this order, so the
		/// first match wins where connections overlap.
		/// </summary>
		ArrayList gConnections = new ArrayList(100);
		/// <summary>
		/// Client position of the last mouse press, not adjusted for scrolling. OnDragOver moves it
		/// along during a group drag so each move is relative to the previous one. OnMouseMove
		/// treats (0,0) as no press.
		/// </summary>
		Point mouseLocation = new Point();
		/// <summary>
		/// Set together with the two fields below by FindConnection. A hit on a control point
		/// leaves partEditConnection at -1, and a hit on a segment stores that segment's index,
		/// which later becomes the insert position for a new control point.
		/// </summary>
		GConnection editConnection;
		int partEditConnection = -1;
		GControlPoint editControlPoint;
		/// <summary>
		/// Chooses which overlay OnPaint draws. For Connection, startPoint and endPoint are the two
		/// line ends. For Selection, startPoint is the top-left corner and endPoint holds the width
		/// and height.
		/// </summary>
		DrawGraphics drawGraphics;
		Point startPoint = new Point();
		Point endPoint = new Point();
		
		private ContextMenu controlPointMenu;
		private MenuItem itemRemovePoint;
		private MenuItem itemSeparatorII;
		private MenuItem itemRemoveConnectionII;
		private ContextMenu connectionMenu;
		private MenuItem itemAddPoint;
		private MenuItem itemSeparatorI;
		private MenuItem itemRemoveConnectionI;
		
		/// <summary>
		/// Shared by every map window and created once in the static constructor.
		/// </summary>
		static Pen selectionPen;
		static SolidBrush descriptionBrush;
		static Font descriptionFont;
		
		string fileName;
		/// <summary>
		/// While false, Refresh does nothing. ReconstructMap uses this to keep the diagram from
		/// repainting while it is half built.
		/// </summary>
		bool refreshAllow = true;
		bool showMapLevel = false;
		bool blocked = false;
		/// <summary>
		/// mapModified marks unsaved edits. mapSave becomes true once the map is loaded from or
		/// saved to a file, so closing with Yes can use Save instead of Save As.
		/// </summary>
		bool mapModified;
		bool mapSave;
		
		Runtime runtime;
		/// <summary>
		/// Non-null only while a run is in progress. It is written under lock(this) because Execute
		/// clears it on the worker thread while Stop reads it on the UI thread.
		/// </summary>
		Thread threadExecute;
		#endregion
		
		#region Static Constructor
		static GMap() 
		{
			selectionPen = new Pen(Color.Black);
			selectionPen.DashStyle = DashStyle.Dot;

			descriptionBrush = new SolidBrush(Color.Black);
			descriptionFont = new System.Drawing.Font(
				"Arial", 9f, FontStyle.Bold);
		}
		#endregion
		
		#region Constructors
		/// <summary>
		/// Turns on user painting and double buffering so the connections drawn in OnPaint do not
		/// flicker. It then builds an empty model, binds the runtime to it, and takes the window
		/// state and size from the model's defaults.
		/// </summary>
		internal GMap(MapEditor mapEditor)
		{
			TabStop = false;
			SetStyle(
				ControlStyles.UserPaint | 
				ControlStyles.ResizeRedraw | 
				ControlStyles.AllPaintingInWmPaint | 
				ControlStyles.DoubleBuffer,
				true);

			InitializeComponent();
			
			this.mapEditor = mapEditor;
			selectedGroup = new SelectedGroup(this);
			mapModule = new MapModule();
			runtime = new Runtime();
			runtime.Map = mapModule;

			WindowState = mapModule.mapWindowState;
			Size = mapModule.mapSize;
		}

		/// <summary>
		/// Chains to the basic constructor first, so the model and runtime exist before the file is
		/// loaded into them.
		/// </summary>
		internal GMap(MapEditor mapEditor, string nameLoadFile)
			: this(mapEditor)
		{
			LoadFromFile(nameLoadFile);
		}

		/// <summary>
		/// Both context menus send Remove Connection to one handler, which acts on editConnection.
		/// </summary>
		private void InitializeComponent() 
		{
			this.controlPointMenu = new ContextMenu();
			this.itemRemovePoint = new MenuItem();
			this.itemSeparatorII = new MenuItem();
			this.itemRemoveConnectionII = new MenuItem();
			this.connectionMenu = new ContextMenu();
			this.itemAddPoint = new MenuItem();
			this.itemSeparatorI = new MenuItem();
			this.itemRemoveConnectionI = new MenuItem();
            //
            // controlPointMenu
            //
            this.controlPointMenu.MenuItems.AddRange(
				new MenuItem[] {
					this.itemRemovePoint,
					this.itemSeparatorII,
					this.itemRemoveConnectionII});
            //
            // itemRemovePoint
            //
            this.itemRemovePoint.Index = 0;
            this.itemRemovePoint.Text = "Remove Control Point";
            this.itemRemovePoint.Click += new System.EventHandler(this.itemRemovePoint_Click);
            //
            // itemSeparatorII
            //
            this.itemSeparatorII.Index = 1;
            this.itemSeparatorII.Text = "-";
            //
            // itemRemoveConnectionII
            //
            this.itemRemoveConnectionII.Index = 2;
            this.itemRemoveConnectionII.Text = "Remove Connection";
            this.itemRemoveConnectionII.Click += new System.EventHandler(this.itemRemoveConnection_Click);
            //
            // connectionMenu
            //
            this.connectionMenu.MenuItems.AddRange(
				new MenuItem[] {
					this.itemAddPoint,
					this.itemSeparatorI,
					this.itemRemoveConnectionI});
            //
            // itemAddPoint
            //
            this.itemAddPoint.Index = 0;
            this.itemAddPoint.Text = "Add Control Point";
            this.itemAddPoint.Click += new System.EventHandler(this.itemAddPoint_Click);
            //
            // itemSeparatorI
            //
            this.itemSeparatorI.Index = 1;
            this.itemSeparatorI.Text = "-";
            //
            // itemRemoveConnectionI
            //
            this.itemRemoveConnectionI.Index = 2;
            this.itemRemoveConnectionI.Text = "Remove Connection";
            this.itemRemoveConnectionI.Click += new System.EventHandler(this.itemRemoveConnection_Click);
            //
            // GMap
            //
            this.AllowDrop = true;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.AutoScroll = true;
            this.BackColor = System.Drawing.Color.WhiteSmoke;
            this.ClientSize = new System.Drawing.Size(712, 506);
            this.MinimumSize = new System.Drawing.Size(200, 120);
            this.Name = "GMap";
            this.ShowInTaskbar = false;
		}
		#endregion
		
		#region Build Model Methods

		/// <summary>
		/// Adds the module to the model first, so a failure there leaves no graphic module behind.
		/// </summary>
		internal GModule AddModule(string name, Type type)
		{
			Module module = mapModule.AddModule(name, type);
			return AddModule(module);
		}

		internal GModule AddModule(Module module)
		{
			GModule gModule = new GModule(this, module);
			// Model positions are unscrolled map coordinates. AutoScrollPosition is negative when
			// scrolled, so a module at (300,200) with the view scrolled 100 right gets control
			// location (200,200).
			gModule.Location = module.Position + (Size)AutoScrollPosition;
			gModule.Parent = this;
			// Index 0 puts the new module in front of the other controls.
			Controls.SetChildIndex(gModule, 0);
			
			SetMapModified();
			return gModule;
		}
		
		/// <summary>
		/// Detaches every connection on the module's ports before removing the module from the
		/// model. Links into an in-port are disconnected. For each out-port connection, the model
		/// connection is removed, the target in-port's link is cleared and the connection leaves
		/// gConnections. A model error is reported, but the cleanup goes on.
		/// </summary>
		internal void RemoveModule(GModule gModule)
		{
			GConnection gConnection;
		
			foreach(Control c in gModule.Controls)
			{
				if(c is GInPort)
				{
					gConnection = ((GInPort)c).Link;
					if(gConnection != null)
						gConnection.Disconnect();
				}
				
				if(c is GOutPort)
				{
					foreach(GConnection gcon in ((GOutPort)c).GConnections)
					{
						if(gcon.GInPort != null)
						{
							try
							{
								// A connection with no GOutPort has its model out-port taken from
								// the connection itself.
								if(gcon.GOutPort != null)
									mapModule.RemoveConnection(gcon.GOutPort.OutPort, 
										gcon.GInPort.InPort);
								else
									mapModule.RemoveConnection(gcon.OutPort, 
										gcon.GInPort.InPort);
							}
							catch(MveException e)
							{
								MapEditor.ErrorDialog(mapEditor, e, 
									ExceptionState.Error);
							}
							
							gcon.GInPort.Link = null;
						}
						
						gConnections.Remove(gcon);
					}
				}
			}
			
			mapModule.RemoveModule(gModule.Module);
			Controls.Remove(gModule);
			SetMapModified();
		}
		
		/// <summary>
		/// Returns the top-level GModule that shows the module, either directly or as a group
		/// containing it at any depth. Returns null when no such control exists.
		/// </summary>
		internal GModule FindModule(Module module)
		{
			Module _module;
			
			foreach(Control gModule in Controls)
			{
				if(gModule is GModule)
				{
					_module = ((GModule)gModule).Module;
					if(_module.isGroup)
					{
						// the modules of inner groups are searched too
						ArrayList items = new ArrayList(((ModuleGroup)_module).Modules);
						for(int i = 0; i < items.Count; i++)
						{
							Module item = (Module)items[i];
							if(item == module) 
								return (gModule as GModule);
							if(item.isGroup)
								items.AddRange(((ModuleGroup)item).Modules);
						}
					}
					else if(_module == module) 
						return (gModule as GModule);
				}
			}
			return null;
		}
		
		/// <summary>
		/// If the model rejects the connection, its exception leaves before any graphic connection
		/// is created or listed.
		/// </summary>
		internal GConnection AddConnection(GOutPort gOutPort, GInPort gInPort)
		{
			mapModule.AddConnection(gOutPort.OutPort, gInPort.InPort);
			GConnection gConnection = new GConnection(this, gOutPort, gInPort);
			gConnections.Add(gConnection);

			SetMapModified();
			return gConnection;
		}
		
		internal void RemoveConnection(GConnection gConnection)
		{
			gConnection.Disconnect();
			SetMapModified();
		}
		
		/// <summary>
		/// Stores a preview line that OnPaint draws until Refresh(true) or another overlay replaces
		/// it.
		/// </summary>
		internal void DrawConnection(Point startConnection, Point endConnection)
		{
			startPoint = startConnection;
			endPoint = endConnection;
			drawGraphics = DrawGraphics.Connection;
			Refresh();
		}
		
		/// <summary>
		/// Takes map coordinates. In each connection a control point wins over a segment. A click
		/// on empty space clears the selection unless Ctrl is held, which keeps it for adding more
		/// items.
		/// </summary>
		private void FindConnection(Point location)
		{
			editConnection = null;
			partEditConnection = -1;
			editControlPoint = null;
			
			foreach(GConnection gConnection in gConnections)
			{
				if((editControlPoint = gConnection.IsSelectControlPoint(
						location)) != null)
				{
					editConnection = gConnection;
					selectedGroup.ModifierSelection(editControlPoint);
					break;
				}
				else if((partEditConnection = gConnection.IsSelectedConnection(
						location)) != -1)
				{
					editConnection = gConnection;
					selectedGroup.ModifierSelection(gConnection);
					break;
				}
			}
			
			if(editConnection == null && ((ModifierKeys & Keys.Control) == 0))
				selectedGroup.UnselectAll();
			
			Refresh();
		}
		
		/// <summary>
		/// Inserts the point at the same index in the model path and in the graphic connection,
		/// which keeps the two lists aligned. A null connection changes nothing and returns null.
		/// </summary>
		internal GControlPoint AddControlPoint(GConnection gConnection, 
			int connectionPart, Point point)
		{
			if(gConnection != null)
			{

				ControlPoint controlPoint = new ControlPoint(point);
				gConnection.GInPort.InPort.Path.Insert(connectionPart, 
					controlPoint);
				
				GControlPoint gControlPoint = new GControlPoint(gConnection, 
					controlPoint);
				gConnection.Insert(connectionPart, gControlPoint);
				
				SetMapModified();
				return gControlPoint;
			}
			return null;
		}
		
		/// <summary>
		/// Removes the point from the model path and from the graphic connection. A point with no
		/// connection changes nothing.
		/// </summary>
		internal void RemoveControlPoint(GControlPoint gControlPoint)
		{
			if(gControlPoint != null)
			{
				GConnection gConnection = gControlPoint.GConnection;
				if(gConnection != null)
				{
					gConnection.GInPort.InPort.Path.Remove(
						gControlPoint.ControlPoint);
					gConnection.Remove(gControlPoint);
					SetMapModified();
				}
			}
		}
		
		/// <summary>
		/// Rebuilds all graphic objects from the model. Only modules that are not inside a group
		/// get a control. The second pass connects each virtual connection to the collected
		/// GOutPort whose OutPort matches. The finally block turns refreshing back on, and that
		/// setter repaints once.
		/// </summary>
		internal void ReconstructMap()
		{
			ArrayList gOutPorts = new ArrayList(100);
			
			RefreshAllow = false;

			try
			{
				Controls.Clear();
				gConnections.Clear();
				selectedGroup.UnselectAll();

				GModule gModule;
				foreach(Module item in mapModule.Modules)
				{
					if(!item.IsInGroup)
					{
						gModule = new GModule(this, item, gOutPorts);
						gModule.Location = item.Position;
						gModule.Parent = this;
					}
				}

				foreach(GConnection gConnection in gConnections)
				{
					if(gConnection.IsVirtualConnection())
					{
						foreach(GOutPort gOutPort in gOutPorts)
						{
							if(gConnection.OutPort == gOutPort.OutPort)
								gConnection.Connect(gOutPort);
						}
					}
				}
			}
			finally 
			{
				RefreshAllow = true;
			}
		}
		
		#endregion
		
		/// <summary>
		/// A load error is shown only as a warning. The file name is still taken and the diagram is
		/// rebuilt from whatever the model then holds, and the window size is restored afterwards.
		/// </summary>
		internal void LoadFromFile(string name)
		{
			try
			{
				mapModule.LoadFromXML(name);
			}
			catch(MveException e) 
			{
				MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Warning);
			}

			fileName = name;
			Text = Path.GetFileName(name);
			ReconstructMap();

			mapSave = true;
			mapModified = false;
			mapEditor.SetStatusBar(false);
			
			Size = mapModule.mapSize;
			WindowState = mapModule.mapWindowState;
		}
		
		/// <summary>
		/// Size is stored only in the normal window state, so a maximized size does not overwrite
		/// the restore size. If SaveIntoXML throws, the name and flags stay unchanged.
		/// </summary>
		internal void SaveToFile(string name)
		{
			mapModule.mapWindowState = WindowState;
			if(WindowState == FormWindowState.Normal)
				mapModule.mapSize = Size;
			
			mapModule.SaveIntoXML(name);
			
			fileName = name;
			Text = Path.GetFileName(name);
			mapSave = true;
			mapModified = false;
			
			mapEditor.SetStatusBar(false);
			mapEditor.ActivateMapItems(true, true);
		}
		
		#region Run and Stop Methods
		
		/// <summary>
		/// Runs on the worker thread. ThreadAbortException is rethrown so an abort from Stop is not
		/// reported as an error. The finally block marks the map idle and unblocked, then uses
		/// BeginInvoke to update the editor's menus on the UI thread. Because threadExecute is
		/// already null there, MapState reads MapIdle.
		/// </summary>
		private void Execute()
		{
			try
			{
				try 
				{
					runtime.Execute(runtime.Map.NRuns);
				} 
				catch(ThreadAbortException) 
				{
					throw;
				}
				catch(Exception e) 
				{
					if(Thread.CurrentThread.ThreadState != ThreadState.AbortRequested
						&& Thread.CurrentThread.ThreadState != ThreadState.Aborted)
					{
						MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error);
					}
				}
			}
			finally
			{
				lock(this)
				{
					threadExecute = null;
				}
				
				blocked = false;
				
				if(mapEditor.ActiveMdiChild == this)
				{
					mapEditor.BeginInvoke(
						new ActivateCallBack(mapEditor.ActivateMapItems), 
						new object[] { true, mapSave });
					
					mapEditor.BeginInvoke(
						new ActivateRunItemsCallBack(mapEditor.ActivateRunItems), 
						new object[] { MapState });
				}
			}
		}

		/// <summary>
		/// Copies the run options to the runtime before the thread starts. blocked is set first, so
		/// input is ignored from the moment the run begins.
		/// </summary>
		internal void Start(bool showRunningTime, bool parallelUpdates)
		{
			runtime.DisplayModuleRunningTime = showRunningTime;
			runtime.PerformParallelUpdates = parallelUpdates;
			runtime.AutoExperimentIncrement = mapEditor.AutoExperimentIncrement;
			
			blocked = true;
			
			threadExecute = new Thread(new ThreadStart(Execute));
			threadExecute.Start();
		}
		
		/// <summary>
		/// Asks for a cooperative stop, then waits up to timeout milliseconds. If the thread is
		/// still alive, it forces the cancel and aborts the thread. With no run in progress, it
		/// only clears blocked.
		/// </summary>
		internal void Stop(int timeout)
		{
			runtime.CancelExecute(false);
			
			Thread _threadExecute;
			// Takes a local copy under the lock because Execute's finally may clear the field at
			// the same moment.
			lock(this)
			{
				_threadExecute = threadExecute;
			}
			
			if(_threadExecute != null)
			{
				if(!_threadExecute.Join(timeout))
				{
					runtime.CancelExecute(true);
					_threadExecute.Abort();	
				}
				
				lock(this)
				{
					threadExecute = null;
				}
			}
			
			blocked = false;
		}
		
		internal void MarkModulesLvl()
		{
			runtime.MarkModulesLvl();
		}
		
		#endregion
		
		#region Override Base Member Methods
		
		/// <summary>
		/// Points the editor's menus, run count and status bar at this map when it becomes active,
		/// and restores the model's window state and size.
		/// </summary>
		protected override void OnActivated(EventArgs evn)
		{
			selectedGroup.ActivateItems();
			mapEditor.CountOfRuns = mapModule.NRuns;
			mapEditor.SetStatusBar(mapModified);
			
			WindowState = mapModule.mapWindowState;
			Size = mapModule.mapSize;
			MinimizeBox = true;
			MaximizeBox = true;
			ControlBox = true;
		}

		protected override void OnDeactivate(System.EventArgs evn)
		{
			if(showMapLevel)
			{
				showMapLevel = false;
				Refresh();
			}
		}
		
		/// <summary>
		/// Draws connections first, then the level labels, then the overlay, so the overlay stays
		/// on top.
		/// </summary>
		protected override void OnPaint(PaintEventArgs evn)
		{
			Graphics g = evn.Graphics;
			if(mapEditor.LineAntialiasing)
				g.SmoothingMode = SmoothingMode.AntiAlias;
			
			foreach(GConnection item in gConnections)
				item.DrawConnection(g);
			
			if(showMapLevel)
			{
				foreach(GModule gModule in Controls)
				{
					string level = gModule.Module.MapLvl.ToString();
					// Modules with even Orientation get their level above the top edge. Odd ones
					// get it to the right of the module.
					if(gModule.Orientation % 2 == 0)
					{
						g.DrawString(level, descriptionFont, descriptionBrush, 
							gModule.Left + 11 + 1, 
							gModule.Top - 16);
					}
					else
					{
						g.DrawString(level, descriptionFont, descriptionBrush, 
							gModule.Right + 2, 
							gModule.Top + 11 + 1);
					}
				}
			}
			
			switch(drawGraphics)
			{
				case DrawGraphics.Connection:
					g.DrawLine(GConnection.PenNN, startPoint, endPoint);
					break;
				case DrawGraphics.Selection:
					// endPoint holds width and height here, as OnMouseMove stores them.
					g.DrawRectangle(selectionPen, startPoint.X, startPoint.Y, 
						endPoint.X, endPoint.Y);
					break;
				case DrawGraphics.None:
					break;
				default:
					break;
			}
		}
		
		/// <summary>
		/// On Yes, the run is stopped and the map saved, with Save As when it has no file yet. On
		/// Cancel, the close is vetoed and the editor is told through CancelClose. On No, the run
		/// is stopped and the map closes unsaved.
		/// </summary>
		protected override void OnClosing(CancelEventArgs evn)
		{
			if(mapModified)
			{
				DialogResult result = MessageBox.Show("Map was changed. " +
					"Do you want to save it?", "Save - " + 
					Text, MessageBoxButtons.YesNoCancel, 
					MessageBoxIcon.Question);
				
				switch(result)
				{
					case DialogResult.Yes:
						Stop(mapEditor.StopTimeoutMS);
						if(mapSave) 
							mapEditor.itemSave_Click(this, evn);
						else 
							mapEditor.itemSaveAs_Click(this, evn);
						break;
					case DialogResult.Cancel:
						evn.Cancel = true;
						mapEditor.CancelClose = true;
						break;
					default:
						Stop(mapEditor.StopTimeoutMS);
						break;
				}
			}
			else
				Stop(mapEditor.StopTimeoutMS);
		}
		
		/// <summary>
		/// Hit-tests in map coordinates. A left press drags only the hit item when it is the whole
		/// selection, and otherwise drags the whole selection. A right press opens the segment menu
		/// or the control point menu. A press on empty space starts a rubber-band selection.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs evn)
		{
			if(blocked)
				return;
			
			if(!Focused) 
				Activate();
			
			if((evn.Button & (MouseButtons.Left | MouseButtons.Right)) != 0)
			{
				mouseLocation = new Point(evn.X, evn.Y);
				FindConnection(mouseLocation - (Size)AutoScrollPosition);
				
				if(editConnection != null)
				{
					if(evn.Button == MouseButtons.Left)
					{
						if(partEditConnection != -1) 
						{
							if(selectedGroup.IsOnlySelected(editConnection))
								DoDragDrop(editConnection, DragDropEffects.Move);
							else
								DoDragDrop(selectedGroup, DragDropEffects.Move);
						}
						else 
						{
							if(selectedGroup.IsOnlySelected(editControlPoint))
								DoDragDrop(editControlPoint, DragDropEffects.Move);
							else
								DoDragDrop(selectedGroup, DragDropEffects.Move);
						}
					}
					else if(evn.Button == MouseButtons.Right)
					{
						if(partEditConnection != -1)
							connectionMenu.Show(this, mouseLocation);
						else 
							controlPointMenu.Show(this, mouseLocation);
					}
				}
				else
					selectedGroup.StartMouseSelection();
			}
		}
		
		/// <summary>
		/// Clears any overlay left by a rubber band or a drag.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs evn)
		{
			Refresh(true);
		}
		
		/// <summary>
		/// Puts the rectangle corners in order so dragging in any direction works. A press at
		/// (50,80) and a move to (20,100) give a rectangle at (20,80) that is 30 wide and 20 high.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs evn)
		{
			if(blocked)
				return;
			
			if(!mouseLocation.IsEmpty)
			{
				if(evn.Button == MouseButtons.Left && editConnection == null)
				{
					int x1, x2, y1, y2;
					if(mouseLocation.X < evn.X)
					{
						x1 = mouseLocation.X;
						x2 = evn.X;
					}
					else
					{
						x1 = evn.X;
						x2 = mouseLocation.X;
					}
					
					if(mouseLocation.Y < evn.Y)
					{
						y1 = mouseLocation.Y;
						y2 = evn.Y;
					}
					else
					{
						y1 = evn.Y;
						y2 = mouseLocation.Y;
					}
					
					selectedGroup.MouseSelection(x1, y1, x2, y2);
					startPoint = new Point(x1, y1);
					endPoint = new Point(x2 - x1, y2 - y1);				
					drawGraphics = DrawGraphics.Selection;
					Refresh();
				}
			}
		}
		
		/// <summary>
		/// For a group, stores each module's final position in the model. A dropped control point
		/// that lies on a straight line is removed. A dropped module name creates that module,
		/// offset by half its width and a quarter of its height from the cursor.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs evn)
		{
			SelectedGroup _selectedGroup;
			if(evn.Data.GetDataPresent(typeof(SelectedGroup)))
			{
				if((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					_selectedGroup = (SelectedGroup)evn.Data.GetData(
						typeof(SelectedGroup));
					foreach(GModule gModule in _selectedGroup.GetModules)
						gModule.Module.Position = 
							gModule.Location - (Size)AutoScrollPosition;
				}
			}
			else if(evn.Data.GetDataPresent(typeof(GControlPoint)))
			{
				if((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					GControlPoint _controlPoint = (GControlPoint)
						evn.Data.GetData(typeof(GControlPoint));
					try
					{
						if(editConnection.IsPointOnStraightLine(_controlPoint))
						{
							selectedGroup.UnselectControlPoint(_controlPoint);
							RemoveControlPoint(_controlPoint);
						}
					}
					catch(Exception e) 
					{
						MapEditor.ErrorDialog(mapEditor, e, 
							ExceptionState.Error);
					}
					SetMapModified();
					Refresh();
					return;
				}
			}
			else if(evn.Data.GetDataPresent(typeof(string)))
			{
				if((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					GModule gModule = AddModule(
						mapEditor.ModuleView.SelectedModuleName, 
						mapEditor.ModuleView.SelectedModuleType);
					gModule.Location = 
						PointToClient(new Point(evn.X, evn.Y)) - 
						(Size)AutoScrollPosition - 
						new Size(gModule.Size.Width/2, gModule.Size.Height/4);
					gModule.Module.Position = 
						gModule.Location - (Size)AutoScrollPosition;
					
					selectedGroup.UnselectAll();
					selectedGroup.SelectModule(gModule);
				}
			}
		}
		
		/// <summary>
		/// Runs repeatedly during a drag and gives live feedback. Group moves apply only the change
		/// since the last event: going from (100,100) to (105,98) moves the group by (5,-2). Port
		/// drags draw a preview line between the cursor and the pin.
		/// </summary>
		protected override void OnDragOver(DragEventArgs evn)
		{
			if(blocked)
				return;
			
			if(evn.Data.GetDataPresent(typeof(SelectedGroup)) &&
				mapEditor.ActiveMdiChild == this)
			{
				if((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					SelectedGroup _selectedGroup = (SelectedGroup)
						evn.Data.GetData(typeof(SelectedGroup));
					Point _mouseLocation = PointToClient(new Point(evn.X, 
						evn.Y));
					_selectedGroup.Move((Size)_mouseLocation - (Size)mouseLocation);
					if(mouseLocation != _mouseLocation)
					{
						mouseLocation = _mouseLocation;
						SetMapModified();
					}

					evn.Effect = DragDropEffects.Move;
				}
			}
			else if(evn.Data.GetDataPresent(typeof(GInPort)) &&
				mapEditor.ActiveMdiChild == this)
			{
				if((evn.AllowedEffect & DragDropEffects.Link) != 0)
				{
					GInPort gInPort = (GInPort)evn.Data.GetData(
						typeof(GInPort));
					DrawConnection(PointToClient(new Point(evn.X, evn.Y)), 
						gInPort.PinOnMap);
				}
			}
			else if(evn.Data.GetDataPresent(typeof(GOutPort)) &&
				mapEditor.ActiveMdiChild == this)
			{
				if((evn.AllowedEffect & DragDropEffects.Link) != 0)
				{
					GOutPort gOutPort = (GOutPort)evn.Data.GetData(
						typeof(GOutPort));
					DrawConnection(gOutPort.PinOnMap, PointToClient(
						new Point(evn.X, evn.Y)));
				}
			}
			else if(evn.Data.GetDataPresent(typeof(GConnection)) &&
				mapEditor.ActiveMdiChild == this)
			{
				if((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					GConnection _gConnection = (GConnection)
						evn.Data.GetData(typeof(GConnection));
					Point _controlPointPosition = PointToClient(
						new Point(evn.X, evn.Y));
					// Keeps the new control point at non-negative coordinates.
					if(_controlPointPosition.X < 0)
						_controlPointPosition.X = 0;
					if(_controlPointPosition.Y < 0)
						_controlPointPosition.Y = 0;
					
					// A segment becomes a control point only after the cursor is more than
					// MIN_DRAG_DISTANCE from the press point; a press at (10,10) with the cursor
					// at (13,14) is 5 away. The new point is then dragged in a nested drag.
					if(Math.Sqrt(
						(mouseLocation.X - _controlPointPosition.X) * 
						(mouseLocation.X - _controlPointPosition.X) + 
						(mouseLocation.Y - _controlPointPosition.Y) * 
						(mouseLocation.Y - _controlPointPosition.Y)) > GConnection.MIN_DRAG_DISTANCE)
					{
						try
						{
							GControlPoint gControlPoint = 
								AddControlPoint(editConnection, 
									partEditConnection, 
									_controlPointPosition - (Size)AutoScrollPosition);
							
							selectedGroup.UnselectConnection(editConnection);
							selectedGroup.SelectControlPoint(gControlPoint);
							DoDragDrop(gControlPoint, DragDropEffects.Move);
						}
						catch(Exception e) 
						{
							MapEditor.ErrorDialog(mapEditor, e, 
								ExceptionState.Error);
						}
					}
					evn.Effect = DragDropEffects.Move;
				}
			}
			else if(evn.Data.GetDataPresent(typeof(GControlPoint)) &&
				mapEditor.ActiveMdiChild == this)
			{
				if((evn.AllowedEffect & DragDropEffects.Move) != 0)
				{
					GControlPoint _gControlPoint = (GControlPoint)
						evn.Data.GetData(typeof(GControlPoint));
					// Alignment runs before the clamp, so an aligned point still cannot go
					// negative.
					_gControlPoint.Point = PointToClient(new Point(evn.X, 
						evn.Y)) - (Size)AutoScrollPosition;
					if(mapEditor.AlignToNeighbour)
						_gControlPoint.AlignToNeighbour();
					if(mapEditor.AlignToNearPoint)
						_gControlPoint.AlignToNearPoint();
					
					if(_gControlPoint.X < 0) _gControlPoint.X = 0;
					if(_gControlPoint.Y < 0) _gControlPoint.Y = 0;
					evn.Effect = DragDropEffects.Move;

					Refresh();
				}
			}
			else if(evn.Data.GetDataPresent(typeof(string)))
			{
				// Only accepts the effect here. The module itself is created in OnDragDrop.
				if((evn.AllowedEffect & DragDropEffects.Move) != 0)
					evn.Effect = DragDropEffects.Move;
			}
		}
		
		protected override void OnDragLeave(EventArgs evn)
		{
			Refresh(true);
		}
		
		#region Event Handling
		/// <summary>
		/// Inserts a point on the segment found by the right-click, at the click position in map
		/// coordinates, and selects it.
		/// </summary>
		private void itemAddPoint_Click(object sender, EventArgs evn)
		{
			if(blocked)
				return;
			
			try
			{
				GControlPoint gControlPoint = AddControlPoint(editConnection, 
					partEditConnection, mouseLocation - (Size)AutoScrollPosition);
				selectedGroup.SelectControlPoint(gControlPoint);
				Refresh();
			}
			catch(Exception e) 
			{
				MapEditor.ErrorDialog(mapEditor, e, ExceptionState.Error);
			}
		}

		private void itemRemovePoint_Click(object sender, EventArgs evn)
		{
			if(blocked)
				return;
			
			try
			{
				RemoveControlPoint(editControlPoint);
				selectedGroup.UnselectControlPoint(editControlPoint);
				Refresh();
			}
			catch(Exception e) 
			{
				MapEditor.ErrorDialog(mapEditor, e, 
					ExceptionState.Error);
			}
		}
		
		/// <summary>
		/// Asks for confirmation before removing editConnection.
		/// </summary>
		private void itemRemoveConnection_Click(object sender, EventArgs evn)
		{
			if(MessageBox.Show("Remove this connection?", "Remove",
				MessageBoxButtons.YesNo, 
				MessageBoxIcon.Question) == DialogResult.Yes)
			{
			
				try
				{
					RemoveConnection(editConnection);
					Refresh();
				}
				catch(Exception e) 
				{
					MapEditor.ErrorDialog(mapEditor, e, 
						ExceptionState.Error);
				}
			}
		}
		#endregion
		#endregion
		
		#region New Methods
		/// <summary>
		/// Does nothing while refreshAllow is false. Each module's content is invalidated before
		/// the form repaints.
		/// </summary>
		public override void Refresh()
		{
			if(refreshAllow)
			{
				// Mono repaints only the direct children: the contents show the selection
				foreach(GModule gModule in Controls)
					gModule.GContent.Invalidate();
				base.Refresh();
			}
		}
		
		/// <summary>
		/// Passing true also drops the overlay before repainting.
		/// </summary>
		internal void Refresh(bool noneGraphics)
		{
			if(noneGraphics)
				drawGraphics = DrawGraphics.None;
			Refresh();
		}
		
		/// <summary>
		/// Only LoadFromFile and SaveToFile clear the flag again.
		/// </summary>
		internal void SetMapModified() 
		{
			mapModified = true;
			mapEditor.SetStatusBar(true);
		}
		#endregion

		#region Properties
		internal MapEditor MapEditor 
		{
			get { return mapEditor; }
		}
		
		internal MapModule MapModule
		{
			get { return mapModule; }
		}
		
		internal ArrayList GConnections 
		{
			get { return gConnections; }
		}

		internal SelectedGroup SelectedGroup 
		{
			get { return selectedGroup; }
		}

		internal Point MouseLocation 
		{
			get { return mouseLocation; }
			set { mouseLocation = value; }
		}
		
		internal GConnection EditConnection 
		{
			get { return editConnection; }
		}
		
		internal string FileName 
		{
			get { return fileName; }
		}

		/// <summary>
		/// Setting the flag repaints at once, so re-enabling it shows any repaint that was held
		/// back.
		/// </summary>
		internal bool RefreshAllow 
		{
			get { return refreshAllow; }
			set 
			{ 
				refreshAllow = value;
				Refresh();
			} 
		}
		
		internal bool ShowMapLevel 
		{
			get { return showMapLevel; }
			set 
			{ 
				showMapLevel = value;
				Refresh();
			}
		}
		
		internal bool Blocked 
		{
			get { return blocked; }
			set { blocked = value; }
		}
		
		internal bool MapModified 
		{
			get { return mapModified; }
		}
		
		internal bool MapSave 
		{
			get { return mapSave; }
		}

		/// <summary>
		/// Reports running exactly while a worker thread reference is held.
		/// </summary>
		internal GUIState MapState
		{
			get
			{
				return threadExecute == null 
					? GUIState.MapIdle 
					: GUIState.MapRunning;
			}
		}
		#endregion
	}
}
