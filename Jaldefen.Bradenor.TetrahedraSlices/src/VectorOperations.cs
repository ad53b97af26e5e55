/*
 * Small vector helpers for a plane stored as four coefficients (a, b, c, d).
 */
using System;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Visualization;
using Jaldefen.Mve.Numerics;


namespace Jaldefen.Bradenor.TetrahedraSlices
{
	public static class VectorOperations
	{
		/// <summary>
		/// Evaluates ax + by + cz + d: its sign gives the point's side, and zero means the point is
		/// on the plane.
		/// </summary>
		public static double dotProductMod(Point3D v1, PointND v2)
		{
			return v1[0]*v2[0] + v1[1]*v2[1] + v1[2]*v2[2] + v2[3];
		}
		
		public static double dotProduct(Point3D v1, Point3D v2)
		{
			return v1[0]*v2[0] + v1[1]*v2[1] + v1[2]*v2[2];
		}

		public static double dotProduct(Point3D v1, PointND v2)
		{
			return v1[0]*v2[0] + v1[1]*v2[1] + v1[2]*v2[2];
		}
		public static double dotProduct(PointND v1, PointND v2)
		{
			return v1[0]*v2[0] + v1[1]*v2[1] + v1[2]*v2[2];
		}

		public static double distance (Point3D a, Point3D b)
		{
			return Math.Sqrt(Math.Pow((a.X-b.X),2)+Math.Pow((a.Y-b.Y),2)+Math.Pow((a.Z-b.Z),2));
		}
		
		/// <summary>
		/// Point-to-plane distance from a plane value, computed as |value| / |(a, b, c)|; for
		/// example, value 2 with normal (0,0,2) gives 1.
		/// </summary>
		public static double distance (double scalar, PointND plane)
		{
			return Math.Abs(scalar)/Math.Sqrt(dotProduct(plane, plane));
		}
		public static Point3D subtraction(Point3D a, Point3D b)
		{
			return new Point3D(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
		}	 
	}
}
