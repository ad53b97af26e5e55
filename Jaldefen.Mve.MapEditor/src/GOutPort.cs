/*
 * Draws an output port on a module and handles drags that start or end on it. The icon is chosen
 * by the port's EvokeUpdate flag and rotated when the module's orientation changes. Pressing the
 * left button starts a link drag and the right button starts a move drag, each carrying this port.
 * When another port is dragged over it, the port previews or accepts a connection, or swaps places
 * with a port on the same side. A drop asks the map to add the connection.
 */
namespace Jaldefen.Mve.MapEditor
{
  using System;
  using System.Drawing;
  using System.Collections;
  using System.Windows.Forms;

  /// <summary>
  /// Represents output port visually
  /// </summary>
  public class GOutPort : GPort {

    /// <summary>
    /// Connections that start at this port, exposed through GConnections; nothing in this file adds
    /// to or removes from the list.
    /// </summary>
    private ArrayList gConnections = new ArrayList();

    internal GOutPort(GModule gModule, Jaldefen.Mve.Core.OutPort outPort) :
                                                            base (gModule, outPort) {
      string path;
      // The icon is loaded from a resource embedded next to this type, and EvokeUpdate picks which
      // of the two bitmaps is used.
      if (outPort.EvokeUpdate) {
        path = "port_ra.bmp";
      } else {
        path = "port_rn.bmp";
      }
      defaultImage = new Bitmap(GetType(), path);
    }

    /// <summary>
    /// Called after mouse-button down event on the icon
    /// </summary>
    /// <param name="evn">Data structure with parameters of mouse event</param>
    protected override void OnMouseDown(MouseEventArgs evn) {

      // While the map is blocked no drag starts, so no connection or move can begin from this
      // port.
      if (gModule.GMap.Blocked) {
        return;
      }
      if (evn.Button == MouseButtons.Left) {
        // The drag data is this port itself, so drop targets recognise it by asking for the
        // GOutPort type.
        DoDragDrop(this, DragDropEffects.Link);
      }
      if (evn.Button == MouseButtons.Right) {
        DoDragDrop(this, DragDropEffects.Move);
      }

    }

    /// <summary>
    /// Rotate default icon image according to the module orientation and port
    /// </summary>
    /// <param name="moduleOrientation">Current module orientation</param>
    protected override void OnOrientationChanged(int moduleOrientation) {
      // The image is rebuilt from a clone of the default each time, so rotations never add up
      // across repeated orientation changes.
      image = (Bitmap)defaultImage.Clone();
      int orientation = port.Position;
      // A position of -1 takes the module orientation directly as the rotation step.
      if (orientation == -1) {
        orientation = moduleOrientation;
      }
      else {
        // For example, position 1 with orientation 2 gives (1 + 2 + 2) % 4 = 1, a 90 degree turn;
        // the +2 adds a half turn before the wrap.
        orientation = (orientation + moduleOrientation + 2) % 4;  // clockwise
      }
      switch (orientation) {
        case 1:  // 90 deg
          image.RotateFlip(RotateFlipType.Rotate90FlipNone);
          break;
        case 2:  // 180 deg
          image.RotateFlip(RotateFlipType.Rotate180FlipNone);
          break;
        case 3:  // 270 deg
          image.RotateFlip(RotateFlipType.Rotate270FlipNone);
          break;
        default:  // 0 deg
          break;
      }
    }

    /// <summary>
    /// Called after drag and drop (connection or move) port event, current port is destination
    /// </summary>
    /// <param name="evn">Data structure with parameters of drag and drop event</param>
    protected override void OnDragDrop(DragEventArgs evn) {

      // Connection port to port
      if (evn.Data.GetDataPresent(typeof(GInPort))) {
        // The link runs from this output to the dropped input. A rejected connection only shows an
        // information dialog and is not rethrown.
        GInPort gInPort = (GInPort)evn.Data.GetData(typeof(GInPort));
        try {
          gModule.GMap.AddConnection(this, gInPort);
        }
        catch (Jaldefen.Mve.Core.MveException ex) {
          MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Information);
        }
      }

      // Redraw connections
      gModule.GMap.Refresh(true);

    }

    /// <summary>
    /// Called after enter from drag and drop (connection or move) event, current port is destination
    /// <param name="evn">Data structure with parameters of drag and drop event</param>
    /// </summary>
    protected override void OnDragEnter(DragEventArgs evn) {

      // Only active map under cursor can react
      if (gModule.GMap.MapEditor.ActiveMdiChild != gModule.GMap) {
        // Returning here leaves Effect at its default, so a drag over an inactive map is not
        // accepted.
        return;
      }

      // Connection port to port
      if ((evn.AllowedEffect & DragDropEffects.Link) != 0) {
        if (evn.Data.GetDataPresent(typeof(GInPort))) {
          GInPort gInPort = (GInPort)evn.Data.GetData(typeof(GInPort));
          try {
            // Effect becomes Link only when the map says the pair can be connected; otherwise the
            // drop is refused.
            if (gModule.GMap.MapModule.IsConnectable((Jaldefen.Mve.Core.OutPort)port, gInPort.InPort)) {
              evn.Effect = DragDropEffects.Link;
            }
          }
          catch (Jaldefen.Mve.Core.MveException ex) {
            MapEditor.ErrorDialog(gModule.GMap.MapEditor, ex, ExceptionState.Information);
          }
          // The preview line is drawn even when the pair cannot be connected or the check threw.
          gModule.GMap.DrawConnection(PinOnMap, gInPort.PinOnMap);
        }
        else if (evn.Data.GetDataPresent(typeof(GOutPort))) {
          GOutPort gOutPort = (GOutPort)evn.Data.GetData(typeof(GOutPort));
          // When an output is dragged over an output, only a line is drawn and Effect is not set
          // to Link, so no connection can be dropped.
          gModule.GMap.DrawConnection(gOutPort.PinOnMap, PinOnMap);
        }
      }

      // Move ports
      if ((evn.AllowedEffect & DragDropEffects.Move) != 0) {
        // The move is accepted at once. The swap happens on entering, not on drop, and only for a
        // different port of the same module that sits on the same side.
        evn.Effect = DragDropEffects.Move;
        if (evn.Data.GetDataPresent(typeof(GInPort))) {
          GPort gInPort = (GPort)evn.Data.GetData(typeof(GInPort));
          if (GModule.Controls.Contains(gInPort) && gInPort != this && gInPort.Port.Position == Port.Position) {
            GModule.SwitchPorts(this, gInPort);
          }
        }
        if (evn.Data.GetDataPresent(typeof(GOutPort))) {
          GPort gOutPort = (GPort)evn.Data.GetData(typeof(GOutPort));
          if (GModule.Controls.Contains(gOutPort) && gOutPort != this && gOutPort.Port.Position == Port.Position) {
            GModule.SwitchPorts(this, gOutPort);
          }
        }
      }

    }

    /// <summary>
    /// Called after leave from drag and drop (connection or move) event, current port is destination
    /// </summary>
    /// <param name="evn">Data structure with parameters of drag and drop event</param>
    protected override void OnDragLeave(EventArgs evn) {
      // Redrawing the map on leave repaints the area where the enter handler drew its preview.
      gModule.GMap.Refresh(true);
    }



    /// <summary>
    /// References real outport on map
    /// </summary>
    internal Jaldefen.Mve.Core.OutPort OutPort {
      get {
        // The cast holds because the constructor receives an OutPort.
        return (Jaldefen.Mve.Core.OutPort)port;
      }
    }

    /// <summary>
    /// References collection of connections starting at this port
    /// </summary>
    internal ArrayList GConnections {
      get {
        return gConnections;
      }
    }

  }
}
