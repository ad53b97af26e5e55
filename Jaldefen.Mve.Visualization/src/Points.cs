/*
 * Holds point and normal coordinates as data objects that write themselves as one text of numbers
 * joined by DataIO and read that text back with DataIO.Doubles. Point3D keeps three settable
 * coordinates, reachable by name or by index 0 to 2. PointND keeps any count of coordinates copied
 * from a VectorND. Normal3D is a struct, so storing it anywhere stores a copy of its values.
 */
using System;
using System.Xml;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Numerics;

namespace Jaldefen.Mve.Visualization
{
	/// <summary>Point in 3D space.</summary>
	[DataObject("Point in 3D space.")]
	public class Point3D : DataObject
	{
		public Point3D()
		{
		}

		public Point3D(double x, double y, double z)
		{
			X = x;
			Y = y;
			Z = z;
		}

		public double X { get; set; }
		public double Y { get; set; }
		public double Z { get; set; }

		/// <summary>Coordinates 0, 1, 2 are X, Y, Z.</summary>
		public double this[int index]
		{
			get
			{
				switch (index)
				{
					case 0: return X;
					case 1: return Y;
					case 2: return Z;
					default: throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
				}
			}
			set
			{
				switch (index)
				{
					case 0: X = value; break;
					case 1: Y = value; break;
					case 2: Z = value; break;
					default: throw new IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded.");
				}
			}
		}

		public static implicit operator Point3D(Vector3D v)
		{
			return new Point3D(v.X, v.Y, v.Z);
		}

		public override void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(DataIO.Join(X, Y, Z));
		}

		/// <summary>
		/// Takes the first three numbers of the text; a text with fewer than three fails on the
		/// array index.
		/// </summary>
		public override void ReadData(XmlTextReader reader)
		{
			double[] v = DataIO.Doubles(reader.ReadString());
			X = v[0];
			Y = v[1];
			Z = v[2];
		}

		public override bool CheckConsistence()
		{
			return true;
		}
	}

	/// <summary>Point in N-dimensional space.</summary>
	[DataObject("Point in N-dimensional space.")]
	public class PointND : DataObject
	{
		/// <summary>
		/// Starts empty rather than null, so the indexer and WriteData have an array to work on
		/// before any read or conversion.
		/// </summary>
		private double[] coords = new double[0];

		private PointND()
		{
		}

		public double this[int index]
		{
			get { return coords[index]; }
		}

		/// <summary>
		/// Copies each coordinate into a new array, so later changes to the vector do not reach the
		/// point; a zero-length vector gives a point with no coordinates.
		/// </summary>
		public static explicit operator PointND(VectorND v)
		{
			PointND point = new PointND();
			point.coords = new double[v.Length];
			for (int i = 0; i < v.Length; i++)
				point.coords[i] = v[i];
			return point;
		}

		public override void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(DataIO.Join(coords));
		}

		public override void ReadData(XmlTextReader reader)
		{
			coords = DataIO.Doubles(reader.ReadString());
		}

		public override bool CheckConsistence()
		{
			return true;
		}
	}

	/// <summary>Normal vector of a surface point.</summary>
	[DataObject("Normal vector of a surface point.")]
	public struct Normal3D : IDataObject
	{
		private double x, y, z;

		public Normal3D(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(DataIO.Join(x, y, z));
		}

		public void ReadData(XmlTextReader reader)
		{
			double[] v = DataIO.Doubles(reader.ReadString());
			x = v[0];
			y = v[1];
			z = v[2];
		}

		/// <summary>
		/// Returning the struct through the interface boxes a copy of its three values, which is
		/// all a deep copy of it needs.
		/// </summary>
		public IDataObject DeepCopy()
		{
			return this;
		}

		public bool CheckConsistence()
		{
			return true;
		}

		public string[] LibNames
		{
			get { return new string[] { Globals.GetLibraryName(GetType()) }; }
		}
	}
}
