/*
 * Drives the volume loader and the two iso-surface extractors on a synthetic sphere and checks the
 * resulting meshes geometrically. Sphere writes a 12 by 12 by 12 voxel file with its .vif header
 * and reads data from ports. Read flattens a TriangleMesh into points, normals and triangle
 * indexes. AtIso and Check test each point, normal and edge against the voxel values, and Iso
 * turns a percent into the value the extractors use by default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Jaldefen.Bradenor.Extractions;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Elementals;
using Jaldefen.Mve.Numerics;
using Jaldefen.Mve.Strings;
using Jaldefen.Mve.Visualization;
using Xunit;
using static Jaldefen.Mve.Tests.CoreTests;

namespace Jaldefen.Mve.Tests
{
	/// <summary>A 12^3 sphere volume, bright at the centre, written as a .vol/.vif pair.</summary>
	internal static class Sphere
	{
		/// <summary>
		/// Voxels run from 0 to 11 on each axis; C lies halfway between voxels 5 and 6, so the
		/// eight voxels around it are the brightest.
		/// </summary>
		public const int N = 12;
		public const double C = 5.5;

		public static double Value(int bytes, int i, int j, int k)
		{
			double r = Math.Sqrt((i - C) * (i - C) + (j - C) * (j - C) + (k - C) * (k - C));
			// One byte gives 255 minus 40 per unit of distance, floored at 0; two bytes give 4000
			// minus 640 per unit, which is negative far out. Example: voxel (5,5,5) has r ≈ 0.866,
			// giving 220 or 3446; corner (0,0,0) has r ≈ 9.53, giving 0 or -2097.
			return bytes == 1 ? Math.Max(0, Math.Round(255 - 40 * r)) : Math.Round(4000 - 640 * r);
		}

		/// <summary>Writes the .vol at path and its .vif (distortion 1, 1, bytes).</summary>
		public static string Write(string path, int bytes, int resolution = N)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Voxels go out with i fastest and k slowest, as single bytes or as little-endian
			// 16-bit values from BinaryWriter.
			using (BinaryWriter w = new BinaryWriter(File.Create(path)))
				for (int k = 0; k < N; k++)
					for (int j = 0; j < N; j++)
						for (int i = 0; i < N; i++)
							if (bytes == 1) w.Write((byte)Value(1, i, j, k)); else w.Write((short)Value(2, i, j, k));
			// Placeholder 0 is both the bytes per voxel and the Z distortion, and placeholder 1 is
			// the resolution on every axis. The data always hold N cubed voxels, so a resolution
			// above N declares more voxels than the file holds.
			File.WriteAllText(Path.ChangeExtension(path, ".vif"), string.Format(
				"[Main]\n;\nCaption=Sphere\nSource=test\nHeaderSize=0\nBytesPerVoxel={0}\nSigned=yes\nByteOrder=little\n"
				+ "[Resolution]\n;\nX={1}\nY={1}\nZ={1}\n[Correction - position]\n;\nX=1\nY=2\nZ=3\n"
				+ "[Correction - rotation]\n;\nX=0\nY=0\nZ=90\n[Distortion]\n;\nX=1\nY=1\nZ={0}\n", bytes, resolution));
			return path;
		}

		public static string Dir()
		{
			return Path.Combine(Path.GetTempPath(), "MveVol" + Guid.NewGuid().ToString("N"));
		}

		public static VolLoader Loader(MapModule map, int bytes, string file = "sphere.vol")
		{
			VolLoader loader = (VolLoader)map.AddModule("loader", typeof(VolLoader));
			loader.FileName = Write(Path.Combine(Dir(), file), bytes);
			return loader;
		}

		public static IDataObject Out(Module module, string port)
		{
			return module.GetOutPort(port).data;
		}

		/// <summary>The numbers an element writes (Normal3D, Triangle, TriangleFan...).</summary>
		public static double[] Nums(IDataObject data)
		{
			// Wraps what the element writes in one element d and parses the inner text, so this
			// suits only elements that write numbers alone.
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.WriteStartElement("d");
			data.WriteData(writer);
			writer.WriteEndElement();
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(text.ToString());
			return DataIO.Doubles(doc.DocumentElement.InnerText);
		}

		public static double[] Xyz(IDataObject p)
		{
			Point3D point = (Point3D)p;
			return new double[] { point.X, point.Y, point.Z };
		}
	}

	public class ExtractionsTests
	{
		class Mesh
		{
			/// <summary>
			/// P and Normal run in parallel, one entry per mesh point; each T entry holds three
			/// indexes into P.
			/// </summary>
			public List<double[]> P = new List<double[]>(), Normal = new List<double[]>();
			public List<int[]> T = new List<int[]>();
		}

		static Mesh Read(IDataObject data)
		{
			TriangleMesh mesh = (TriangleMesh)data;
			Mesh m = new Mesh();
			foreach (IDataObject p in mesh.Points) m.P.Add(Sphere.Xyz(p));
			foreach (IDataObject n in mesh.GetPointAttrs("Normal3D")) m.Normal.Add(Sphere.Nums(n));
			foreach (IDataObject t in mesh.GetCells("Triangles")) m.T.Add(Sphere.Nums(t).Select(x => (int)x).ToArray());
			return m;
		}

		static double Dot(double[] a, double[] b) { return a[0] * b[0] + a[1] * b[1] + a[2] * b[2]; }
		static double[] Sub(double[] a, double[] b) { return new[] { a[0] - b[0], a[1] - b[1], a[2] - b[2] }; }
		static double[] Cross(double[] a, double[] b) { return new[] { a[1] * b[2] - a[2] * b[1], a[2] * b[0] - a[0] * b[2], a[0] * b[1] - a[1] * b[0] }; }

		/// <summary>True when g lies on a segment between two corners of its grid cell where the voxels interpolate to iso.</summary>
		static bool AtIso(double[] g, int bytes, double iso)
		{
			// The eight corners of the grid cell holding g: bit 0 of c adds 1 to x, bit 1 adds 1
			// to y, bit 2 adds 1 to z. The cast truncates, which equals flooring for the
			// nonnegative coordinates of this volume.
			int[][] cell = Enumerable.Range(0, 8).Select(c => new[] { (int)g[0] + (c & 1), (int)g[1] + (c >> 1 & 1), (int)g[2] + (c >> 2 & 1) }).ToArray();
			foreach (int[] a in cell)
				foreach (int[] b in cell)
				{
					// i is the first axis on which a and b differ, or 0 if they are the same
					// corner; t is the fraction of the way from a to b at which g lies on that
					// axis. Example: g = (2.25, 5, 5), a = (2, 5, 5) and b = (3, 5, 5) give i = 0
					// and t = 0.25.
					int i = Enumerable.Range(0, 3).FirstOrDefault(k => a[k] != b[k]);
					double t = a[i] == b[i] ? 0 : (g[i] - a[i]) / (b[i] - a[i]);
					// The pair counts only if a + t(b - a) equals g on all three axes and the
					// voxel values interpolated at t equal iso.
					if (t >= 0 && t <= 1 && Enumerable.Range(0, 3).All(k => Math.Abs(a[k] + t * (b[k] - a[k]) - g[k]) < 1e-9)
						&& Math.Abs(Sphere.Value(bytes, a[0], a[1], a[2]) * (1 - t) + Sphere.Value(bytes, b[0], b[1], b[2]) * t - iso) < 1e-6)
						return true;
				}
			return false;
		}

		/// <summary>
		/// Checks the mesh of a volume of distortion (1, 1, bytes): each point lies where the voxels of its
		/// cell interpolate to iso, normals are unit and follow the gradient (inwards), every edge is shared
		/// by two triangles (running opposite ways and facing the normals when oriented). Returns the mean radius.
		/// </summary>
		static double Check(Mesh m, int bytes, double iso, bool oriented = true)
		{
			Assert.NotEmpty(m.T);
			double radius = 0;
			for (int n = 0; n < m.P.Count; n++)
			{
				// Mesh z is scaled by the Z distortion, which equals bytes, so z is divided back
				// into grid units.
				double[] g = { m.P[n][0], m.P[n][1], m.P[n][2] / bytes };
				Assert.True(AtIso(g, bytes, iso));
				double[] r = Sub(g, new[] { Sphere.C, Sphere.C, Sphere.C });
				// Since mesh z is grid z times bytes, the z component of the gradient shrinks by
				// the same factor; negated, it points towards the bright centre.
				double[] inward = { -r[0], -r[1], -r[2] / bytes };
				Assert.Equal(1, Math.Sqrt(Dot(m.Normal[n], m.Normal[n])), 6);
				Assert.True(Dot(m.Normal[n], inward) / Math.Sqrt(Dot(inward, inward)) > 0.9);
				// Each point adds its distance divided by the count, so the sum is the mean
				// distance from the centre in grid units.
				radius += Math.Sqrt(Dot(r, r)) / m.P.Count;
			}
			Dictionary<(int, int), int> edges = new Dictionary<(int, int), int>();
			foreach (int[] t in m.T)
			{
				for (int e = 0; e < 3; e++)
				{
					// Oriented keys keep the direction from a to b; otherwise each edge is keyed
					// with its smaller index first.
					int a = t[e], b = t[(e + 1) % 3];
					(int, int) key = oriented ? (a, b) : (Math.Min(a, b), Math.Max(a, b));
					edges[key] = edges.TryGetValue(key, out int c) ? c + 1 : 1;
				}
				// The cross product of the triangle's winding must agree with the normal at its
				// first corner.
				if (oriented)
					Assert.True(Dot(Cross(Sub(m.P[t[1]], m.P[t[0]]), Sub(m.P[t[2]], m.P[t[0]])), m.Normal[t[0]]) > 0);
			}
			// When oriented, the reverse of each directed edge must occur exactly once, and a
			// missing reverse fails the lookup; otherwise each undirected edge must occur exactly
			// twice.
			foreach (KeyValuePair<(int, int), int> e in edges)
				Assert.Equal(oriented ? 1 : 2, oriented ? edges[(e.Key.Item2, e.Key.Item1)] : e.Value);
			return radius;
		}

		static double Iso(VolLoader loader, double percent)
		{
			RegGridND grid = (RegGridND)Sphere.Out(loader, "Out");
			double min = (Scalar)grid.UserTags["Min"], max = (Scalar)grid.UserTags["Max"];
			// A percent of the grid's value range, counted from its minimum. Example: the one-byte
			// sphere ranges from 0 to 220, so 50 percent gives 110; the two-byte one ranges from
			// -2097 to 3446, giving 674.5.
			return min + (max - min) * percent / 100;
		}

		[Theory]
		[InlineData(1, "sphere.vol")]
		[InlineData(2, "Mixed/Sphere.VOL")]
		public void VolLoaderOutputsVoxelsAndVifTags(int bytes, string file)
		{
			MapModule map = new MapModule();
			VolLoader loader = Sphere.Loader(map, bytes, file);
			Run(map);
			RegGridND grid = (RegGridND)Sphere.Out(loader, "Out");
			MveArray values = grid.GetPointAttrs("Values");
			Assert.Equal(new[] { 12, 12, 12 }, values.Lengths);
			Assert.Equal(Sphere.Value(bytes, 3, 7, 9), (double)(Scalar)values[3, 7, 9]);
			Assert.Equal(Sphere.Value(bytes, 0, 0, 0), (double)(Scalar)grid.UserTags["Min"]);
			Assert.Equal(Sphere.Value(bytes, 5, 5, 5), (double)(Scalar)grid.UserTags["Max"]);
			Assert.Equal("Sphere test", (string)(MveString)grid.UserTags["Caption"] + " " + (string)(MveString)grid.UserTags["Source"]);
			// Position, Rotation and Distortion arrive as Point3D tags, with the Z distortion
			// equal to bytes.
			Assert.Equal(new double[] { 1, 2, 3, 0, 0, 90, 1, 1, bytes },
				new[] { "Position", "Rotation", "Distortion" }.SelectMany(tag => Sphere.Xyz((Point3D)grid.UserTags[tag])));
		}

		[Fact]
		public void VolLoaderTakesTheFileNameFromALinkedMveString()
		{
			MapModule map = new MapModule();
			VolLoader loader = Sphere.Loader(map, 1);
			string xml = Path.Combine(Path.GetDirectoryName(loader.FileName), "name.xml");
			using (XmlTextWriter writer = new XmlTextWriter(xml, System.Text.Encoding.UTF8) { Formatting = Formatting.Indented })
				XmlSaver.WriteDataObjectXML(writer, (MveString)loader.FileName);
			// The property now names a missing file, so the run can succeed only by taking the
			// file name from the MveString that the XmlLoader reads.
			loader.FileName = "missing.vol";
			XmlLoader name = (XmlLoader)map.AddModule("name", typeof(XmlLoader));
			name.FileName = xml;
			Link(map, name, "Output", loader, "FileName");
			Run(map);
			Assert.Equal(new[] { 12, 12, 12 }, ((RegGridND)Sphere.Out(loader, "Out")).GetPointAttrs("Values").Lengths);
		}

		[Fact]
		public void VolLoaderClosesItsFiles()
		{
			MapModule map = new MapModule();
			VolLoader loader = Sphere.Loader(map, 1);
			Run(map);
			File.AppendAllText(loader.FileName, "");
			File.AppendAllText(Path.ChangeExtension(loader.FileName, ".vif"), "");
		}

		[Fact]
		public void VolLoaderReportsMissingVifWrongExtensionAndShortData()
		{
			string dir = Sphere.Dir();
			string noVif = Sphere.Write(Path.Combine(dir, "a.vol"), 1);
			File.Delete(Path.ChangeExtension(noVif, ".vif"));
			string raw = Path.Combine(dir, "b.raw");
			File.Copy(noVif, raw);
			// The header declares 13 voxels per axis while the data hold 12 cubed: 1728 of the
			// 2197 needed.
			string tooShort = Sphere.Write(Path.Combine(dir, "c.vol"), 1, 13);
			foreach (var bad in new[] { (noVif, "Vif"), (raw, "format"), (tooShort, "shorter") })
			{
				MapModule map = new MapModule();
				((VolLoader)map.AddModule("loader", typeof(VolLoader))).FileName = bad.Item1;
				MveException e = Assert.Throws<MveException>(() => Run(map));
				Assert.Contains(bad.Item2, e.InnerException.Message);
			}
		}

		[Fact]
		public void MarchingCubesExtractsClosedSphereOnceUntilSomethingChanges()
		{
			MapModule map = new MapModule();
			VolLoader loader = Sphere.Loader(map, 2);
			Module cubes = map.AddModule("cubes", typeof(MarchingCubes));
			Link(map, loader, "Out", cubes, "InRegGridND");
			string printed = ElementalsTests.Printed(map);
			IDataObject mesh = Sphere.Out(cubes, "Out");
			Check(Read(mesh), 2, Iso(loader, 50));
			// The extractor prints its triangle count in a fixed-width line that ends in a bare
			// newline.
			Assert.Contains("Triangles:       " + Read(mesh).T.Count + "\n", printed);
			Run(map);
			Assert.Same(mesh, Sphere.Out(cubes, "Out"));
		}

		[Fact]
		public void MarchingCubesSettingsAndThresholdPortChangeTheSurface()
		{
			MapModule map = new MapModule();
			VolLoader loader = Sphere.Loader(map, 1);
			MarchingCubes cubes = (MarchingCubes)map.AddModule("cubes", typeof(MarchingCubes));
			Link(map, loader, "Out", cubes, "InRegGridND");
			Run(map);
			double r50 = Check(Read(Sphere.Out(cubes, "Out")), 1, Iso(loader, 50));

			cubes.Threshold = 25;
			Run(map);
			Mesh m25 = Read(Sphere.Out(cubes, "Out"));
			// A lower percent moves the surface outwards, away from the bright centre; the mean
			// radius must grow by more than one voxel.
			Assert.True(Check(m25, 1, Iso(loader, 25)) > r50 + 1);

			cubes.Threshold = 60;
			// Here 60 is taken as the voxel value itself rather than as a percent of the range.
			cubes.UseThresholdAsIsoValue = true;
			Run(map);
			Check(Read(Sphere.Out(cubes, "Out")), 1, 60);

			cubes.UseThresholdAsIsoValue = false;
			cubes.LinearInterpolation = false;
			Run(map);
			// Without interpolation each point sits at an edge midpoint, so exactly one of its
			// coordinates has a fraction of one half.
			Assert.All(Read(Sphere.Out(cubes, "Out")).P, p => Assert.Equal(1, p.Count(x => x - Math.Floor(x) == 0.5)));

			cubes.Threshold = 50;
			cubes.LinearInterpolation = true;
			IntegerSource source = (IntegerSource)map.AddModule("threshold", typeof(IntegerSource));
			source.Value = 25;
			Link(map, source, "Integer", cubes, "InThreshold");
			Run(map);
			// The linked port's 25 replaces the Threshold of 50, giving the same points as the
			// earlier run at 25.
			Assert.Equal(m25.P, Read(Sphere.Out(cubes, "Out")).P);
		}

		[Fact]
		public void ExtractionsUseDefaultsForMissingGridTags()
		{
			MapModule map = new MapModule();
			VolLoader loader = Sphere.Loader(map, 1);
			MarchingCubes cubes = (MarchingCubes)map.AddModule("cubes", typeof(MarchingCubes));
			MarchingTetrahedra mt = (MarchingTetrahedra)map.AddModule("mt", typeof(MarchingTetrahedra));
			Link(map, loader, "Out", cubes, "InRegGridND");
			Link(map, loader, "Out", mt, "InRegGridND");
			Run(map);
			RegGridND grid = (RegGridND)Sphere.Out(loader, "Out");
			foreach (string tag in new[] { "Min", "Max", "Distortion" })
				grid.UserTags.Remove(tag);
			cubes.Threshold = mt.Threshold = 50;    // runs them again on the same grid
			Run(map);
			Check(Read(Sphere.Out(cubes, "Out")), 1, 127.5);    // min 0, max 255
			Check(Read(Sphere.Out(mt, "Out")), 1, 127.5, false);
		}

		[Theory]
		[InlineData(5, false)]
		[InlineData(6, true)]
		public void MarchingTetrahedraExtractsSphere(int tetrahedra, bool byPort)
		{
			MapModule map = new MapModule();
			VolLoader loader = Sphere.Loader(map, 1);
			MarchingTetrahedra mt = (MarchingTetrahedra)map.AddModule("mt", typeof(MarchingTetrahedra));
			Link(map, loader, "Out", mt, "InRegGridND");
			if (byPort)
			{
				IntegerSource source = (IntegerSource)map.AddModule("count", typeof(IntegerSource));
				source.Value = tetrahedra;
				Link(map, source, "Integer", mt, "InTetrahedra");
			}
			else
				mt.Tetrahedra = tetrahedra;
			string printed = ElementalsTests.Printed(map);
			Assert.Equal(tetrahedra, mt.Tetrahedra);
			Mesh mesh = Read(Sphere.Out(mt, "Out"));
			Check(mesh, 1, Iso(loader, 50), false);
			Assert.Contains("Triangles:       " + mesh.T.Count + "\n", printed);
		}

		[Fact]
		public void MiscSingleCornerCasesGiveOneTriangleAroundThatCorner()
		{
			// Corner order as the tables are read here: 0 to 3 run round the face at y 0, and 4 to
			// 7 lie above them at y 1.
			int[,] corners = { { 0, 0, 0 }, { 1, 0, 0 }, { 1, 0, 1 }, { 0, 0, 1 }, { 0, 1, 0 }, { 1, 1, 0 }, { 1, 1, 1 }, { 0, 1, 1 } };
			// Edges as corner pairs: 0 to 3 on the lower face, 4 to 7 on the upper face, 8 to 11
			// between the two faces.
			int[][] edges = { new[] { 0, 1 }, new[] { 1, 2 }, new[] { 2, 3 }, new[] { 3, 0 }, new[] { 4, 5 }, new[] { 5, 6 },
				new[] { 6, 7 }, new[] { 7, 4 }, new[] { 0, 4 }, new[] { 1, 5 }, new[] { 2, 6 }, new[] { 3, 7 } };
			Func<int, double[]> corner = c => new double[] { corners[c, 0], corners[c, 1], corners[c, 2] };
			Func<int, double[]> middle = e => corner(edges[e][0]).Zip(corner(edges[e][1]), (a, b) => (a + b) / 2).ToArray();
			// Each corner is tried alone and as the only corner missing from the full set; both
			// cases cut the same three edges.
			for (int c = 0; c < 8; c++)
				foreach (int cubeCase in new[] { 1 << c, 255 ^ (1 << c) })
				{
					int[] around = Enumerable.Range(0, 12).Where(e => edges[e].Contains(c)).ToArray();
					// Example: corner 0 touches edges 0, 3 and 8, so cases 1 and 254 both map to 1
					// + 8 + 256 = 265.
					Assert.Equal(around.Sum(e => 1 << e), Misc.edgeTable[cubeCase]);
					int[] tri = Enumerable.Range(0, 4).Select(i => Misc.triTable[cubeCase, i]).ToArray();
					Assert.Equal(-1, tri[3]);
					Assert.Equal(around, tri.Take(3).OrderBy(e => e));
					double[] normal = Cross(Sub(middle(tri[1]), middle(tri[0])), Sub(middle(tri[2]), middle(tri[0])));
					// the normal points from the corner below the iso value to the ones above it
					Assert.Equal(cubeCase == 1 << c, Dot(normal, Sub(middle(tri[0]), corner(c))) > 0);
				}
		}

		[Fact]
		public void MeshSavedByXmlSaverReadsBackWithXmlLoader()
		{
			MapModule map = new MapModule();
			VolLoader loader = Sphere.Loader(map, 1);
			string file = Path.ChangeExtension(loader.FileName, ".xml");
			Module cubes = map.AddModule("cubes", typeof(MarchingCubes));
			XmlSaver saver = (XmlSaver)map.AddModule("saver", typeof(XmlSaver));
			saver.FileName = file;
			Link(map, loader, "Out", cubes, "InRegGridND");
			Link(map, cubes, "Out", saver, "Input");
			Run(map);

			MapModule back = new MapModule();
			XmlLoader xmlLoader = (XmlLoader)back.AddModule("xml", typeof(XmlLoader));
			xmlLoader.FileName = file;
			Link(back, xmlLoader, "Output", back.AddModule("check", typeof(DataChecker)), "Input");
			Run(back);
			Mesh saved = Read(Sphere.Out(cubes, "Out")), read = Read(Sphere.Out(xmlLoader, "Output"));
			// Points, normals and triangles must match exactly, so the save and load cycle loses
			// no digits.
			Assert.Equal(saved.P, read.P);
			Assert.Equal(saved.Normal, read.Normal);
			Assert.Equal(saved.T, read.T);
		}
	}
}
