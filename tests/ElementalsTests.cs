/*
 * Runs the elemental modules in small maps and checks their console output, XML save and load,
 * error reports and port rebuilding. Printed captures what one run writes to the console. Loader
 * configures an XmlLoader the way its setup panel does. Feed pushes any given object into a map,
 * so DataChecker can be handed inconsistent data.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Elementals;
using Jaldefen.Mve.Numerics;
using Xunit;
using static Jaldefen.Mve.Tests.CoreTests;

namespace Jaldefen.Mve.Tests
{
	/// <summary>A module of the tests only: outputs the object it is given.</summary>
	public class Feed : Module
	{
		/// <summary>
		/// Set by the test before a run; Execute outputs it each time it runs.
		/// </summary>
		public Core.IDataObject Data;

		public Feed()
		{
			AddOutPort("out", typeof(Core.IDataObject));
		}

		public override void Execute()
		{
			SetOutput("out", Data);
		}
	}

	public class ElementalsTests
	{
		/// <summary>Standard output of one run of the map.</summary>
		internal static string Printed(MapModule map)
		{
			// The previous writer is restored in finally, so a run that throws does not leave the
			// console redirected for later tests.
			TextWriter old = Console.Out;
			StringWriter text = new StringWriter();
			Console.SetOut(text);
			try
			{
				Run(map);
			}
			finally
			{
				Console.SetOut(old);
			}
			return text.ToString();
		}

		/// <summary>An XmlLoader whose file is named in its setup panel.</summary>
		static Module Loader(MapModule map, string name, string file)
		{
			// InvokeSetup returns the setup panel; every TextBox in it gets the file name, and the
			// test requires OnOkClick to accept it.
			XmlLoaderSetup setup = (XmlLoaderSetup)map.AddModule(name, typeof(XmlLoader)).InvokeSetup();
			foreach (Control control in setup.Controls)
				if (control is TextBox)
					control.Text = file;
			Assert.True(setup.OnOkClick());
			return map.GetModule(name);
		}

		[Fact]
		public void ConsolePrinterPrintsNameAndData()
		{
			MapModule map = new MapModule();
			IntegerSource integer = (IntegerSource)map.AddModule("integer", typeof(IntegerSource));
			integer.Value = 7;
			VectorSource vector = (VectorSource)map.AddModule("vector", typeof(VectorSource));
			vector.vect = new VectorND(new double[] { 1.5, 2 });
			Link(map, integer, "Integer", map.AddModule("p1", typeof(ConsolePrinter)), "input");
			Link(map, vector, "output", map.AddModule("p2", typeof(ConsolePrinter)), "input");
			string printed = Printed(map);
			// ConsolePrinter writes the module name and a colon, then a CRLF, then the data type
			// and value; a VectorND prints as [1.5; 2].
			Assert.Contains("p1: \r\nInteger: 7", printed);
			Assert.Contains("p2: \r\nVectorND: [1.5; 2]", printed);
		}

		[Fact]
		public void DataCheckerTellsConsistentFromInconsistentData()
		{
			MapModule map = new MapModule();
			Matrix matrix = new Matrix(1, 1);
			// One NaN entry is enough for the matrix to report itself inconsistent.
			matrix[0, 0] = double.NaN;
			Feed good = (Feed)map.AddModule("good", typeof(Feed));
			Feed bad = (Feed)map.AddModule("bad", typeof(Feed));
			good.Data = new Integer(1);
			bad.Data = matrix;
			Link(map, good, "out", map.AddModule("c1", typeof(DataChecker)), "Input");
			Link(map, bad, "out", map.AddModule("c2", typeof(DataChecker)), "Input");
			string printed = Printed(map);
			Assert.Contains("c1: Data are consistent.", printed);
			Assert.Contains("c2: Data are inconsistent.", printed);
		}

		[Fact]
		public void XmlSaverAndXmlLoaderRoundTripData()
		{
			// Path.GetTempFileName creates each file empty, so the savers and the map save write
			// over files that already exist.
			string intFile = Path.GetTempFileName(), vectorFile = Path.GetTempFileName(), mapFile = Path.GetTempFileName();
			MapModule map = new MapModule();
			IntegerSource integer = (IntegerSource)map.AddModule("integer", typeof(IntegerSource));
			integer.Value = 7;
			VectorSource vector = (VectorSource)map.AddModule("vector", typeof(VectorSource));
			vector.vect = new VectorND(new double[] { 1.5, 2 });
			XmlSaver intSaver = (XmlSaver)map.AddModule("intSaver", typeof(XmlSaver));
			XmlSaver vectorSaver = (XmlSaver)map.AddModule("vectorSaver", typeof(XmlSaver));
			intSaver.FileName = intFile;
			vectorSaver.FileName = vectorFile;
			Link(map, integer, "Integer", intSaver, "Input");
			Link(map, vector, "output", vectorSaver, "Input");
			Link(map, intSaver, "Output", map.AddModule("printer", typeof(ConsolePrinter)), "input");
			// The saver passes its input on through Output, so the printer sees the integer that
			// was saved.
			Assert.Contains("printer: \r\nInteger: 7", Printed(map));

			MapModule loading = new MapModule();
			Module intLoader = Loader(loading, "intLoader", intFile);
			// The loader's output type follows the file as soon as setup accepts it, before any
			// run.
			Assert.Equal(typeof(Integer), intLoader.GetOutPort("Output").PortType);
			Link(loading, intLoader, "Output", loading.AddModule("p1", typeof(ConsolePrinter)), "input");
			Link(loading, Loader(loading, "vectorLoader", vectorFile), "Output", loading.AddModule("p2", typeof(ConsolePrinter)), "input");
			// The loading map is saved together with its loaders' file names and loaded into a new
			// map, which must print the same data as the original.
			loading.SaveIntoXML(mapFile);
			MapModule restored = new MapModule();
			restored.LoadFromXML(mapFile);
			foreach (MapModule loader in new[] { loading, restored })
			{
				string printed = Printed(loader);
				Assert.Contains("p1: \r\nInteger: 7", printed);
				Assert.Contains("p2: \r\nVectorND: [1.5; 2]", printed);
			}

			File.Delete(intFile);
			Run(map);
			// The saver wrote the file in the first run; with the same data and file name the next
			// run writes nothing, so the deleted file stays gone.
			Assert.False(File.Exists(intFile));    // unchanged data are not written again
			intSaver.FileName = mapFile;
			Run(map);
			Assert.Contains("Integer", File.ReadAllText(mapFile));    // but are to a new file name
			File.Delete(vectorFile);
			File.Delete(mapFile);
		}

		[Fact]
		public void XmlSaverReportsAFileItCannotOpen()
		{
			MapModule map = new MapModule();
			XmlSaver saver = (XmlSaver)map.AddModule("saver", typeof(XmlSaver));
			// A directory that does not exist makes the saver fail when it opens the file during
			// the run.
			saver.FileName = "/no/such/dir/out.xml";
			Link(map, map.AddModule("integer", typeof(IntegerSource)), "Integer", saver, "Input");
			Assert.Contains("Cannot open file /no/such/dir/out.xml.", Assert.Throws<MveException>(() => Run(map)).Message);
		}

		[Theory]
		[InlineData(null)]
		[InlineData("<dataobject><libraries count='1'><lib>Numerics.dll</lib></libraries></dataobject>")]
		[InlineData("<dataobject><libraries")]
		public void XmlLoaderReportsAMissingOrCorruptFile(string content)
		{
			// The three contents are: no file at all, a file that lists a library but holds no
			// data, and XML cut off in the middle.
			string file = Path.Combine(Path.GetTempPath(), "mve-missing.xml");
			File.Delete(file);
			if (content != null)
				File.WriteAllText(file, content);
			MapModule map = new MapModule();
			XmlLoader loader = (XmlLoader)map.AddModule("loader", typeof(XmlLoader));
			// Setting FileName throws at once, and the run below fails again, so a bad file is
			// reported both when it is chosen and when the map runs.
			Assert.Throws<MveException>(() => loader.FileName = file);
			Link(map, loader, "Output", map.AddModule("printer", typeof(ConsolePrinter)), "input");
			Assert.Throws<MveException>(() => Run(map));
		}

		[Fact]
		public void GenericJunctionRunsTheControlledBranchAndRebuildsOutput()
		{
			MapModule map = new MapModule();
			Probe first = (Probe)map.AddModule("first", typeof(Probe));
			Probe second = (Probe)map.AddModule("second", typeof(Probe));
			Probe sink = (Probe)map.AddModule("sink", typeof(Probe));
			Module junction = map.AddModule("junction", Junction);
			IntegerSource control = (IntegerSource)map.AddModule("control", typeof(IntegerSource));
			control.Value = 1;
			Link(map, control, "Integer", junction, "Control");
			Assert.Null(junction.GetOutPort("Output"));    // Control alone makes no Output
			Link(map, first, "out", junction, "Input 0");
			Link(map, second, "out", junction, "Input 1");
			Link(map, junction, "Output", sink, "in");
			Run(map);
			// Control 1 selects Input 1: second and sink run once, and first never runs, because
			// the junction runs only the branch it forwards.
			Assert.Equal(new[] { 0, 1, 1 }, new[] { first.Runs, second.Runs, sink.Runs });

			map.RemoveConnection(first.GetOutPort("out"), junction.GetInPort("Input 0"));
			// Output stays while any input is still linked. It goes once the last input is
			// unlinked, and Input 0 then falls back to the general IDataObject type.
			Assert.NotNull(junction.GetOutPort("Output"));
			map.RemoveConnection(second.GetOutPort("out"), junction.GetInPort("Input 1"));
			Assert.Null(junction.GetOutPort("Output"));
			Assert.Equal(typeof(Core.IDataObject), junction.GetInPort("Input 0").PortType);
			// Relinked in reverse order; the run after this again reaches only second and sink.
			Link(map, second, "out", junction, "Input 1");
			Link(map, first, "out", junction, "Input 0");
			Link(map, junction, "Output", sink, "in");
			Run(map);
			Assert.Equal(new[] { 0, 2, 2 }, new[] { first.Runs, second.Runs, sink.Runs });

			// Both branches now mark their output unchanged, so any change the sink sees comes
			// from the junction switching to Input 0.
			first.Unchanged = second.Unchanged = true;
			control.Value = 0;
			Run(map);
			Assert.False(sink.SawSame);    // a switch of input changes Output
			Run(map);
			Assert.True(sink.SawSame);

			map.RemoveConnection(second.GetOutPort("out"), junction.GetInPort("Input 1"));
			map.RemoveConnection(first.GetOutPort("out"), junction.GetInPort("Input 0"));
			Assert.Null(junction.GetOutPort("Output"));    // freed in the other order, too
		}

		[Fact]
		public void DummyLevelDescreaserForwardsAndFollowsItsInput()
		{
			MapModule map = new MapModule();
			IntegerSource integer = (IntegerSource)map.AddModule("integer", typeof(IntegerSource));
			integer.Value = 5;
			Module lower = map.AddModule("lower", Descreaser);
			Link(map, integer, "Integer", lower, "Input");
			Link(map, lower, "Output", map.AddModule("printer", typeof(ConsolePrinter)), "input");
			// The descreaser forwards the integer as it is to its Output.
			Assert.Contains("printer: \r\nInteger: 5", Printed(map));
			map.RemoveConnection(integer.GetOutPort("Integer"), lower.GetInPort("Input"));
			// Output exists only while Input is linked; on relinking it takes the type of the
			// linked output, Integer here.
			Assert.Null(lower.GetOutPort("Output"));
			Link(map, integer, "Integer", lower, "Input");
			Assert.Equal(typeof(Integer), lower.GetOutPort("Output").PortType);
		}
	}
}
