/*
 * Tests the Numerics modules and data types: integer and vector sources, scalar multiplication,
 * matrix and vector XML storage, the vector renderer's panel, conversions and WriteData/ReadData
 * round trips. SetUp fills the VectorSource setup form and clicks OK, closing any refusal box from
 * a timer so the test thread does not block. RoundTrip writes an object inside a "data" element
 * and reads it into a new object of the same type.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Elementals;
using Jaldefen.Mve.Numerics;
using Xunit;
using static Jaldefen.Mve.Tests.CoreTests;

namespace Jaldefen.Mve.Tests
{
	public class NumericsTests
	{
		static object Output(Module module, string port)
		{
			// The data a module left on its output port after a run.
			return module.GetOutPort(port).data;
		}

		/// <summary>Types the vector into the source's setup panel and clicks OK; a refusal shows a message box.</summary>
		static void SetUp(VectorSource source, string type, string values, bool accepted)
		{
			VectorSourceSetup setup = (VectorSourceSetup)source.InvokeSetup();
			((ComboBox)setup.Controls["typeBox"]).SelectedItem = type;
			setup.Controls["valuesBox"].Text = values;
			// An accepted setup must show no box, and a refused one must show one; shown records
			// which happened.
			bool shown = false;
			// a message box runs its own loop on this thread; the timer closes it from there
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
					if (form.GetType().Name == "MessageBoxForm")
					{
						shown = true;
						form.Close();
						return;
					}
			};
			timer.Start();
			Assert.Equal(accepted, setup.OnOkClick());
			// Disposed at once so it cannot close boxes opened later.
			timer.Dispose();
			Assert.Equal(accepted, !shown);
		}

		[Fact]
		public void IntegerSourceGivesItsValueOrSeededRandomNumbers()
		{
			MapModule map = new MapModule();
			IntegerSource source = (IntegerSource)map.AddModule("source", typeof(IntegerSource));
			source.Value = 7;
			Run(map);
			Assert.Equal(new Integer(7), Output(source, "Integer"));

			// With a seed, the source draws from a Random seeded 5 and uses Value as the bound, so
			// the first result equals new Random(5).Next(100).
			source.Randomize = true;
			source.RandomSeed = 5;
			source.Value = 100;
			Random expected = new Random(5);
			Run(map);
			Integer first = (Integer)Output(source, "Integer");
			Assert.Equal(expected.Next(100), first.Value);
			int version = source.GetOutPort("Integer").version;
			Run(map);    // nothing changed: the same number, marked unchanged
			Assert.Equal(first, Output(source, "Integer"));
			Assert.Equal(version, source.GetOutPort("Integer").version);
			source.ForceExecution = true;
			// Two forced runs draw the second and third numbers; expected skips the second and
			// compares the third.
			Run(map, 2);    // forced: a new number on each run
			expected.Next(100);
			Assert.Equal(expected.Next(100), ((Integer)Output(source, "Integer")).Value);
		}

		[Fact]
		public void VectorSourceIsSetThroughItsSetupAndKeptInASavedMap()
		{
			MapModule map = new MapModule();
			VectorSource source = (VectorSource)map.AddModule("source", typeof(VectorSource));
			SetUp(source, "Vector3D", "1 2.5 -3", true);
			Assert.Equal(typeof(Vector3D), source.GetOutPort("output").PortType);
			Run(map);
			Assert.Equal(new Vector3D(1, 2.5, -3), Output(source, "output"));

			// Runs of spaces and 5e-1 are accepted; the two refused setups after it leave that
			// vector in place, so the run still gives 4, 0.5, 6, 7.
			SetUp(source, "VectorND", " 4  5e-1 6 7", true);
			SetUp(source, "VectorND", "4 x", false);        // not a number
			SetUp(source, "Vector2D", "4 5 6", false);     // wrong count
			Run(map);
			Assert.Equal(new double[] { 4, 0.5, 6, 7 }, ((VectorND)Output(source, "output")).Values);

			string file = Path.GetTempFileName();
			map.SaveIntoXML(file);
			MapModule loaded = new MapModule();
			loaded.LoadFromXML(file);
			File.Delete(file);
			VectorSource source2 = (VectorSource)loaded.GetModule("source");
			// The loaded source keeps both the VectorND port type and the four values.
			Assert.Equal(typeof(VectorND), source2.GetOutPort("output").PortType);
			Assert.Equal(new double[] { 4, 0.5, 6, 7 }, ((VectorND)source2.Vect).Values);
		}

		[Fact]
		public void VectMultScalarMultipliesALoadedScalarAndASetVector()
		{
			string file = Path.GetTempFileName();
			// A Scalar 2.5 is written as XmlSaver writes it, so XmlLoader can read it; 2.5 × (2,
			// −4) gives (5, −10).
			XmlTextWriter writer = new XmlTextWriter(file, null) { Formatting = Formatting.Indented };    // as XmlSaver writes
			XmlSaver.WriteDataObjectXML(writer, new Scalar(2.5));
			writer.Close();
			MapModule map = new MapModule();
			XmlLoader loader = (XmlLoader)map.AddModule("loader", typeof(XmlLoader));
			loader.FileName = file;
			VectorSource source = (VectorSource)map.AddModule("source", typeof(VectorSource));
			SetUp(source, "Vector2D", "2 -4", true);
			Module mult = map.AddModule("mult", typeof(VectMultScalar));
			Link(map, loader, "Output", mult, "scalar");
			Link(map, source, "output", mult, "vector");
			Run(map);
			File.Delete(file);
			Assert.Equal(new Vector2D(5, -10), Output(mult, "result"));
		}

		[Fact]
		public void MatrixSavedByXmlSaverLoadsBackWithXmlLoader()
		{
			Matrix matrix = new Matrix(3, 2);
			for (int i = 0; i < 6; i++)
				matrix.Array[i] = i - 2.5;
			string printed;
			Matrix read = (Matrix)VisualizationTests.SaveAndLoad(matrix, out printed);
			Assert.Equal(new[] { 3, 2 }, new[] { read.Width, read.Height });
			Assert.Equal(matrix.Array, read.Array);
		}

		[Fact]
		public void VectorRendererShowsThePanelOfTheVectorItReceives()
		{
			MapModule map = new MapModule();
			VectorSource source = (VectorSource)map.AddModule("source", typeof(VectorSource));
			Module renderer = map.AddModule("renderer", typeof(VectorRenderer));
			// blue pixels expected left of / right of the middle, above / below it
			var cases = new[] {
				new { Vector = (IVector)new Vector2D(3, 4), Left = false, Right = true, Up = true, Down = false },
				new { Vector = (IVector)new Vector3D(0, 0, 5), Left = true, Right = false, Up = false, Down = true },
				new { Vector = (IVector)new VectorND(new double[] { 1, -1, 2, -2, 3 }), Left = true, Right = true, Up = true, Down = true } };
			foreach (var c in cases)
			{
				// Changing the vector's type drops the renderer link, so it is relinked when
				// missing.
				source.Vect = c.Vector;    // a new type drops the link
				if (renderer.GetInPort("Input").Link == null)
					Link(map, source, "output", renderer, "Input");
				Run(map);
				VectorRendererPanel panel = null;
				// Waits at most 200 × 50 ms = 10 s for a visible panel.
				for (int wait = 0; panel == null; wait++)
				{
					Assert.True(wait < 200, "no panel shown");
					Thread.Sleep(50);
					for (int i = 0; i < Application.OpenForms.Count; i++)
						if (Application.OpenForms[i] is VectorRendererPanel && Application.OpenForms[i].Visible)
							panel = (VectorRendererPanel)Application.OpenForms[i];
				}
				Assert.Equal(c.Vector.ToString(), panel.Text);
				Size size = Size.Empty;
				Bitmap bitmap = null;
				// Invoke runs the capture and Close on the thread that owns the panel.
				panel.Invoke((MethodInvoker)delegate
				{
					size = panel.ClientSize;
					bitmap = new Bitmap(size.Width, size.Height);
					panel.DrawToBitmap(bitmap, new Rectangle(Point.Empty, size));
					panel.Close();
				});
				bool left = false, right = false, up = false, down = false;
				for (int x = 0; x < size.Width; x++)
					for (int y = 0; y < size.Height; y++)
					{
						Color p = bitmap.GetPixel(x, y);
						// Blue pixels count only outside a 2-pixel band around the middle; (3, 4)
						// must draw only right of and above it.
						if (p.B > 200 && p.R < 120 && p.G < 160)
						{
							left |= x < size.Width / 2 - 2;
							right |= x > size.Width / 2 + 2;
							up |= y < size.Height / 2 - 2;
							down |= y > size.Height / 2 + 2;
						}
					}
				Assert.Equal(new[] { c.Left, c.Right, c.Up, c.Down }, new[] { left, right, up, down });
			}
		}

		[Fact]
		public void ConversionsAndMagnitudesOfTheNumericTypes()
		{
			// Integer converts both ways with int.
			int i = new Integer(5);
			Integer j = 7;
			Assert.Equal(new[] { 5, 7 }, new[] { i, j.Value });
			VectorND nd = new VectorND(new double[] { 1, 2, 3 });
			// Casting a three-component vector to Vector2D keeps its first two components.
			Assert.Equal(new Vector2D(1, 2), (Vector2D)nd);
			Assert.Equal(new Vector3D(1, 2, 3), (Vector3D)nd);
			Assert.Equal(new double[] { 1, 2, 3 }, ((VectorND)new Vector3D(1, 2, 3)).Values);
			// Abs of (3, −4) is 5, but Length of (1, 2, 3) is its component count, 3.
			Assert.Equal(new double[] { 5, 5, 3 }, new double[] { new Vector2D(3, -4).Abs(), new VectorND(new double[] { 3, 4 }).Abs(), nd.Length });

			TypeConverter converter = TypeDescriptor.GetConverter(typeof(Vector3D));
			Assert.IsType<Vector3DConverter>(converter);
			// The converter joins components with "; ", parses with spaces around each part, and
			// throws FormatException for two parts where three are needed.
			Assert.Equal("1; -2.5; 3", converter.ConvertToInvariantString(new Vector3D(1, -2.5, 3)));
			Assert.Equal(new Vector3D(1, -2.5, 3), converter.ConvertFromInvariantString(" 1;-2.5 ; 3"));
			Assert.Throws<FormatException>(() => converter.ConvertFromInvariantString("1; 2"));
		}

		/// <summary>The object written into a data element and read back into a new object of its type.</summary>
		static Core.IDataObject RoundTrip(Core.IDataObject data)
		{
			StringWriter text = new StringWriter();
			XmlTextWriter writer = new XmlTextWriter(text);
			writer.WriteStartElement("data");
			data.WriteData(writer);
			writer.WriteEndElement();
			XmlTextReader reader = new XmlTextReader(new StringReader(text.ToString()));
			// MoveToContent puts the reader on the data element before ReadData.
			reader.MoveToContent();
			// The true argument also allows a non-public parameterless constructor.
			Core.IDataObject read = (Core.IDataObject)Activator.CreateInstance(data.GetType(), true);
			read.ReadData(reader);
			return read;
		}

		[Fact]
		public void NewDataTypesSurviveWriteAndReadData()
		{
			// The extreme int, 1/3, −1e-300 and 1/7 must come back equal, as must an empty
			// VectorND.
			Assert.Equal(new Integer(int.MinValue), RoundTrip(new Integer(int.MinValue)));
			Assert.Equal(new Vector2D(1.0 / 3, -1e-300), RoundTrip(new Vector2D(1.0 / 3, -1e-300)));
			Assert.Equal(new double[] { 0.1, -2, 1.0 / 7 }, ((VectorND)RoundTrip(new VectorND(new double[] { 0.1, -2, 1.0 / 7 }))).Values);
			Assert.Empty(((VectorND)RoundTrip(new VectorND(new double[0]))).Values);

			double[] values = { 1, 2 };
			VectorND copy = (VectorND)new VectorND(values).DeepCopy();
			// The copy keeps 1 after the array it came from changes, so it does not share that
			// array.
			values[0] = 9;
			Assert.Equal(new double[] { 1, 2 }, copy.Values);
			Assert.Equal(new[] { "Numerics" }, copy.LibNames);
		}
	}
}
