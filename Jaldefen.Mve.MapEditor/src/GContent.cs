/*
 * Shows one map module as a fixed 94 by 82 pixel panel with its name label, icon, setup, info and
 * state buttons, a context menu, a drawn raised border and a thin progress strip. Mouse presses on
 * the panel, the label and the icon go to the owning GModule's map, which holds the selection
 * group, the Blocked flag and the drag source. Double-clicking the name swaps the label for a text
 * box and blocks the map until NameValidate renames the module through the map or restores the old
 * name. The pens and brush are static, so every instance shares them.
 */
using Jaldefen.Mve.Core;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Mve.MapEditor
{
	/// <summary>
	/// GContent
	/// </summary>
	public class GContent : System.Windows.Forms.UserControl
	{

		#region Constants --------------------------------------------------------

		/// <summary>
		/// WIDTH and HEIGHT match the control size set in InitializeComponent, and the border point
		/// arrays are built from them.
		/// </summary>
		internal const int WIDTH		= 94;
		internal const int HEIGHT		= 82;
		/// <summary>
		/// The progress strip sits under the 82-pixel name label (x 6, y 6 to 26) and has the same
		/// width.
		/// </summary>
		internal const int PROGRESS_LEFT	= 6;
		internal const int PROGRESS_TOP		= 28;
		internal const int PROGRESS_WIDTH	= 82;
		internal const int PROGRESS_HEIGHT	= 2;
		/// <summary>
		/// Em size range for OptimalSizeText, which steps down from MAX_EM_SIZE in quarter points.
		/// </summary>
		internal const double MIN_EM_SIZE = 6.5;
		internal const double MAX_EM_SIZE = 8.25;

		#endregion

		#region Private Fields ---------------------------------------------------
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ImageList imageList;
		private System.Windows.Forms.Label name;
		private System.Windows.Forms.TextBox edit;
		private System.Windows.Forms.Button setup;
		private System.Windows.Forms.Button info;
		private System.Windows.Forms.Button state;
		private System.Windows.Forms.PictureBox picture;
		private System.Windows.Forms.ContextMenu menu;
		private System.Windows.Forms.MenuItem itemState;
		private System.Windows.Forms.MenuItem itemSetup;
		private System.Windows.Forms.MenuItem itemSeparator1;
		private System.Windows.Forms.MenuItem itemSeparator2;
		private System.Windows.Forms.MenuItem itemRotate;
		private System.Windows.Forms.MenuItem itemDelete;
		private System.Windows.Forms.MenuItem itemInfo;
		private System.Windows.Forms.MenuItem itemSeparator3;
		private System.Windows.Forms.MenuItem itemGroupSetup;
		private System.Windows.Forms.MenuItem itemUngroup;
		/// <summary>
		/// Owning module wrapper, which gives access to the map (GMap), the core Module and the
		/// position used for mouse coordinates.
		/// </summary>
		private GModule gModule;
		// Shared resources
		private static SolidBrush brushC = new SolidBrush(SystemColors.Control);
		private static SolidBrush progressBrush = new SolidBrush(Color.Blue);
		private static Pen penL = new Pen(SystemColors.Control);
		private static Pen penLL = new Pen(SystemColors.ControlLightLight);
		private static Pen penD = new Pen(SystemColors.ControlDark);
		private static Pen penDD = new Pen(SystemColors.ControlDarkDark);
		private static Color selectBackground = Color.FromArgb(144, 144, 192);
		private static Color unselectBackground = Color.White;

		// Drawing data
		private Point[] pointsL	= new Point[]{ new Point(0, HEIGHT-2), new Point(0, 0), new Point(WIDTH-2, 0) };
		/// <summary>
		/// The four polylines form a two-pixel raised frame: light lines on the top and left edges,
		/// dark lines on the bottom and right, with the outer pair on pixels 0 and WIDTH-1 and the
		/// inner pair on 1 and WIDTH-2.
		/// </summary>
		private Point[] pointsLL	= new Point[]{ new Point(1, HEIGHT-3), new Point(1, 1), new Point(WIDTH-3, 1) };
		private Point[] pointsD	= new Point[]{ new Point(1, HEIGHT-2), new Point(WIDTH-2, HEIGHT-2), new Point(WIDTH-2, 1) };
		private Point[] pointsDD	= new Point[]{ new Point(0, HEIGHT-1), new Point(WIDTH-1, HEIGHT-1), new Point(WIDTH-1, 0) };

		// Mouse
		bool allowDrop;
		/// <summary>
		/// Fraction from 0.0 to 1.0, clamped by the ProgressBar setter; 0 hides the strip.
		/// </summary>
		private double progressBar = 0.0;

		#endregion

		#region Construction ------------------------------------------------------

		internal GContent(GModule gModule)
		{
			// Double Buffer
			TabStop = false;
			// Double buffering with all painting in WM_PAINT keeps the border and progress strip
			// from flickering when repainted.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			InitializeComponent();

			this.gModule = gModule;

			name.Text = gModule.Module.Name;
			Font designFont = name.Font;
			// OptimalSizeText returns a new Font, so the designer font is disposed once it has
			// been replaced.
			name.Font = OptimalSizeText(name.Text, name.Font, name.ClientSize, MIN_EM_SIZE, MAX_EM_SIZE);
			designFont.Dispose();

			// Setup is offered only when InvokeSetup returns non-null, which means InvokeSetup
			// runs once for each control built.
			setup.Enabled = itemSetup.Enabled = gModule.Module.InvokeSetup() != null ;
			itemGroupSetup.Visible = false;
			itemUngroup.Visible = gModule.Module is ModuleGroup;

			// Module icon
			picture.Image = ModuleInfoAttribute.GetIcon(gModule.Module.GetType()).ToBitmap();

			// Tool Tips
			string textToolTip = gModule.Module.Name + " (" + gModule.Module.GetType().ToString() + ")";
			// The same text goes on the panel, the label and the icon, so hovering over any of
			// them shows it.
			toolTip.SetToolTip( this, textToolTip );
			toolTip.SetToolTip( name, textToolTip );
			toolTip.SetToolTip( picture, textToolTip );
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GContent));
			this.setup = new System.Windows.Forms.Button();
			this.picture = new System.Windows.Forms.PictureBox();
			this.info = new System.Windows.Forms.Button();
			this.state = new System.Windows.Forms.Button();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.menu = new System.Windows.Forms.ContextMenu();
			this.itemState = new System.Windows.Forms.MenuItem();
			this.itemSeparator3 = new System.Windows.Forms.MenuItem();
			this.itemSetup = new System.Windows.Forms.MenuItem();
			this.itemGroupSetup = new System.Windows.Forms.MenuItem();
			this.itemSeparator1 = new System.Windows.Forms.MenuItem();
			this.itemRotate = new System.Windows.Forms.MenuItem();
			this.itemUngroup = new System.Windows.Forms.MenuItem();
			this.itemDelete = new System.Windows.Forms.MenuItem();
			this.itemSeparator2 = new System.Windows.Forms.MenuItem();
			this.itemInfo = new System.Windows.Forms.MenuItem();
			this.name = new System.Windows.Forms.Label();
			this.edit = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// setup
			// 
			this.setup.BackColor = System.Drawing.SystemColors.Control;
			this.setup.Enabled = false;
			this.setup.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.setup.Location = new System.Drawing.Point(44, 33);
			this.setup.Name = "setup";
			this.setup.Size = new System.Drawing.Size(44, 20);
			this.setup.TabIndex = 4;
			this.setup.TabStop = false;
			this.setup.Text = "setup";
			this.setup.Click += new System.EventHandler(this.itemSetup_Click);
			// 
			// picture
			// 
			this.picture.BackColor = System.Drawing.SystemColors.Control;
			this.picture.Location = new System.Drawing.Point(6, 40);
			this.picture.Name = "picture";
			this.picture.Size = new System.Drawing.Size(32, 32);
			this.picture.TabIndex = 3;
			this.picture.TabStop = false;
			this.picture.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.picture.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.picture.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			// 
			// info
			// 
			this.info.BackColor = System.Drawing.SystemColors.Control;
			this.info.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.info.Location = new System.Drawing.Point(44, 58);
			this.info.Name = "info";
			this.info.Size = new System.Drawing.Size(18, 18);
			this.info.TabIndex = 2;
			this.info.TabStop = false;
			this.info.Text = "?";
			this.info.Click += new System.EventHandler(this.itemInfo_Click);
			// 
			// state
			// 
			this.state.BackColor = System.Drawing.SystemColors.Control;
			this.state.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
			this.state.ImageAlign = System.Drawing.ContentAlignment.BottomRight;
			this.state.ImageIndex = 2;
			this.state.ImageList = this.imageList;
			this.state.Location = new System.Drawing.Point(68, 58);
			this.state.Name = "state";
			this.state.Size = new System.Drawing.Size(18, 18);
			this.state.TabIndex = 1;
			this.state.TabStop = false;
			this.state.Click += new System.EventHandler(this.state_Click);
			// 
			// imageList
			// 
			this.imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			this.imageList.ImageSize = new System.Drawing.Size(11, 11);
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList.ImageStream")));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			// 
			// menu
			// 
			this.menu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																				 this.itemState,
																				 this.itemSetup,
																				 this.itemGroupSetup,
																				 this.itemSeparator1,
																				 this.itemRotate,
																				 this.itemUngroup,
																				 this.itemDelete,
																				 this.itemSeparator2,
																				 this.itemInfo});
			// 
			// itemState
			// 
			this.itemState.Index = 0;
			this.itemState.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																					   this.itemSeparator3});
			this.itemState.Text = "State";
			// 
			// itemSeparator3
			// 
			this.itemSeparator3.Index = 0;
			this.itemSeparator3.Text = "-";
			// 
			// itemSetup
			// 
			this.itemSetup.Index = 1;
			this.itemSetup.Text = "Setup";
			this.itemSetup.Click += new System.EventHandler(this.itemSetup_Click);
			// 
			// itemGroupSetup
			// 
			this.itemGroupSetup.Index = 2;
			this.itemGroupSetup.Text = "Group Setup";
			this.itemGroupSetup.Visible = false;
			this.itemGroupSetup.Click += new System.EventHandler(this.itemGroupSetup_Click);
			// 
			// itemSeparator1
			// 
			this.itemSeparator1.Index = 3;
			this.itemSeparator1.Text = "-";
			// 
			// itemRotate
			// 
			this.itemRotate.Index = 4;
			this.itemRotate.Text = "Rotate";
			this.itemRotate.Click += new System.EventHandler(this.itemRotate_Click);
			// 
			// itemUngroup
			// 
			this.itemUngroup.Index = 5;
			this.itemUngroup.Text = "Ungroup";
			this.itemUngroup.Visible = false;
			this.itemUngroup.Click += new System.EventHandler(this.itemUngroup_Click);
			// 
			// itemDelete
			// 
			this.itemDelete.Index = 6;
			this.itemDelete.Text = "Delete";
			this.itemDelete.Click += new System.EventHandler(this.itemDelete_Click);
			// 
			// itemSeparator2
			// 
			this.itemSeparator2.Index = 7;
			this.itemSeparator2.Text = "-";
			// 
			// itemInfo
			// 
			this.itemInfo.Index = 8;
			this.itemInfo.Text = "Info";
			this.itemInfo.Click += new System.EventHandler(this.itemInfo_Click);
			// 
			// name
			// 
			this.name.BackColor = System.Drawing.SystemColors.Window;
			this.name.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.name.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(238)));
			this.name.Location = new System.Drawing.Point(6, 6);
			this.name.Name = "name";
			this.name.Size = new System.Drawing.Size(82, 20);
			this.name.TabIndex = 6;
			this.name.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			this.name.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.name.DoubleClick += new System.EventHandler(this.name_DoubleClick);
			this.name.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.name.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			// 
			// edit
			// 
			this.edit.BackColor = System.Drawing.SystemColors.Window;
			this.edit.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.edit.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.edit.ForeColor = System.Drawing.SystemColors.ControlText;
			this.edit.Location = new System.Drawing.Point(6, 6);
			this.edit.Name = "edit";
			this.edit.Size = new System.Drawing.Size(82, 20);
			this.edit.TabIndex = 7;
			this.edit.TabStop = false;
			this.edit.Text = "";
			this.edit.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
			this.edit.Visible = false;
			this.edit.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.edit_KeyPress);
			this.edit.Validating += new System.ComponentModel.CancelEventHandler(this.edit_Validating);
			// 
			// GContent
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ContextMenu = this.menu;
			this.Controls.Add(this.edit);
			this.Controls.Add(this.name);
			this.Controls.Add(this.state);
			this.Controls.Add(this.info);
			this.Controls.Add(this.picture);
			this.Controls.Add(this.setup);
			this.Name = "GContent";
			this.RightToLeft = System.Windows.Forms.RightToLeft.No;
			this.Size = new System.Drawing.Size(94, 82);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.ResumeLayout(false);

		}
		#endregion

		#region Drawing & Design -------------------------------------------------

		protected override void OnPaint(PaintEventArgs evn)
		{
			Graphics graphics = evn.Graphics;
			graphics.DrawLines(penL, pointsL);
			graphics.DrawLines(penLL, pointsLL);
			graphics.DrawLines(penD, pointsD);
			graphics.DrawLines(penDD, pointsDD);

			// Selection is shown by the label colour, checked on each paint; comparing before
			// assigning avoids setting BackColor again when it already matches.
			if ( gModule.GMap.SelectedGroup.GetModules.Contains(gModule) )
			{
				if ( name.BackColor != selectBackground )
				{
					name.BackColor = selectBackground;
				}
			}
			else if ( name.BackColor != unselectBackground )
			{
				name.BackColor = unselectBackground;
			}

			if ( progressBar > 0.0 )
			{
				// Width scales with the fraction, so 0.5 draws (int)(82*0.5) = 41 pixels.
				graphics.FillRectangle(progressBrush, PROGRESS_LEFT, PROGRESS_TOP, (int)(PROGRESS_WIDTH*progressBar), PROGRESS_HEIGHT);
			}
		}
		#endregion

		#region Event Function ----------------------------------------------------

		private void OnMouseDown(object sender, MouseEventArgs evn)
		{
			// While the name is being edited the map is Blocked, and clicks neither select nor
			// drag.
			if ( gModule.GMap.Blocked )
			{
				return;
			}

			if ( evn.Button == MouseButtons.Left )
			{
				// Builds the press point in map coordinates. For a click at (3,4) on the label at
				// (6,6), with this panel at (0,0) in a module at (100,50), the result is
				// (3+1+6+0+100, 4+1+6+0+50) = (110,61).
				Point mouseLocation = new Point(evn.X+1, evn.Y+1);
				if ( sender != this )
				{
					Point l = ((Control)sender).Location;
					mouseLocation.Offset(l.X, l.Y);
				}
				{ // expand
					Point l = gModule.Location;
					mouseLocation.Offset(l.X + Location.X, l.Y + Location.Y);
				}
				gModule.GMap.MouseLocation = mouseLocation;
				// Child index 0 is drawn on top, so the pressed module is brought to the front.
				if ( gModule.GMap.Controls.GetChildIndex(gModule) > 0 )
				{
					gModule.GMap.Controls.SetChildIndex(gModule, 0);
				}
				gModule.GMap.SelectedGroup.ModifierSelection(gModule);
				gModule.GMap.Refresh();
				// Arms a drag that the next mouse move starts.
				allowDrop = true;
			}
			else if ( evn.Button == MouseButtons.Right )
			{
				if ( gModule.GMap.Controls.GetChildIndex(gModule) > 0 )
				{
					gModule.GMap.Controls.SetChildIndex(gModule, 0);
				}
				// A right press selects only this module, so menu actions apply to it alone.
				gModule.GMap.SelectedGroup.UnselectAll();
				gModule.GMap.SelectedGroup.SelectModule(gModule);
				gModule.GMap.Refresh();
			}
		}

		private void OnMouseUp(object sender, MouseEventArgs evn)
		{
			// Releasing without moving disarms the drag, so later moves do not start one.
			allowDrop = false;
		}

		private void OnMouseMove(object sender, MouseEventArgs evn)
		{
			if ( allowDrop )
			{
				// Cleared before DoDragDrop, which runs modally until the drop, so one press
				// starts one drag of the whole selection group.
				allowDrop = false;
				DoDragDrop(gModule.GMap.SelectedGroup, DragDropEffects.Move);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if ( disposing )
			{
				if (components != null)
				{
					// components owns the image list and tooltip; the static pens and brush are
					// shared and stay alive.
					components.Dispose();
				}
			}
			base.Dispose (disposing);
		}

		/// <summary>
		/// Name
		/// </summary>
		private void name_DoubleClick(object sender, EventArgs evn)
		{
			if ( gModule.GMap.Blocked )
			{
				return;
			}

			// Blocked stays set until NameValidate succeeds, which shuts out mouse and menu
			// actions during editing.
			gModule.GMap.Blocked = true;

			gModule.GMap.SelectedGroup.UnselectAll();
			gModule.GMap.Refresh();

			edit.Text = name.Text;
			name.Visible = false;
			edit.Visible = true;
			edit.Select();
		}
		private void edit_KeyPress(object sender, KeyPressEventArgs evn)
		{
			if( evn.KeyChar == '\r' )
			{
				// Enter commits with a warning; on failure the text stays selected and the map
				// stays blocked.
				NameValidate(true);
			}
		}
		private void edit_Validating(object sender, CancelEventArgs evn)
		{
			// Mono validates again as the editor gets active after the warning of Return, and breaks a
			// change of focus that is cancelled or shows a message: here a taken name is dropped
			if ( edit.Visible && !NameValidate(false) )
			{
				// Restoring the old text makes the second NameValidate take the unchanged path,
				// which closes the editor and unblocks the map.
				edit.Text = name.Text;
				NameValidate(false);
			}
		}
		/// <summary>
		/// Returns true and unblocks the map when the name is unchanged or the rename succeeds.
		/// Returns false when RenameModule throws MveException, leaving the editor open and the map
		/// Blocked.
		/// </summary>
		private bool NameValidate(bool warn)
		{
			if ( name.Text == edit.Text )
			{
				edit.Visible = false;
				name.Visible = true;
				gModule.GMap.Blocked = false;
				gModule.GMap.SelectedGroup.SelectModule(gModule);
				gModule.GMap.Refresh();
				return true;
			}

			try
			{
				// Module renamed in map
				gModule.GMap.MapModule.RenameModule(name.Text, edit.Text);

				// Replace Name
				name.Text = edit.Text;
				// The label font is refitted to the new text, and the font it replaces is
				// disposed.
				Font oldFont = name.Font;
				name.Font = OptimalSizeText(name.Text, name.Font, name.ClientSize, MIN_EM_SIZE, MAX_EM_SIZE);
				oldFont.Dispose();

				edit.Visible = false;
				name.Visible = true;
				gModule.GMap.Blocked = false;
				gModule.GMap.SelectedGroup.SelectModule(gModule);
				// The map is marked modified only on a real rename, not when the text is
				// unchanged.
				gModule.GMap.SetMapModified();
				gModule.GMap.Refresh();
				return true;
			}
			catch(MveException ex)
			{
				if ( warn )
					MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Warning);
				// selects the text so the user can rewrite it if necessary
				edit.SelectAll();
				return false;
			}
		}
		/// <summary>
		/// Starts at maxEmSize and shrinks by 0.25 until the measured text fits the rectangle or
		/// the size falls below minEmSize. With 8.25 and 6.5 it tries at most 8 sizes (8.25 down to
		/// 6.5) and returns the last, which may still overflow. The caller owns the returned Font.
		/// </summary>
		internal Font OptimalSizeText(string text, Font font, Size rectangle, double minEmSize, double maxEmSize)
		{
			Graphics	graphics = gModule.GMap.MapEditor.CreateGraphics();
			double		emSize = maxEmSize;
			Font		localFont = null;
			SizeF		zeroSize;

			do
			{
				// Each failed attempt's font is disposed before the next smaller one is made.
				if ( localFont != null ) localFont.Dispose();
				localFont = new Font(font.FontFamily, (float)emSize, font.Style, font.Unit, font.GdiCharSet, font.GdiVerticalFont);
				zeroSize = rectangle - graphics.MeasureString(text, localFont);
				emSize -= 0.25;
			}while ( emSize >= minEmSize && (zeroSize.Width < 0 || zeroSize.Height < 0));
			graphics.Dispose();
			return localFont;
		}
		/// <summary>
		/// Setup
		/// </summary>
		private void itemSetup_Click(object sender, EventArgs evn)
		{
			if ( gModule.GMap.Blocked ) return;
			try
			{
				DialogSetup setup = new DialogSetup(gModule);
				// A stored SetupPosition is reused; otherwise the dialog opens at this panel's
				// top-left on screen.
				if ( gModule.Module.SetupPosition != Point.Empty )
				{
					setup.Location = gModule.Module.SetupPosition;
				}
				else
				{
					setup.Location = Parent.PointToScreen(Location);
				}
				setup.ShowDialog(this);
				setup.Dispose();
			}
			catch(Exception ex)
			{
				MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Error);
			}
		}
		private void itemGroupSetup_Click(object sender, EventArgs evn)
		{
		}
		private void itemRotate_Click(object sender, EventArgs evn)
		{
			if ( gModule.GMap.Blocked ) return;

			// Cycles through four orientations: 3 wraps to 0.
			gModule.Orientation = (gModule.Orientation+1)%4;
		}
		private void itemUngroup_Click(object sender, EventArgs evn)
		{
			try
			{
				gModule.GMap.MapModule.DisposeGroup(gModule.Module.Name);
			}
			catch(Exception ex)
			{
				MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Error);
			}
			// The map is rebuilt even when DisposeGroup throws.
			gModule.GMap.ReconstructMap();
		}

		/// <summary>
		/// Delete
		/// </summary>
		private void itemDelete_Click(object sender, EventArgs evn)
		{
			if ( gModule.GMap.Blocked ) return;

			// Removal happens only after the user confirms Yes.
			if ( MessageBox.Show("Remove this module?", "Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes )
			{
				try
				{
					gModule.GMap.RemoveModule(gModule);
					gModule.GMap.Refresh();
				}
				catch(Exception ex)
				{
					MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Error);
				}
			}
		}
		/// <summary>
		/// Information
		/// </summary>
		private void itemInfo_Click(object sender, EventArgs evn)
		{
			if ( gModule.GMap.Blocked ) return;
			try
			{
				DialogInfo aboutdlg = new DialogInfo(gModule.Module.GetType(), gModule.Module.Name);
				aboutdlg.Location = Parent.PointToScreen(Location);
				aboutdlg.ShowDialog(this);
				aboutdlg.Dispose();
			}
			catch(Exception ex)
			{
				MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Error);
			}
		}

		/// <summary>
		/// State
		/// </summary>
		private void state_Click(object sender, EventArgs evn)
		{
		}

		#endregion

		#region Property ----------------------------------------------------------
		internal ModuleState State
		{
			get
			{
				// The ModuleState value is used directly as the index into imageList; the designer
				// starts it at image 2.
				return (ModuleState)state.ImageIndex;
			}
			set
			{
				state.ImageIndex = (int)value;
			}
		}
		internal double ProgressBar
		{
			get
			{
				return progressBar;
			}
			set
			{
				// Pixel widths before and after are compared so the strip is repainted only when
				// its drawn width changes; 0.50 to 0.51 gives 41 and 41 and no repaint. newValue
				// is taken from the unclamped value.
				int oldValue = (int)(progressBar*PROGRESS_WIDTH);
				int newValue = (int)(value*PROGRESS_WIDTH);

				if ( value < 0.0 )
				{
					progressBar = 0;
				}
				else if ( value > 1.0 )
				{
					progressBar = 1.0;
				}
				else
				{
					progressBar = value;
				}

				if ( oldValue != newValue )
				{
					// Only the strip rectangle is invalidated, not the whole panel.
					Invalidate(new Rectangle(PROGRESS_LEFT, PROGRESS_TOP, PROGRESS_WIDTH, PROGRESS_HEIGHT));
				}
			}
		}
		#endregion

		#region Static Property ----------------------------------------------------

		/// <summary>
		/// These return the shared static instances, not copies, so a change through them affects
		/// every GContent.
		/// </summary>
		internal static SolidBrush BrushC
		{
			get
			{
				return brushC;
			}
		}
		internal static Pen PenL
		{
			get
			{
				return penL;
			}
		}
		internal static Pen PenLL
		{
			get
			{
				return penLL;
			}
		}
		internal static Pen PenD
		{
			get
			{
				return penD;
			}
		}
		internal static Pen PenDD
		{
			get
			{
				return penDD;
			}
		}
		#endregion
	}
}
