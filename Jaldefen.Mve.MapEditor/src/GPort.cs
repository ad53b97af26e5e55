using System;
using System.Drawing;
using System.Windows.Forms;

using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.MapEditor
{
	/// <summary>
	/// Graphic representation of <see cref="Jaldefen.Mve.Core.Port"/>: an 11x11 icon on the edge of
	/// its <see cref="GModule"/>, rotated by the subclasses with the module's orientation.
	/// </summary>
	public abstract class GPort : Control
	{
		protected GModule gModule;
		protected Port port;
		protected Bitmap defaultImage;
		protected Bitmap image;

		private ToolTip toolTip = new ToolTip();
		private Point pin;
		private int assignedPosition = -1;
		private int assignedOrder = -1;

		internal GPort(GModule gModule, Port port)
		{
			this.gModule = gModule;
			this.port = port;

			TabStop = false;
			AllowDrop = true;
			Size = new Size(11, 11);
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

			// a map is an MDI child, which Mono's tool tips do not count as active
			toolTip.ShowAlways = true;
			UpdateType();
			gModule.OnOrientationChangedEvent += new GModule.OrientationChangedCallBack(OnOrientationChanged);
		}

		/// <summary>
		/// Rotates the port's icon; called whenever the module's orientation or ports change.
		/// </summary>
		protected abstract void OnOrientationChanged(int moduleOrientation);

		protected override void OnPaint(PaintEventArgs evn)
		{
			if (image != null)
				evn.Graphics.DrawImageUnscaled(image, 0, 0);
		}

		/// <summary>
		/// Places the port in its module; the pin is where connections end, in port coordinates.
		/// </summary>
		internal void SetPosition(int left, int top, int pinX, int pinY)
		{
			Location = new Point(left, top);
			pin = new Point(pinX, pinY);
			Invalidate();
		}

		/// <summary>
		/// Shows the port's name, type and description as the tool tip.
		/// </summary>
		internal void UpdateType()
		{
			string text = port.Name + " (" + port.PortType.FullName + ")";
			string description = PortInfoAttribute.GetDescription(port.Owner.GetType(), port.Name);
			if (description != null)
				text += "\n" + description;
			toolTip.SetToolTip(this, text);
		}

		/// <summary>
		/// Drags from the port with its tool tip off and hidden (which also stops a pending
		/// show): in a slow drag it would open under the pointer and take the drop.
		/// </summary>
		internal new DragDropEffects DoDragDrop(object data, DragDropEffects allowedEffects)
		{
			toolTip.Active = false;
			toolTip.Hide(this);
			try
			{
				return base.DoDragDrop(data, allowedEffects);
			}
			finally
			{
				toolTip.Active = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				gModule.OnOrientationChangedEvent -= new GModule.OrientationChangedCallBack(OnOrientationChanged);
				toolTip.Dispose();
			}
			base.Dispose(disposing);
		}

		internal GModule GModule
		{
			get { return gModule; }
		}

		internal Port Port
		{
			get { return port; }
		}

		/// <summary>
		/// Pin of the port in map client (scrolled) coordinates.
		/// </summary>
		internal Point PinOnMap
		{
			get { return gModule.Location + (Size)Location + (Size)pin; }
		}

		/// <summary>
		/// Side of the module the port is laid out on, 0..3; -1 until assigned.
		/// </summary>
		internal int AssignedPosition
		{
			get { return assignedPosition; }
			set { assignedPosition = value; }
		}

		/// <summary>
		/// Index into the module's port order of its side.
		/// </summary>
		internal int AssignedOrder
		{
			get { return assignedOrder; }
			set { assignedOrder = value; }
		}
	}
}
