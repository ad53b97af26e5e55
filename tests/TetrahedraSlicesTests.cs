/*
 * Checks that VolToTetraFast splits the volume from the Sphere fixture into tetrahedra, and that
 * UnstructuredSlicer cuts that tetrahedral grid with a plane taken from a VectorSource. Each test
 * builds a MapModule, adds modules, joins their ports with Link, runs the map with Run and reads
 * outputs through Sphere.Out. The cut checks go through the Cut helper, which compares the slice
 * with the tetrahedral grid it came from. Several tests change one module setting and run the same
 * map again, to see what is reused and what is recomputed. The last test sends the slice through
 * XmlSaver and reads it back with XmlLoader.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jaldefen.Bradenor.Extractions;
using Jaldefen.Bradenor.TetrahedraSlices;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Elementals;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Visualization;
using Xunit;
using static Jaldefen.Mve.Tests.CoreTests;

namespace Jaldefen.Mve.Tests
{
	public class TetrahedraSlicesTests
	{
		const int N = Sphere.N;

		/// <summary>
		/// Builds the fixture loader and a VolToTetraFast fed from its "Out" port. The loader comes
		/// back through the out parameter so tests can read its port version or file name.
		/// </summary>
		static VolToTetraFast Tetra(MapModule map, out VolLoader loader)
		{
			loader = Sphere.Loader(map, 1);
			VolToTetraFast tetra = (VolToTetraFast)map.AddModule("tetra", typeof(VolToTetraFast));
			Link(map, loader, "Out", tetra, "input");
			return tetra;
		}

		/// <summary>
		/// The vertex indexes of a cell, so that cells can be compared as index sets.
		/// </summary>
		static int[] Cell(IDataObject cell)
		{
			return ((ICell)cell).PointIndexes;
		}

		[Fact]
		public void VolToTetraFastSplitsEachCubeIntoSixNeighbouringTetrahedra()
		{
			MapModule map = new MapModule();
			VolLoader loader;
			VolToTetraFast tetra = Tetra(map, out loader);
			Run(map);
			UnstrGrid grid = (UnstrGrid)Sphere.Out(tetra, "output");
			// Index 7 + 4N + 2N² is the point (2, 4, 7), so the point order runs fastest along z
			// and slowest along x.
			int p = 7 + 4 * N + 2 * N * N;
			Assert.Equal(new double[] { 2, 4, 7 }, Sphere.Xyz(grid.Points[p]));
			Assert.Equal(Sphere.Value(1, 2, 4, 7), ((Scalar)grid.GetPointAttrs("Values")[p]).Value);
			UniformDataArray tetrahedra = grid.GetCells("Tetrahedrons"), neighbours = grid.GetCellAttrs("Tetrahedrons", "Neighbors");
			// The volume has (N - 1)³ cubes between its points, and each cube yields six
			// tetrahedra.
			Assert.Equal(6 * (N - 1) * (N - 1) * (N - 1), tetrahedra.Lengths[0]);
			int outer = 0;
			// Every neighbour entry is either -1, meaning a face on the outside, or another
			// tetrahedron that shares exactly three vertices with this one and lists it back.
			for (int t = 0; t < tetrahedra.Lengths[0]; t++)
				foreach (int n in ((VertexNeighbor)neighbours[t]).Neighbours)
					if (n == -1)
						outer++;
					else
					{
						Assert.Equal(3, Cell(tetrahedra[t]).Intersect(Cell(tetrahedra[n])).Count());
						Assert.Contains(t, ((VertexNeighbor)neighbours[n]).Neighbours);
					}
			// Only the faces on the box boundary have no neighbour. Each of the box's 6 sides has
			// (N - 1)² cube faces, and each cube face is split into 2 triangles.
			Assert.Equal(6 * 2 * (N - 1) * (N - 1), outer);

			// A second run with nothing changed must hand out the very same grid object, not a
			// rebuilt one.
			Run(map);
			Assert.Same(grid, Sphere.Out(tetra, "output"));

			// Switching Neighbors off and running again must drop the Neighbors attribute from the
			// output.
			tetra.Neighbors = false;
			Run(map);
			Assert.Null(((UnstrGrid)Sphere.Out(tetra, "output")).GetCellAttrs("Tetrahedrons", "Neighbors"));
		}

		[Fact]
		public void UnstructuredSlicerCutsWithThePlaneAndRecutsWithoutReloading()
		{
			MapModule map = new MapModule();
			VolLoader loader;
			VolToTetraFast tetra = Tetra(map, out loader);
			UnstructuredSlicer slicer = (UnstructuredSlicer)map.AddModule("slicer", typeof(UnstructuredSlicer));
			VectorSource plane = (VectorSource)map.AddModule("plane", typeof(VectorSource));
			// The plane is (a, b, c, d) with a·x + b·y + c·z + d = 0, as in Cut's side function,
			// so this one is z = 5.25, between two layers of points.
			plane.Vect = new VectorND(new double[] { 0, 0, 1, -5.25 });
			Link(map, tetra, "output", slicer, "input");
			Link(map, plane, "output", slicer, "inputVector");
			Run(map);
			UnstrGrid tetraGrid = (UnstrGrid)Sphere.Out(tetra, "output");
			// The loader's port version is recorded so later plane changes can be shown not to
			// reload the volume.
			int loaded = loader.GetOutPort("Out").version;

			double[][] points = Cut(slicer, tetraGrid, new double[] { 0, 0, 1, -5.25 });
			// In graph mode each cut point is raised along z by its intensity. The comparison with
			// the plain cut, index by index, needs both outputs to keep the same point order.
			slicer.Graph = true;
			Run(map);
			UnstrGrid graph = (UnstrGrid)Sphere.Out(slicer, "output");
			for (int i = 0; i < points.Length; i++)
			{
				double[] lifted = Sphere.Xyz(graph.Points[i]);
				double intensity = ((Scalar)graph.GetPointAttrs("Intensities")[i]).Value;
				Assert.Equal(new[] { points[i][0], points[i][1], points[i][2] + intensity }, lifted);
			}

			slicer.Graph = false;
			// The plane x + y = 9.1 cuts diagonally across the grid.
			plane.Vect = new VectorND(new double[] { 1, 1, 0, -9.1 });
			Run(map);
			Cut(slicer, tetraGrid, new double[] { 1, 1, 0, -9.1 });
			Assert.Same(tetraGrid, Sphere.Out(tetra, "output"));
			Assert.Equal(loaded, loader.GetOutPort("Out").version);

			// The plane z = 5 passes through a whole layer of grid points. There, Cut's rule of
			// counting zero as positive decides which tetrahedra are cut.
			foreach (double[] other in new[] { new double[] { 1, 1, 1, -32.5 }, new double[] { 0, 0, -1, 5 } })
			{
				plane.Vect = new VectorND(other);    // a far corner; a plane through vertices
				Run(map);
				Cut(slicer, tetraGrid, other);
			}

			plane.Vect = new VectorND(new double[] { 0, 0, 1, -100 });
			Run(map);
			Assert.Null(((UnstrGrid)Sphere.Out(slicer, "output")).Points);    // nothing cut: an empty grid
		}

		/// <summary>
		/// Checks the slicer's cut: its points lie on the plane, one fan per tetrahedron with vertices
		/// on both sides (a vertex on the plane counts on the positive side), intensities within the
		/// volume's range. Returns the points.
		/// </summary>
		static double[][] Cut(UnstructuredSlicer slicer, UnstrGrid tetraGrid, double[] plane)
		{
			UnstrGrid cut = (UnstrGrid)Sphere.Out(slicer, "output");
			double[][] points = cut.Points.Cast<IDataObject>().Select(Sphere.Xyz).ToArray();
			// The signed plane value of a point: zero on the plane, with its sign telling the
			// side.
			Func<double[], double> side = p => plane[0] * p[0] + plane[1] * p[1] + plane[2] * p[2] + plane[3];
			// Zero is compared to 9 decimal places.
			Assert.All(points, p => Assert.Equal(0, side(p), 9));
			// A tetrahedron counts as cut when its vertices fall on both sides. A tetrahedron that
			// only touches the plane at vertices therefore does not count, because those vertices
			// are counted as positive.
			int cutTetrahedra = tetraGrid.GetCells("Tetrahedrons").Cast<IDataObject>()
				.Count(t => Cell(t).Select(v => side(Sphere.Xyz(tetraGrid.Points[v])) >= 0).Distinct().Count() > 1);
			// The slicer must give exactly one triangle fan for each cut tetrahedron.
			Assert.Equal(cutTetrahedra, cut.GetCells("TriangleFans").Lengths[0]);
			Assert.All(cut.GetPointAttrs("Intensities").Cast<Scalar>(), s => Assert.InRange(s.Value, 0, Sphere.Value(1, 5, 5, 5)));
			return points;
		}

		[Fact]
		public void UnstructuredSlicerRereadsTheSameGridWhenAnInputNameChanges()
		{
			MapModule map = new MapModule();
			VolLoader loader;
			VolToTetraFast tetra = Tetra(map, out loader);
			Run(map);
			UnstrGrid tetraGrid = (UnstrGrid)Sphere.Out(tetra, "output");
			// Adds a second point attribute to the grid that was already produced, with each value
			// doubled.
			tetraGrid.AddPointAttrs("Doubled", UniformDataArray.FromArrayList(typeof(Scalar),
				new ArrayList(tetraGrid.GetPointAttrs("Values").Cast<Scalar>().Select(s => new Scalar(2 * s.Value)).ToArray())));
			UnstructuredSlicer slicer = (UnstructuredSlicer)map.AddModule("slicer", typeof(UnstructuredSlicer));
			VectorSource plane = (VectorSource)map.AddModule("plane", typeof(VectorSource));
			plane.Vect = new VectorND(new double[] { 0, 0, 1, -5.25 });
			Link(map, tetra, "output", slicer, "input");
			Link(map, plane, "output", slicer, "inputVector");
			Func<double[]> intensities = () => ((UnstrGrid)Sphere.Out(slicer, "output")).GetPointAttrs("Intensities").Cast<Scalar>().Select(s => s.Value).ToArray();
			Run(map);
			double[] values = intensities();
			// Changing only the attribute name must make the slicer read the same grid again. The
			// result is the same cut, with every intensity exactly twice the earlier one.
			slicer.ValuesName = "Doubled";
			Run(map);
			Assert.Equal(values.Select(v => 2 * v), intensities());
		}

		[Fact]
		public void SlicedGridSavedByXmlSaverReadsBackConsistent()
		{
			MapModule map = new MapModule();
			VolLoader loader;
			UnstructuredSlicer slicer = (UnstructuredSlicer)map.AddModule("slicer", typeof(UnstructuredSlicer));
			VectorSource plane = (VectorSource)map.AddModule("plane", typeof(VectorSource));
			// This plane is y = 4.5.
			plane.Vect = new VectorND(new double[] { 0, 1, 0, -4.5 });
			XmlSaver saver = (XmlSaver)map.AddModule("saver", typeof(XmlSaver));
			Link(map, Tetra(map, out loader), "output", slicer, "input");
			Link(map, plane, "output", slicer, "inputVector");
			Link(map, slicer, "output", saver, "Input");
			// The XML file goes beside the loader's file, with only the extension changed.
			saver.FileName = Path.ChangeExtension(loader.FileName, ".xml");
			Run(map);

			MapModule back = new MapModule();
			XmlLoader xml = (XmlLoader)back.AddModule("xml", typeof(XmlLoader));
			xml.FileName = saver.FileName;
			// The checker prints whether the loaded data are consistent.
			Link(back, xml, "Output", back.AddModule("check", typeof(DataChecker)), "Input");
			Run(back);
			UnstrGrid saved = (UnstrGrid)Sphere.Out(slicer, "output"), read = (UnstrGrid)Sphere.Out(xml, "Output");
			// The grid read back must be consistent, and it must match the saved slice point by
			// point, intensity by intensity and fan by fan.
			Assert.True(read.CheckConsistence());
			Assert.Equal(saved.Points.Cast<IDataObject>().Select(Sphere.Xyz), read.Points.Cast<IDataObject>().Select(Sphere.Xyz));
			Assert.Equal(saved.GetPointAttrs("Intensities").Cast<Scalar>(), read.GetPointAttrs("Intensities").Cast<Scalar>());
			Assert.Equal(saved.GetCells("TriangleFans").Cast<IDataObject>().Select(Cell), read.GetCells("TriangleFans").Cast<IDataObject>().Select(Cell));
		}
	}
}
