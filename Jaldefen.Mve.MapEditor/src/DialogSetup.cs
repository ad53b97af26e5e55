/*
 * A dialog that hosts the setup control a module returns and places it in a group box. A guified
 * or group setup fills a resizable window whose size is restored from the module. Any other setup
 * keeps its own size and fixes the window around it. On closing, the dialog stores the window
 * position (and, for guified or group setups, its size) on the module, then lets the setup
 * accept or veto OK and Storno.
 */
namespace Jaldefen.Mve.MapEditor
{
	using System;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Drawing;

	/// <summary>
	/// Dialog hosting the setup of a module.
	/// </summary>
	public class DialogSetup : Form
  {
    /// <summary>
    /// Margin in pixels used for the setup position, the window edges and the gap between the
    /// buttons.
    /// </summary>
    private const int INSETS = 8;

    private System.Windows.Forms.Button ok;
    private System.Windows.Forms.GroupBox setupGroup;
    private System.Windows.Forms.Button storno;

    private GModule gModule;
    private Jaldefen.Mve.Core.ModuleSetup moduleSetup;

    internal DialogSetup(GModule gModule) {
      this.gModule = gModule;

      InitializeComponent();
      // Mono would scale the window to its own font at each show, and the stored size with it
      AutoScale = false;
      // If InvokeSetup returns null, the dialog keeps the designer layout with an empty group box.
      if ((moduleSetup = gModule.Module.InvokeSetup()) != null) {
        moduleSetup.Parent = setupGroup;
        
        setupGroup.Text = gModule.Module.Name;
        // The type checks are exact, so a subclass of either setup type takes the fixed-size
        // branch.
        if (moduleSetup.GetType() == typeof(Jaldefen.Mve.Core.GuifiedModuleSetup)  ||
            moduleSetup.GetType() == typeof(Jaldefen.Mve.Core.ModuleGroupSetup)     ) {
          moduleSetup.Dock = DockStyle.Fill;
          
          setupGroup.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
          ok.Anchor         = (AnchorStyles.Bottom | AnchorStyles.Right);
          storno.Anchor     = (AnchorStyles.Bottom | AnchorStyles.Right);

          FormBorderStyle   = FormBorderStyle.SizableToolWindow;
          MinimumSize       = Jaldefen.Mve.Core.GuifiedModuleSetup.minimumSize;
          // An empty saved size means none was stored yet, so the default size from
          // GuifiedModuleSetup is used.
          if (this.gModule.Module.GuifiedSetupSize != Size.Empty) {
            Size            = this.gModule.Module.GuifiedSetupSize;
          }
          else {
            Size            = Jaldefen.Mve.Core.GuifiedModuleSetup.defaultSize;
          }
        }
        else {
          moduleSetup.Location = new Point(INSETS, 16);

          // Size of group box is given by the module setup
          if (moduleSetup.Width < 120) {
            setupGroup.Width = 136;
          }
          else {
            setupGroup.Width = 16 + moduleSetup.Width;
          }
          if (moduleSetup.Height < 24) {
            setupGroup.Height = 48;
          }
          else {
            setupGroup.Height = 24 + moduleSetup.Height;
          }

          ClientSize = new Size(2 * INSETS + setupGroup.Width, 48 + setupGroup.Height);
          storno.Top = INSETS + setupGroup.Bottom;
          storno.Left = setupGroup.Right - storno.Width;

          ok.Top = storno.Top;
          ok.Left = storno.Left - ok.Width - INSETS;

          FormBorderStyle = FormBorderStyle.FixedToolWindow;
        }
      }

      // The handler is attached after the constructor has sized the window, so the initial layout
      // does not mark the map modified.
      Resize += new EventHandler(DialogSetup_Resize);
    }

    /// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
      this.ok = new System.Windows.Forms.Button();
      this.storno = new System.Windows.Forms.Button();
      this.setupGroup = new System.Windows.Forms.GroupBox();
      this.SuspendLayout();
      // 
      // ok
      // 
      this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
      this.ok.Location = new System.Drawing.Point(112, 176);
      this.ok.Name = "ok";
      this.ok.Size = new System.Drawing.Size(64, 23);
      this.ok.TabIndex = 0;
      this.ok.Text = "OK";
      // 
      // storno
      // 
      this.storno.CausesValidation = false;
      this.storno.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.storno.Location = new System.Drawing.Point(184, 176);
      this.storno.Name = "storno";
      this.storno.Size = new System.Drawing.Size(64, 23);
      this.storno.TabIndex = 1;
      this.storno.Text = "Storno";
      // 
      // setupGroup
      // 
      this.setupGroup.Location = new System.Drawing.Point(8, 8);
      this.setupGroup.Name = "setupGroup";
      this.setupGroup.Size = new System.Drawing.Size(240, 160);
      this.setupGroup.TabIndex = 2;
      this.setupGroup.TabStop = false;
      // 
      // DialogSetup
      // 
      this.AcceptButton = this.ok;
      this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
      this.CancelButton = this.storno;
      this.ClientSize = new System.Drawing.Size(258, 208);
      this.Controls.Add(this.setupGroup);
      this.Controls.Add(this.storno);
      this.Controls.Add(this.ok);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "DialogSetup";
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = " Setup";
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Save module setup when dialog closing
    /// </summary>
    /// <param name="evn">Arguments to OnClosing() method</param>
    protected override void OnClosing(CancelEventArgs evn) {

      if (moduleSetup != null) {
        if (moduleSetup.GetType() == typeof(Jaldefen.Mve.Core.GuifiedModuleSetup)  ||
            moduleSetup.GetType() == typeof(Jaldefen.Mve.Core.ModuleGroupSetup)     ) {
          // Only the setups whose size the constructor restores store it, but the position is
          // stored for every setup. Both are saved before OK or Storno is handled, even if the
          // close is then cancelled.
          gModule.Module.GuifiedSetupSize = Size;
        }
        gModule.Module.SetupPosition = Location;

        if (DialogResult == DialogResult.OK) {
          try {
            // If OnOkClick returns false, the dialog stays open; if it returns true, the map is
            // marked modified.
            if (moduleSetup.OnOkClick()) {
              gModule.GMap.SetMapModified();
            }
            else {
              evn.Cancel = true;
            }
          }
          catch (Exception ex) {
            // An exception from OK keeps the dialog open and shows an error.
            evn.Cancel = true;
            MapEditor.ErrorDialog(this, ex, ExceptionState.Error);
          }
        }
        else
        if (DialogResult == DialogResult.Cancel) {
          try {
            // If OnStornoClick returns false, the dialog stays open. An exception from it is shown
            // but does not stop the close.
            if (!moduleSetup.OnStornoClick()) {
              evn.Cancel = true;
            }
          }
          catch (Exception ex) {
            MapEditor.ErrorDialog(this, ex, ExceptionState.Error);
          }
        }
      }

    }

    private void DialogSetup_Resize(object sender, System.EventArgs e) {
      gModule.GMap.SetMapModified();
    }
  }
}
