using System;
using System.Collections;                               //ArrayList
using System.Drawing;

using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.MapEditor
{
	/// <summary>
    /// Slouzi k reprezentovani bodu na jednom GConnection.
	/// </summary>
	public class GControlPoint
    {
        internal const int MOVE_DISTANCE = 5;

        //pointer to owner GConnection
        private GConnection gConnection;

        //reference MODULE.PORT.PATH.CONTROLPOINT
        private ControlPoint controlPoint;


        //CONSTRUCTOR
        internal GControlPoint(GConnection gConnection, ControlPoint controlPoint)
        {
		    this.gConnection  = gConnection;
		    this.controlPoint = controlPoint;
        }


        //Funkce priblizi polohu bodu k sousednimu bodu (do vzdalenosti 5px).
        //if v ose X jsou body blízko u sebe, nastaví se shodné hodnoty souřadnic v ose X
        //if v ose Y jsou body blízko u sebe, nastaví se shodné hodnoty souřadnic v ose Y
        internal void AlignToNeighbour()
        {                        
            Point p;                    //aktualní, předchozí a další bod na spojnici
            int i = gConnection.IndexOf(this);

            //souřadnice předchozího bodu
            p = (i == 0)? gConnection.GOutPort.PinOnMap - (Size)gConnection.GMap.AutoScrollPosition :	//vzdálenost od portu
                          gConnection[i - 1].Point;                                             //vzdálenost od předchozího bodu
                        
            if (Math.Abs(p.X - controlPoint.X) <= MOVE_DISTANCE) controlPoint.X = p.X;			//if v ose X je vzdálenost bodů <= 5, nastav
            else if (Math.Abs(p.Y - controlPoint.Y) <= MOVE_DISTANCE) controlPoint.Y = p.Y;	  //if v ose Y je ...

            
            //souřadnice dalšího boud
            p = (i == gConnection.Count - 1)? gConnection.GInPort.PinOnMap - (Size)gConnection.GMap.AutoScrollPosition  :	//vzdálenost od portu
                                              gConnection[i+1].Point;                                               //vzdálenost od dalšího bodu

            if (Math.Abs(p.X - controlPoint.X) <= MOVE_DISTANCE) controlPoint.X = p.X;          //if v ose X je vzdálenost bodů <= 5, nastav
            else if (Math.Abs(p.Y - controlPoint.Y) <= MOVE_DISTANCE) controlPoint.Y = p.Y;     //if v ose Y je ...
        }


        //Funkce vyrovná polohu bodu na blízkou polohu jiné spojnice
        internal void AlignToNearPoint()
        {
            ArrayList gConnections = gConnection.GMap.GConnections;

            for (int i = 0; i < gConnections.Count; i++)
            {
                GConnection connection = gConnections[i] as GConnection;
                if (connection == gConnection) continue;                //jen jiné spojnice
                for (int j = 0; j < connection.Count; j++)
                {
                    Point p = connection[j].Point;
                    if (Math.Sqrt((p.X - controlPoint.X)*(p.X - controlPoint.X) + (p.Y - controlPoint.Y)*(p.Y - controlPoint.Y)) <= MOVE_DISTANCE) 
                        controlPoint.Point = p;
                }
            }
        }


        //Funkce vykresluje bod (vrcholu polyline)
        internal void DrawControlPoint(Graphics gr, Point point, bool selected)
        {
            if (selected)
                gr.FillEllipse(GConnection.BrushR, point.X - 4, point.Y - 4, 7, 7);   //vyplněný
            else
                gr.DrawEllipse(GConnection.PenNN, point.X - 2, point.Y - 2, 4, 4);    //pouze okraj (bez vyplnění)
        }


        //GETTERS
        internal GConnection GConnection => gConnection;

        internal ControlPoint ControlPoint => controlPoint;

        internal Point Point
        { 
            get => controlPoint.Point;
            set => controlPoint.Point = value;
        }                  

        internal int X
        {
            get => controlPoint.X;
            set => controlPoint.X = value;
        }                        

        internal int Y
        {
            get => controlPoint.Y;
            set => controlPoint.Y = value;
        }                        


        public static explicit operator Point(GControlPoint cp) => new Point(cp.X, cp.Y);

        public static Point operator + (GControlPoint a, Point b) => new Point(a.X + b.X, a.Y + b.Y);
        public static Point operator - (GControlPoint a, Point b) => new Point(a.X - b.X, a.Y - b.Y);
    }
}
