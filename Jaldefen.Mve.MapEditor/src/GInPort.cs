/*
 * Shows a module's input port on the map. The bitmap is chosen by the port's AutoUpdate and
 * Required flags, then rotated by the combined port and module orientation. A left drag from a
 * free port carries the port itself. From a connected port it disconnects the link and carries the
 * former output port, so the wire can be dropped on another input. Dropping an output port here
 * asks the map to add a connection. A right drag swaps ports on the same side of a module as the
 * pointer enters them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.MapEditor {
	public class GInPort : GPort {

		/// <summary>
		/// The connection ending at this port, or null; other code assigns it through Link.
		/// </summary>
		private GConnection link;
		
		internal GInPort(GModule gModule, InPort inPort)
			: base(gModule, inPort) {
			
			// Loading of input port picture
			string path;
			if (inPort.AutoUpdate) {
				if (inPort.Required)
					path = "port_ra.bmp";
				else
					path = "port_na.bmp";
			}
			else {
				if (inPort.Required)
					path = "port_rn.bmp";
				else
					path = "port_nn.bmp";
			}
			// Loads an embedded bitmap resource, looked up in the namespace of the runtime type.
			defaultImage = new Bitmap(this.GetType(), path);
		}

		protected override void OnMouseDown(MouseEventArgs evn) {
			// Presses are ignored while the map is blocked.
			if (gModule.GMap.Blocked) 
				return;
			
			if (evn.Button == MouseButtons.Left) {
				if (link == null)
					DoDragDrop(this, DragDropEffects.Link);
				else {
					try {
						// The output port is read before Disconnect, and that port becomes the
						// drag source; failures are shown as errors.
						GOutPort outPort = this.link.GOutPort;
						this.link.Disconnect();
						DoDragDrop(outPort, DragDropEffects.Link);
					}
					catch (Exception e) {
						MapEditor.ErrorDialog(gModule.GMap.MapEditor, e, ExceptionState.Error);
					}
				}
			}

			if (evn.Button == MouseButtons.Right)
				DoDragDrop(this, DragDropEffects.Move);

		}

		protected override void OnOrientationChanged(int moduleOrientation) {
			// Works on a fresh clone each time, so rotations never pile up on defaultImage.
			this.image = (Bitmap) this.defaultImage.Clone();
			// Position -1 means follow the module; otherwise the two are added mod 4. For example,
			// position 3 on module 2 gives 1, a 90° turn. Case 0 leaves the image unrotated.
			int orientation = port.Position;
			if (orientation == -1)
				orientation = moduleOrientation;
			else
				orientation = (orientation + moduleOrientation) % 4;
			
			switch (orientation) {
				case 1:
					image.RotateFlip(RotateFlipType.Rotate90FlipNone);
					break;
				case 2:
					image.RotateFlip(RotateFlipType.Rotate180FlipNone);
					break;
				case 3:
					image.RotateFlip(RotateFlipType.Rotate270FlipNone);
					break;
			}
		}

		/// <summary>
		/// Only an output port creates a connection; a rejected one is reported as information.
		/// </summary>
		protected override void OnDragDrop(DragEventArgs evn) {
			if (evn.Data.GetDataPresent(typeof(GOutPort))) {
				GOutPort source = (GOutPort) evn.Data.GetData(typeof(GOutPort));
				try {
					gModule.GMap.AddConnection(source, this);
				}
				catch (MveException e) {
					MapEditor.ErrorDialog(gModule.GMap.MapEditor, e, ExceptionState.Information);
				}
			}

			gModule.GMap.Refresh(true);		// clear input indicator
		}

		protected override void OnDragEnter(DragEventArgs evn) {
			// Reacts only when this port's map is the active MDI child.
			if (gModule.GMap.MapEditor.ActiveMdiChild == gModule.GMap) {
				if ( (evn.AllowedEffect & DragDropEffects.Link) != 0 ) {
					if (evn.Data.GetDataPresent(typeof(GOutPort))) {
						// test whether current out port can be connected to this in port
						GOutPort source  = (GOutPort) evn.Data.GetData(typeof(GOutPort));
						try {
							// The Link effect is set only when the core says the ports can
							// connect; otherwise the drop stays refused, but the preview line is
							// still drawn.
							if (gModule.GMap.MapModule.IsConnectable(source.OutPort, (InPort) this.port)) 
								evn.Effect = DragDropEffects.Link;
						}
						catch (MveException e) {
							MapEditor.ErrorDialog(gModule.GMap.MapEditor, e, ExceptionState.Information);
						}
						gModule.GMap.DrawConnection(source.PinOnMap, this.PinOnMap);
					}
					else if (evn.Data.GetDataPresent(typeof(GInPort))) {
						// highlight connection
						GInPort source = (GInPort) evn.Data.GetData(typeof(GInPort));
						gModule.GMap.DrawConnection(this.PinOnMap, source.PinOnMap);
					}
				}
				if ( (evn.AllowedEffect & DragDropEffects.Move) != 0 ) {
					evn.Effect = DragDropEffects.Move;
					if (evn.Data.GetDataPresent(typeof(GInPort))) {
						GPort source  = (GPort) evn.Data.GetData(typeof(GInPort));
						// Swaps only with another port of the same module on the same side, and it
						// swaps during enter, so ports reorder as the pointer crosses them.
						if (this.GModule.Controls.Contains(source) && source != this && source.Port.Position == this.Port.Position)
							this.GModule.SwitchPorts(this, source);
					}
					if (evn.Data.GetDataPresent(typeof(GOutPort))) {
						GPort source  = (GPort) evn.Data.GetData(typeof(GOutPort));
						if (this.GModule.Controls.Contains(source) && source != this && source.Port.Position == this.Port.Position)
							this.GModule.SwitchPorts(this, source);
					}
				}				
			}
		}

		/// <summary>
		/// Repaints the map to erase the preview line.
		/// </summary>
		protected override void OnDragLeave(EventArgs evn) {
			gModule.GMap.Refresh(true);		// clear input indicator
		}

		internal InPort InPort {
			get { return (InPort) port; }
		}

		internal GConnection Link {
			get { return link; }
			set { link = value; }
		}
	}
}
