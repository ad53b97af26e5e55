/*
 * Grid data types that write themselves as nested XML through DataIO. RegGridND holds a cell count
 * per axis, named point attribute arrays and named tag objects. UnstrGrid holds an optional point
 * array, named point attributes, named cell sets and named attributes per cell set; TriangleMesh
 * adds nothing to it. WriteData emits each member as a child element carrying its type, library
 * and name, and ReadData sorts children back into place by element name. CheckConsistence compares
 * array sizes with the point and cell counts and prints each mismatch instead of stopping at the
 * first.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Visualization
{
	/// <summary>
	/// Regular N-dimensional grid. Its size counts cells per axis, so its point attributes have
	/// size + 1 points per axis.
	/// </summary>
	[DataObject("Regular N-dimensional grid with point attributes.")]
	public class RegGridND : DataObject
	{
		/// <summary>
		/// Cells per axis. For example, a size of {2, 3} needs point attributes of 3x4 values.
		/// </summary>
		private int[] size;
		private Dictionary<string, MveArray> pointAttrs = new Dictionary<string, MveArray>();
		private Dictionary<string, object> userTags = new Dictionary<string, object>();

		/// <summary>
		/// Called by DataIO.ReadObject through Activator.CreateInstance with nonpublic access.
		/// ReadData then sets size.
		/// </summary>
		private RegGridND()
		{
		}

		public RegGridND(int[] size)
		{
			// Cloned so that later changes to the caller's array leave the grid unchanged.
			this.size = (int[])size.Clone();
		}

		public void AddPointAttrs(string name, MveArray values)
		{
			// Replaces any attribute that has the same name.
			pointAttrs[name] = values;
		}

		/// <summary>The named point attribute, or null.</summary>
		public MveArray GetPointAttrs(string name)
		{
			return DataIO.Get(pointAttrs, name);
		}

		/// <summary>Data objects describing the grid (source, caption, value range, position...).</summary>
		public Dictionary<string, object> UserTags
		{
			get { return userTags; }
		}

		public override void WriteData(XmlTextWriter writer)
		{
			// Written as an attribute before any child element, because XmlTextWriter accepts
			// attributes only before element content.
			writer.WriteAttributeString("size", DataIO.Join(size));
			DataIO.WriteObjects(writer, "pointattr", pointAttrs);
			DataIO.WriteObjects(writer, "tag", userTags);
		}

		public override void ReadData(XmlTextReader reader)
		{
			// Read first, while the reader is still on the grid's own element. ReadChildren then
			// moves the reader off it.
			size = DataIO.Ints(reader.GetAttribute("size"));
			DataIO.ReadChildren(reader, r =>
			{
				// Taken before ReadObject, whose ReadData moves the reader onward.
				string element = r.Name, name = r.GetAttribute("name");
				IDataObject data = DataIO.ReadObject(r);
				// Any child element other than pointattr becomes a tag. A pointattr that is not an
				// MveArray throws InvalidCastException.
				if (element == "pointattr")
					pointAttrs[name] = (MveArray)data;
				else
					userTags[name] = data;
			});
		}

		/// <summary>Each point attribute has size + 1 consistent values per axis.</summary>
		public override bool CheckConsistence()
		{
			bool consistent = true;
			foreach (KeyValuePair<string, MveArray> attr in pointAttrs)
			{
				// The axis count must match, and each length must be the axis size plus one. For
				// example, size {2, 3} needs lengths {3, 4}.
				int[] lengths = attr.Value.Lengths;
				bool match = lengths.Length == size.Length;
				for (int i = 0; match && i < size.Length; i++)
					match = lengths[i] == size[i] + 1;
				if (!match)
					consistent = DataIO.Report(this, "point attribute " + attr.Key + " has " + string.Join("x", lengths)
						+ " points, the grid needs " + string.Join("x", Array.ConvertAll(size, s => s + 1)) + ".");
				// The &= always runs the array's own check, even after a mismatch, so every
				// problem gets printed.
				consistent &= attr.Value.CheckConsistence();
			}
			return consistent;
		}
	}

	/// <summary>Unstructured grid: points, named cell sets and attributes of points and of cells.</summary>
	[DataObject("Unstructured grid of points and cells with attributes.")]
	public class UnstrGrid : DataObject
	{
		private Dictionary<string, UniformDataArray> pointAttrs = new Dictionary<string, UniformDataArray>();
		private Dictionary<string, UniformDataArray> cells = new Dictionary<string, UniformDataArray>();
		/// <summary>
		/// Keyed first by cell set name, then by attribute name.
		/// </summary>
		private Dictionary<string, Dictionary<string, UniformDataArray>> cellAttrs = new Dictionary<string, Dictionary<string, UniformDataArray>>();

		/// <summary>Point coordinates (Point3D).</summary>
		public UniformDataArray Points { get; set; }

		public void AddPointAttrs(string name, UniformDataArray values)
		{
			pointAttrs[name] = values;
		}

		/// <summary>The named point attribute, or null.</summary>
		public UniformDataArray GetPointAttrs(string name)
		{
			return DataIO.Get(pointAttrs, name);
		}

		public void AddCells(string name, UniformDataArray cells)
		{
			this.cells[name] = cells;
		}

		/// <summary>The named cells, or null.</summary>
		public UniformDataArray GetCells(string name)
		{
			return DataIO.Get(cells, name);
		}

		public void AddCellAttrs(string cellsName, string attrName, UniformDataArray values)
		{
			// Creates the inner dictionary the first time a cell set gets an attribute.
			if (!cellAttrs.ContainsKey(cellsName))
				cellAttrs[cellsName] = new Dictionary<string, UniformDataArray>();
			cellAttrs[cellsName][attrName] = values;
		}

		/// <summary>The named attribute of the named cells, or null.</summary>
		public UniformDataArray GetCellAttrs(string cellsName, string attrName)
		{
			Dictionary<string, UniformDataArray> attrs = DataIO.Get(cellAttrs, cellsName);
			return attrs == null ? null : DataIO.Get(attrs, attrName);
		}

		public override void WriteData(XmlTextWriter writer)
		{
			// Points is optional. It is written only when set, and it stays null on reading if no
			// points element exists.
			if (Points != null)
				DataIO.WriteObject(writer, "points", Points);
			DataIO.WriteObjects(writer, "pointattr", pointAttrs);
			DataIO.WriteObjects(writer, "cells", cells);
			// Cell attributes are written flat, each carrying both its cell set name and its own
			// name, and ReadData passes both back to AddCellAttrs.
			foreach (KeyValuePair<string, Dictionary<string, UniformDataArray>> attrs in cellAttrs)
				foreach (KeyValuePair<string, UniformDataArray> attr in attrs.Value)
					DataIO.WriteObject(writer, "cellattr", attr.Value, "cells", attrs.Key, "name", attr.Key);
		}

		public override void ReadData(XmlTextReader reader)
		{
			DataIO.ReadChildren(reader, r =>
			{
				// All attributes are taken before ReadObject moves the reader.
				string element = r.Name, name = r.GetAttribute("name"), cellsName = r.GetAttribute("cells");
				UniformDataArray values = (UniformDataArray)DataIO.ReadObject(r);
				// Any element other than points, pointattr or cells is treated as a cell
				// attribute. Every child must hold a UniformDataArray, or the cast throws.
				if (element == "points")
					Points = values;
				else if (element == "pointattr")
					pointAttrs[name] = values;
				else if (element == "cells")
					cells[name] = values;
				else
					AddCellAttrs(cellsName, name, values);
			});
		}

		/// <summary>
		/// Cells refer to existing points, point attributes have a value per point and cell
		/// attributes a value per cell of existing cells; every array is consistent itself.
		/// </summary>
		public override bool CheckConsistence()
		{
			bool consistent = Points == null || Points.CheckConsistence();
			// Without Points the count is 0, so any point attribute holding values, and any cell
			// index, is reported.
			int nPoints = Points == null ? 0 : Points.Count;
			foreach (KeyValuePair<string, UniformDataArray> attr in pointAttrs)
			{
				if (attr.Value.Count != nPoints)
					consistent = DataIO.Report(this, "point attribute " + attr.Key + " has " + attr.Value.Count + " values for " + nPoints + " points.");
				consistent &= attr.Value.CheckConsistence();
			}
			foreach (KeyValuePair<string, UniformDataArray> set in cells)
			{
				consistent &= set.Value.CheckConsistence();
				int i = 0;
				foreach (object cell in set.Value)
				{
					// Entries that are not ICell give no indexes, so they always pass.
					int[] indexes = cell is ICell ? ((ICell)cell).PointIndexes : new int[0];
					// Valid indexes run from 0 to nPoints - 1. For example, with 4 points an index
					// of -1 or 4 is reported.
					int bad = Array.FindIndex(indexes, index => index < 0 || index >= nPoints);
					if (bad >= 0)
					{
						consistent = DataIO.Report(this, "cell " + i + " of " + set.Key + " refers to point " + indexes[bad] + ", the grid has " + nPoints + " points.");
						// Only the first bad cell of each set is reported, and the rest of that
						// set is skipped.
						break;
					}
					i++;
				}
			}
			foreach (KeyValuePair<string, Dictionary<string, UniformDataArray>> attrs in cellAttrs)
				foreach (KeyValuePair<string, UniformDataArray> attr in attrs.Value)
				{
					UniformDataArray set = GetCells(attrs.Key);
					// Reports a cell attribute whose cell set does not exist, or whose value count
					// differs from that set's cell count.
					if (set == null)
						consistent = DataIO.Report(this, "cell attribute " + attr.Key + " belongs to missing cells " + attrs.Key + ".");
					else if (attr.Value.Count != set.Count)
						consistent = DataIO.Report(this, "cell attribute " + attr.Key + " of " + attrs.Key + " has " + attr.Value.Count + " values for " + set.Count + " cells.");
					consistent &= attr.Value.CheckConsistence();
				}
			return consistent;
		}
	}

	/// <summary>Unstructured grid whose cells ("Triangles") are triangles.</summary>
	[DataObject("Triangle mesh.")]
	public class TriangleMesh : UnstrGrid
	{
	}
}
