/*
 * Checks that grids and meshes survive a round trip through XmlSaver and XmlLoader, that
 * CheckConsistence reports broken data with specific messages, and how some conversions and
 * indexers behave. SaveAndLoad runs two maps through a temporary file while Console output is
 * redirected, because DataChecker and CheckConsistence report there. Tests then assert on the
 * captured text. Xml turns an object's payload into one string, so an original and a loaded object
 * can be compared as a whole.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Elementals;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Strings;
using Jaldefen.Mve.Visualization;
using Xunit;
using static Jaldefen.Mve.Tests.CoreTests;

namespace Jaldefen.Mve.Tests
{
	public class VisualizationTests
	{
		/// <summary>The object's payload in a data element, to compare objects.</summary>
		static string Xml(Core.IDataObject data)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			// The surrounding element gives WriteData an open element to write into. Because the
			// strings are compared exactly, any change in written order or formatting counts as a
			// difference.
			writer.WriteStartElement("data");
			data.WriteData(writer);
			writer.WriteEndElement();
			return text.ToString();
		}

		/// <summary>
		/// Saves the data in one map run (Feed, XmlSaver, DataChecker) and loads it in another
		/// (XmlLoader, DataChecker); gives the loaded data and what the runs printed.
		/// </summary>
		internal static Core.IDataObject SaveAndLoad(Core.IDataObject data, out string printed)
		{
			// The temporary file is deleted in the finally block, even when a run throws.
			string file = Path.GetTempFileName();
			TextWriter old = Console.Out;
			StringWriter text = new StringWriter();
			// Console output is captured for the checkers and put back afterwards, so later tests
			// print normally.
			Console.SetOut(text);
			try
			{
				MapModule save = new MapModule();
				Feed feed = (Feed)save.AddModule("feed", typeof(Feed));
				feed.Data = data;
				XmlSaver saver = (XmlSaver)save.AddModule("saver", typeof(XmlSaver));
				saver.FileName = file;
				Link(save, feed, "out", saver, "Input");
				// A checker after the saver reports on the data as saved. The load map has a
				// second checker, so a clean round trip prints two reports.
				Link(save, saver, "Output", save.AddModule("checker", typeof(DataChecker)), "Input");
				Run(save);

				MapModule load = new MapModule();
				XmlLoader loader = (XmlLoader)load.AddModule("loader", typeof(XmlLoader));
				loader.FileName = file;
				Link(load, loader, "Output", load.AddModule("checker", typeof(DataChecker)), "Input");
				Run(load);
				printed = text.ToString();
				// The loaded object is taken straight from the loader's output port.
				return loader.GetOutPort("Output").data;
			}
			finally
			{
				Console.SetOut(old);
				File.Delete(file);
			}
		}

		/// <summary>Two tetrahedra sharing a face, with point values, neighbours and a triangle fan.</summary>
		static UnstrGrid Tetrahedra(int lastIndex)
		{
			UnstrGrid grid = new UnstrGrid();
			ArrayList points = new ArrayList(), values = new ArrayList();
			// Five points: point i is (i, i % 2, -i / 3) with value 1.5·i, so point 4 is (4, 0,
			// -4/3).
			for (int i = 0; i < 5; i++)
			{
				points.Add(new Point3D(i, i % 2, -i / 3.0));
				values.Add(new Scalar(i * 1.5));
			}
			grid.Points = UniformDataArray.FromArrayList(typeof(Point3D), points);
			grid.AddPointAttrs("Values", UniformDataArray.FromArrayList(typeof(Scalar), values));
			grid.AddCells("Tetrahedrons", UniformDataArray.FromArrayList(typeof(Tetrahedron),
				new ArrayList { new Tetrahedron(0, 1, 2, 3), new Tetrahedron(1, 2, 3, lastIndex) }));
			// Each tetrahedron lists the other as its first neighbour; its other faces are -1.
			VertexNeighbor first = new VertexNeighbor { Neighbours = new[] { 1, -1, -1, -1 } };
			VertexNeighbor second = new VertexNeighbor { Neighbours = new[] { 0, -1, -1, -1 } };
			grid.AddCellAttrs("Tetrahedrons", "Neighbors", UniformDataArray.FromArrayList(typeof(VertexNeighbor), new ArrayList { first, second }));
			TriangleFan fan = new TriangleFan();
			fan.AddPoint(4);
			fan.AddPoint(0);
			fan.AddPoint(2);
			grid.AddCells("TriangleFans", UniformDataArray.FromArrayList(typeof(TriangleFan), new ArrayList { fan }));
			return grid;
		}

		[Fact]
		public void GridsAndMeshesSurviveXmlSaverAndXmlLoader()
		{
			// The sizes count cells along each axis, and point attributes need one more per axis,
			// here 2x3x2.
			RegGridND grid = new RegGridND(new[] { 1, 2, 1 });
			MveArray values = new MveArray(typeof(Scalar), 2, 3, 2);
			for (int i = 0; i < 2; i++)
				for (int j = 0; j < 3; j++)
					for (int k = 0; k < 2; k++)
						values[i, j, k] = new Scalar(i + 10 * j + 0.1 * k);
			grid.AddPointAttrs("Values", values);
			// The angle brackets in the caption check that text is escaped and restored.
			grid.UserTags.Add("Caption", (MveString)"Head <CT>");
			grid.UserTags.Add("Max", new Scalar(21.1));
			grid.UserTags.Add("Distortion", new Point3D(1, 1, 2.5));

			UnstrGrid tetrahedra = Tetrahedra(4);

			TriangleMesh mesh = new TriangleMesh();
			UniformDataArray points = new UniformDataArray(typeof(Point3D), 4);
			UniformDataArray normals = new UniformDataArray(typeof(Normal3D), 4);
			for (int i = 0; i < 4; i++)
			{
				points[new int[] { i }] = new Point3D(i, 1.0 / 3, i * i);
				normals[new int[] { i }] = new Normal3D(0, 0, i - 1.5);
			}
			mesh.Points = points;
			mesh.AddPointAttrs("Normal3D", normals);
			UniformDataArray triangles = new UniformDataArray(typeof(Triangle), 2);
			triangles[0] = new Triangle(0, 1, 2);
			triangles[1] = new Triangle(0, 2, 3);
			mesh.AddCells("Triangles", triangles);

			Core.IDataObject[] originals = { grid, tetrahedra, mesh }, loaded = new Core.IDataObject[3];
			for (int i = 0; i < 3; i++)
			{
				string printed;
				loaded[i] = SaveAndLoad(originals[i], out printed);
				Assert.IsType(originals[i].GetType(), loaded[i]);
				Assert.Equal(Xml(originals[i]), Xml(loaded[i]));
				// Splitting on the message and subtracting one counts its occurrences, one for
				// each checker.
				Assert.Equal(2, printed.Split(new[] { "Data are consistent." }, StringSplitOptions.None).Length - 1);
				Assert.DoesNotContain("inconsistent", printed);
			}
			RegGridND grid2 = (RegGridND)loaded[0];
			Assert.Equal(10.1, ((Scalar)grid2.GetPointAttrs("Values")[0, 1, 1]).Value, 9);
			Assert.Equal("Head <CT>", (string)(MveString)grid2.UserTags["Caption"]);
			Assert.Equal(2.5, ((Point3D)grid2.UserTags["Distortion"]).Z);
			UnstrGrid tetrahedra2 = (UnstrGrid)loaded[1];
			Assert.Equal(4, ((Tetrahedron)tetrahedra2.GetCells("Tetrahedrons")[1]).V4);
			Assert.Equal(new[] { 0, -1, -1, -1 }, ((VertexNeighbor)tetrahedra2.GetCellAttrs("Tetrahedrons", "Neighbors")[1]).Neighbours);
			Assert.Equal(-4 / 3.0, ((Point3D)tetrahedra2.Points[4]).Z);
			// DeepCopy must keep the concrete type and write the same payload.
			Assert.IsType<TriangleMesh>(mesh.DeepCopy());
			Assert.Equal(Xml(tetrahedra), Xml(tetrahedra.DeepCopy()));
		}

		[Fact]
		public void ConsistenceChecksWhatThePartsPromiseEachOther()
		{
			string printed;
			// Index 5 is out of range, so the checker in the round trip reports the grid as
			// inconsistent.
			SaveAndLoad(Tetrahedra(5), out printed);
			Assert.Contains("UnstrGrid: cell 1 of Tetrahedrons refers to point 5, the grid has 5 points.", printed);
			Assert.Contains("checker: Data are inconsistent.", printed);

			// CheckConsistence prints its reasons to the console, so the console is captured to
			// compare them below.
			TextWriter old = Console.Out;
			StringWriter text = new StringWriter();
			Console.SetOut(text);
			try
			{
				// A 2x2 grid needs 3x3 point values, but the attribute gives 3x2.
				RegGridND grid = new RegGridND(new[] { 2, 2 });
				grid.AddPointAttrs("Values", new MveArray(typeof(Scalar), 3, 2));
				Assert.False(grid.CheckConsistence());
				UnstrGrid tetrahedra = Tetrahedra(4);
				// These three attributes break three rules: one value for five points, three
				// values for two cells, and an attribute on cells the grid does not have.
				tetrahedra.AddPointAttrs("Short", UniformDataArray.FromArrayList(typeof(Scalar), new ArrayList { new Scalar(1) }));
				tetrahedra.AddCellAttrs("Tetrahedrons", "Long", new UniformDataArray(typeof(Scalar), 3));
				tetrahedra.AddCellAttrs("Hexahedrons", "Volume", new UniformDataArray(typeof(Scalar), 1));
				Assert.False(tetrahedra.CheckConsistence());
				UniformDataArray points = new UniformDataArray(typeof(Point3D), 2);
				// Element 1 is left unset, which CheckConsistence reports. DeepCopy keeps that
				// element null.
				points[0] = new Point3D();
				Assert.False(points.CheckConsistence());
				Assert.Null(((UniformDataArray)points.DeepCopy())[1]);
			}
			finally
			{
				Console.SetOut(old);
			}
			// The captured lines must match exactly and in this order. The first three failed
			// checks print their broken rules one line each, and the array check prints the
			// missing element.
			Assert.Equal(new[]
			{
				"RegGridND: point attribute Values has 3x2 points, the grid needs 3x3.",
				"UnstrGrid: point attribute Short has 1 values for 5 points.",
				"UnstrGrid: cell attribute Long of Tetrahedrons has 3 values for 2 cells.",
				"UnstrGrid: cell attribute Volume belongs to missing cells Hexahedrons.",
				"UniformDataArray: element 1 is missing.",
			}, text.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void ConversionsAndIndexesTheModulesUse()
		{
			// A Vector3D stored as a Point3D keeps its coordinates. Index 2 reads and writes Z,
			// and index 3 throws.
			Point3D point = new Vector3D(1, 2, 3);
			point[2] = 7;
			Assert.Equal(new[] { 1.0, 2, 7 }, new[] { point.X, point.Y, point[2] });
			Assert.Throws<IndexOutOfRangeException>(() => point[3]);

			// A four-value plane vector converts to a PointND with the same components.
			PointND plane = (PointND)new VectorND(new[] { 0.5, 0, 1, -4 });
			Assert.Equal(-4, plane[3]);

			MveString caption = (MveString)"Skull";
			Assert.Equal("Skull", (string)caption);
			Assert.Equal("Skull", caption.ToString());

			// MveArray takes indexes either one by one or as an int array. An index past a bound,
			// or the wrong number of indexes, throws IndexOutOfRangeException.
			MveArray array = new MveArray(typeof(Scalar), 2, 3);
			array[1, 2] = new Scalar(5);
			Assert.Equal(new Scalar(5), array[new[] { 1, 2 }]);
			Assert.Throws<IndexOutOfRangeException>(() => array[2, 0]);
			Assert.Throws<IndexOutOfRangeException>(() => array[1]);
			// FromArrayList rejects an element that is not of the given type.
			Assert.Throws<InvalidCastException>(() => UniformDataArray.FromArrayList(typeof(Scalar), new ArrayList { new Point3D() }));
		}
	}
}
