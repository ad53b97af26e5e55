/*
 * Cell types that refer to grid points by index: fixed-size triangle, tetrahedron and line
 * structs, and a variable-length triangle fan, plus a class holding neighbour tetrahedron indexes.
 * Each one writes its indexes as space-separated integers through DataIO.Join and reads them back
 * through DataIO.Ints. The cell types also expose their indexes through ICell.PointIndexes, which
 * UnstrGrid.CheckConsistence compares against its point count. None of them checks its own
 * indexes, since each CheckConsistence returns true.
 */
using System.Collections.Generic;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Visualization
{
	/// <summary>Triangle given by three point indexes.</summary>
	[DataObject("Triangle given by three point indexes.")]
	public struct Triangle : IDataObject, ICell
	{
		/// <summary>
		/// Only the constructor and ReadData set these.
		/// </summary>
		private int v1, v2, v3;

		public Triangle(int v1, int v2, int v3)
		{
			this.v1 = v1;
			this.v2 = v2;
			this.v3 = v3;
		}

		int[] ICell.PointIndexes
		{
			// A new array is built on each call, so changing it leaves the triangle unchanged.
			get { return new int[] { v1, v2, v3 }; }
		}

		public void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(DataIO.Join(new int[] { v1, v2, v3 }));
		}

		public void ReadData(XmlTextReader reader)
		{
			// Only the first three numbers are used. Fewer than three throw
			// IndexOutOfRangeException, and extra numbers are ignored.
			int[] v = DataIO.Ints(reader.ReadString());
			v1 = v[0];
			v2 = v[1];
			v3 = v[2];
		}

		public IDataObject DeepCopy()
		{
			// Returning this boxes a copy of the struct, and since it holds only ints, the copy
			// shares nothing with the original.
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

	/// <summary>Tetrahedron given by four point indexes.</summary>
	[DataObject("Tetrahedron given by four point indexes.")]
	public struct Tetrahedron : IDataObject, ICell
	{
		public Tetrahedron(int v1, int v2, int v3, int v4)
		{
			V1 = v1;
			V2 = v2;
			V3 = v3;
			V4 = v4;
		}

		public int V1 { get; private set; }
		public int V2 { get; private set; }
		public int V3 { get; private set; }
		public int V4 { get; private set; }

		int[] ICell.PointIndexes
		{
			get { return new int[] { V1, V2, V3, V4 }; }
		}

		public void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(DataIO.Join(new int[] { V1, V2, V3, V4 }));
		}

		public void ReadData(XmlTextReader reader)
		{
			int[] v = DataIO.Ints(reader.ReadString());
			// The whole value is replaced through the constructor. Fewer than four numbers throw,
			// and extra numbers are ignored.
			this = new Tetrahedron(v[0], v[1], v[2], v[3]);
		}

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

	/// <summary>Edge given by two point indexes.</summary>
	[DataObject("Edge given by two point indexes.")]
	public struct Line : IDataObject, ICell
	{
		public Line(int v1, int v2)
		{
			V1 = v1;
			V2 = v2;
		}

		public int V1 { get; private set; }
		public int V2 { get; private set; }

		int[] ICell.PointIndexes
		{
			get { return new int[] { V1, V2 }; }
		}

		public void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(DataIO.Join(new int[] { V1, V2 }));
		}

		public void ReadData(XmlTextReader reader)
		{
			int[] v = DataIO.Ints(reader.ReadString());
			// Takes the first two numbers. Fewer than two throw.
			this = new Line(v[0], v[1]);
		}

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

	/// <summary>Triangle fan: a polygon given by its point indexes in order.</summary>
	[DataObject("Triangle fan given by its point indexes.")]
	public class TriangleFan : DataObject, ICell
	{
		/// <summary>
		/// Keeps the polygon's point order: AddPoint appends to the end.
		/// </summary>
		private List<int> points = new List<int>();

		public void AddPoint(int pointIndex)
		{
			points.Add(pointIndex);
		}

		int[] ICell.PointIndexes
		{
			get { return points.ToArray(); }
		}

		public override void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(DataIO.Join(points.ToArray()));
		}

		public override void ReadData(XmlTextReader reader)
		{
			// Replaces the list instead of appending to it, so points added before reading are
			// dropped.
			points = new List<int>(DataIO.Ints(reader.ReadString()));
		}

		public override bool CheckConsistence()
		{
			return true;
		}
	}

	/// <summary>Indexes of the four tetrahedra next to a tetrahedron, -1 where there is none.</summary>
	[DataObject("Neighbour tetrahedra of a tetrahedron.")]
	public class VertexNeighbor : DataObject
	{
		/// <summary>
		/// No length is enforced: whatever count of integers is read is kept as-is.
		/// </summary>
		public int[] Neighbours { get; set; }

		public override void WriteData(XmlTextWriter writer)
		{
			writer.WriteString(DataIO.Join(Neighbours));
		}

		public override void ReadData(XmlTextReader reader)
		{
			Neighbours = DataIO.Ints(reader.ReadString());
		}

		public override bool CheckConsistence()
		{
			return true;
		}
	}
}
