using System;
using System.Drawing;
using System.Collections;
using System.Drawing.Drawing2D;

using Jaldefen.Mve.Core;
using Jaldefen.Mve.MapEditor;

namespace Jaldefen.Mve.MapEditor
{
	#region class GConnection
	/// <summary>
	/// Graphic representation of connection between ports.
	/// </summary>
	public class GConnection
	{
		#region private fields

		#region static

		// brushes and pens for drawing, creates only once
		private static SolidBrush brushR;
		private static Pen penNN;
		private static Pen penSN;
		private static Pen penNA;
		private static Pen penSA;

		#endregion

		private GMap gMap;

		// GInPort or virtual connection
		private GInPort gInPort;


		// GOutPort or virtual connection
		private Object outPort;

		#endregion
		#region static constructor

		static GConnection ()
		{
			brushR = new SolidBrush (Color.Black);

			penNN = new Pen (Color.Black);

			penSN = new Pen (Color.Black, 2);

			penNA = new Pen (Color.Black);
			penNA.CustomEndCap = new AdjustableArrowCap (4, 4, true);

			penSA = new Pen (Color.Black, 2);
			penSA.CustomEndCap = new AdjustableArrowCap (4, 4, true);
		}

		#endregion
		#region constants

		/// <summary>
		/// Max distance between the mouse and the connection line in pixels.
		/// </summary>
		internal const double MAX_LINE_DISTANCE = 4.0;

		/// <summary>
		/// Max distance between the mouse and the control point in pixels.
		/// </summary>
		internal const double MAX_CONTROL_POINT_DISTANCE = 6.0;

		/// <summary>
		/// Max distance between the mouse and the actual position in pixels during the align operation.
		/// </summary>
		internal const double MAX_ALIGN_DISTANCE = 8.0;

		/// <summary>
		/// Min distance between actual mouse position and position in previous step while drag operation.
		/// </summary>
		internal const double MIN_DRAG_DISTANCE = 12.0;

		#endregion
		#region constructors

		internal GConnection (GMap gMap, Object outPort, GInPort gInPort)
		{
			this.gMap = gMap;
			this.gInPort = gInPort;
			this.outPort = outPort;

			if (gInPort != null)
				gInPort.Link = this;

			if (outPort is GOutPort)
				((GOutPort)(outPort)).GConnections.Add (this);
		}

		#endregion
		#region private fields

		private ArrayList path = new ArrayList (2);

		#endregion
		#region internal methods

		/// <summary>
		/// Returns true if is connection virtual.
		/// </summary>
		/// <returns>Virtual connection.</returns>
		internal bool IsVirtualConnection ()
		{
			if (outPort is Jaldefen.Mve.Core.OutPort)

				return true;

			else
				return false;
		}

		/// <summary>
		/// Checks if location is near GControlPoint.
		/// </summary>
		/// <param name="location">Actual mouse position.</param>
		/// <returns>Selected GControlPoint.</returns>
		internal GControlPoint IsSelectControlPoint (Point location)
		{
			foreach (GControlPoint gControlPoint in path)
			{
				// distance of GControlPoint from mouse position
				double fltX = location.X - gControlPoint.X;
				double fltY = location.Y - gControlPoint.Y;

				double fltDistance = Math.Sqrt (fltX * fltX + fltY * fltY);

				if (fltDistance < MAX_CONTROL_POINT_DISTANCE)
					return gControlPoint;
			}
			return null;
		}

		/// <summary>
		/// Checks if location lies near the line segment between start and end.
		/// </summary>
		/// <returns>True if location is near the segment; start is set to end.</returns>
		private bool IsSelectedLine (Point location, ref Point start, ref Point end, double maxDistance)
		{
			// distance of location from the line
			double x = start.X - end.X;
			double y = start.Y - end.Y;
			double length = Math.Sqrt (x * x + y * y);
			length = Math.Abs ((y * (location.X - end.X) - x * (location.Y - end.Y)) / length);

			if (length > maxDistance)
			{
				start = end;
				return false;
			}

			// checking, if point lies between arrows
			double positionOnLine;
			if (Math.Abs (x) > Math.Abs (y))
				positionOnLine = (location.X - end.X) / x;
			else
				positionOnLine = (location.Y - end.Y) / y;

			start = end;
			return (0 < positionOnLine && positionOnLine < 1);
		}

		/// <summary>
		/// Checks, if connection points are on straight line.
		/// </summary>
		/// <returns>True if points are on straight line.</returns>
		internal bool IsPointOnStraightLine (GControlPoint gControlPoint)
		{
			Point start;
			Point end;
			int index = path.IndexOf (gControlPoint);

			// begining of line
			if (index == 0)
				start = ((GOutPort)outPort).PinOnMap - (Size)gMap.AutoScrollPosition;

			else
			{
				GControlPoint preveous = (GControlPoint)path[index - 1];
				start = preveous.Point;
			}

			// end of line
			if (index == path.Count - 1)
				end = gInPort.PinOnMap - (Size)gMap.AutoScrollPosition;

			else
			{
				GControlPoint next = (GControlPoint)path[index + 1];
				end = next.Point;
			}

			// compute if gControlPoint lies on straight line (virtual)
			return IsSelectedLine (gControlPoint.Point, ref start, ref end, MAX_ALIGN_DISTANCE);
		}

		/// <summary>
		/// Checks, if connection is selected.
		/// </summary>
		/// <returns>If connection is not selected returns -1.
		/// Else function returnes index of selected line segment.</returns>
		internal int IsSelectedConnection (Point location)
		{
			Point start, end;
			int i = 0;

			start = ((GOutPort)outPort).PinOnMap - (Size)gMap.AutoScrollPosition;

			foreach (GControlPoint gControlPoint in path)
			{
				end = gControlPoint.Point;

				if (IsSelectedLine (location, ref start, ref end, MAX_LINE_DISTANCE))
					return i;

				i++;
			}

			end = gInPort.PinOnMap - (Size)gMap.AutoScrollPosition;

			if (IsSelectedLine (location, ref start, ref end, MAX_LINE_DISTANCE))
				return i;

			return -1;
		}

		/// <summary>
		/// Draws connection.
		/// </summary>
		/// <param name="gr">The <see cref="Graphics"/> for drawing.</param>
		internal void DrawConnection (Graphics gr)
		{
			Point start, end;
			ArrayList pointsOnLine = gMap.SelectedGroup.GetControlPoints;

			if (gMap.SelectedGroup.GetConnections.Contains (this))
			{
				start = ((GOutPort)outPort).PinOnMap;

				foreach (GControlPoint gControlPoint in path)
				{
					end = gControlPoint + gMap.AutoScrollPosition;
					gr.DrawLine (penSN, start, end);

					// drawing connection and control point
					gControlPoint.DrawControlPoint (gr, end, pointsOnLine.Contains (gControlPoint));

					start = end;
				}

				end = gInPort.PinOnMap;
				gr.DrawLine (penSA, start, end);
			}
			else
			{
				start = ((GOutPort)outPort).PinOnMap;

				foreach (GControlPoint gControlPoint in path)
				{
					end = gControlPoint + gMap.AutoScrollPosition;
					gr.DrawLine (penNN, start, end);

					// drawing control point
					if (pointsOnLine.Contains (gControlPoint))
						gControlPoint.DrawControlPoint (gr, end, true);

					start = end;
				}

				end = gInPort.PinOnMap;
				gr.DrawLine (penNA, start, end);

			}
		}

		/// <summary>
		/// Creates a connection.
		/// </summary>
		/// <param name="gOutPort">GOutPort to conect.</param>
		internal void Connect (GOutPort gOutPort)
		{
			if (gOutPort != null)
			{
				outPort = gOutPort;
				gOutPort.GConnections.Add (this);
			}
		}

		/// <summary>
		/// Removes the given connection.
		/// </summary>
		internal void Disconnect ()
		{
			try
			{
				if (outPort is GOutPort)
				{
					gMap.MapModule.RemoveConnection (((GOutPort)outPort).OutPort, gInPort.InPort);
					((GOutPort)outPort).GConnections.Remove (this);
				}
				else // outPort is OutPort
				{
					gMap.MapModule.RemoveConnection ((OutPort)outPort, gInPort.InPort);
				}
			}
			catch (MveConnectException)
			{
				// if the virtualConnection cannot be deleted no one cares
				return;
			}
			catch (MveException)
			{
			}

			if (gInPort != null)
				gInPort.Link = null;

			outPort = null;
			gInPort = null;

			gMap.GConnections.Remove (this);
		}

		#endregion
		#region public methods

		/// <summary>
		/// Adds a point into the PATH.
		/// </summary>
		/// <param name="gControlPoint">Point to be added.</param>
		public void Add (GControlPoint gControlPoint)
		{
			path.Add (gControlPoint);
		}

		/// <summary>
		/// Inserts a point into the specified location in the PATH.
		/// </summary>
		/// <param name="index">Requested position.</param>
		/// <param name="gControlPoint">Point to be inserted.</param>
		public void Insert (int index, GControlPoint gControlPoint)
		{
			path.Insert (index, gControlPoint);
		}

		/// <summary>
		/// Indexer for point in PATH.
		/// </summary>
		/// <param name="index">Requested point index.</param>
		/// <returns>GControlPoint on requested position or null.</returns>
		public GControlPoint this[int index]
		{
			get
			{
				return path[index] as GControlPoint;
			}

			set
			{
				path[index] = value;
			}
		}

		/// <summary>
		/// Number of GControlPoints in PATH.
		/// </summary>
		public int Count
		{
			get { return path.Count; }
		}

		/// <summary>
		/// Removes a point from the PATH.
		/// </summary>
		/// <param name="gControlPoint">Point to be removed.</param>
		public void Remove (GControlPoint gControlPoint)
		{
			path.Remove (gControlPoint);
		}

		/// <summary>
		/// Searches for a point in the PATH.
		/// </summary>
		/// <param name="gControlPoint">Point to be searched.</param>
		/// <returns>Index of point or -1.</returns>
		public int IndexOf (GControlPoint gControlPoint)
		{
			return path.IndexOf (gControlPoint);
		}

		#endregion
		#region properties

		/// <summary>
		/// GMap.
		/// </summary>
		internal GMap GMap
		{ get { return gMap; }}

		/// <summary>
		/// GInPort.
		/// </summary>
		internal GInPort GInPort
		{ get { return gInPort; }}

		/// <summary>
		/// Returns GOutPort.
		/// </summary>
		internal GOutPort GOutPort
		{
			get
			{
				if (outPort is GOutPort)
					return (GOutPort)outPort;

				else
					return null;
			}
		}

		/// <summary>
		/// Returns OutPort.
		/// </summary>
		internal Jaldefen.Mve.Core.OutPort OutPort
		{
			get
			{
				if (outPort is Jaldefen.Mve.Core.OutPort)
					return (Jaldefen.Mve.Core.OutPort)outPort;

				else
					return null;
			}
		}

		internal static SolidBrush BrushR
		{ get { return brushR; }}

		internal static Pen PenSN
		{ get { return penSN; }}

		internal static Pen PenNA
		{ get { return penNA; }}

		internal static Pen PenSA
		{ get { return penSA; }}

		internal static Pen PenNN
		{ get { return penNN; }}

		#endregion

    
	}

	#endregion
}
