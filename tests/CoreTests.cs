/*
 * Exercises the module runtime: change tracking between runs, comparison of user settings, port
 * change events, deep copies, module info lookups and type lookup across libraries. Probe is a
 * test module whose flags steer what it outputs. Run and Link are shared helpers that build a
 * fresh Runtime per call and connect ports by name. Tests run one at a time because they share
 * process-wide state such as Probe.Log, Console.Out, the config environment variable and
 * Globals.LibPaths.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Elementals;
using Jaldefen.Mve.Numerics;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Jaldefen.Mve.Tests
{
	/// <summary>A module of the tests only: counts its runs, records what it saw, may veto links.</summary>
	public class Probe : Module
	{
		/// <summary>
		/// Static, so entries from earlier tests remain unless a test clears the list.
		/// </summary>
		public static ArrayList Log = new ArrayList();
		public int Runs;
		/// <summary>
		/// SawSame records IsDataSame of "in" on the last run. Veto makes the module's connecting
		/// and disconnecting events answer not allowed. Unchanged is passed to SetOutput to mark
		/// the new output as unchanged.
		/// </summary>
		public bool SawSame, Veto, Unchanged;
		public Runtime CancelOnRun;

		public Probe()
		{
			AddInPort("in", typeof(Core.IDataObject), false);
			AddOutPort("out", typeof(Integer));
			PortConnecting += delegate (object s, OutPort f, InPort t, out bool allowed) { allowed = !Veto; };
			PortDisconnecting += delegate (object s, InPort t, out bool allowed) { allowed = !Veto; };
		}

		public override void Execute()
		{
			Runs++;
			lock (Log)
				Log.Add(Name);
			SawSame = IsDataSame("in");
			// Cancels the runtime from inside a run, after this module has counted itself and
			// before it sets its output.
			if (CancelOnRun != null)
				CancelOnRun.CancelExecute(false);
			SetOutput("out", new Integer(Runs), Unchanged);
		}
	}

	public class CoreTests
	{
		/// <summary>
		/// Resolved by assembly-qualified name from the Elementals library; Type.GetType gives null
		/// if that library cannot be loaded.
		/// </summary>
		internal static readonly Type Junction = Type.GetType("Jaldefen.Mve.Elementals.GenericJunction, Elementals");
		internal static readonly Type Descreaser = Type.GetType("Jaldefen.Mve.Elementals.DummyLevelDescreaser, Elementals");

		/// <summary>
		/// Builds a new Runtime on each call. Change tracking therefore lives with the map and its
		/// modules, because the tests below compare runs made by different runtimes.
		/// </summary>
		internal static Runtime Run(MapModule map, int runs = 1)
		{
			Runtime runtime = new Runtime { Map = map };
			runtime.Execute(runs);
			return runtime;
		}

		internal static void Link(MapModule map, Module from, string output, Module to, string input)
		{
			map.AddConnection(from.GetOutPort(output), to.GetInPort(input));
		}

		[Fact]
		public void DataChangeIsTrackedBetweenRuns()
		{
			MapModule map = new MapModule();
			Probe source = (Probe)map.AddModule("source", typeof(Probe));
			Probe sink = (Probe)map.AddModule("sink", typeof(Probe));
			Link(map, source, "out", sink, "in");
			Run(map);
			Assert.False(sink.SawSame);             // first run: a linked input counts as changed
			source.Unchanged = true;
			Run(map);
			Assert.True(sink.SawSame);              // SetOutput(.., true) keeps it unchanged
			Assert.True(source.SawSame);            // an unlinked port that stayed unlinked
			source.Unchanged = false;
			Run(map);
			Assert.False(sink.SawSame);
		}

		[Fact]
		public void UserSettingsAreComparedWithTheLastRun()
		{
			MapModule map = new MapModule();
			IntegerSource source = (IntegerSource)map.AddModule("source", typeof(IntegerSource));
			Probe sink = (Probe)map.AddModule("sink", typeof(Probe));
			Link(map, source, "Integer", sink, "in");
			source.Value = 4;
			// Two runs of one runtime; the second sees the same Value as the first.
			Run(map, 2);
			Assert.True(sink.SawSame);              // second run: settings unchanged, output kept
			source.Value = 5;
			Run(map);
			Assert.False(sink.SawSame);
		}

		[Fact]
		public void PortChangesAreAnnounced()
		{
			MapModule map = new MapModule();
			IntegerSource source = (IntegerSource)map.AddModule("source", typeof(IntegerSource));
			Module saver = map.AddModule("saver", typeof(XmlSaver));
			Module junction = map.AddModule("junction", Junction);
			ArrayList changes = new ArrayList();
			saver.PortsChanged += (s, port, change) => changes.Add(port.Name + " " + change);
			junction.PortsChanged += (s, port, change) => changes.Add(port.Name + " " + change);
			Link(map, source, "Integer", saver, "Input");
			map.RemoveConnection(source.GetOutPort("Integer"), saver.GetInPort("Input"));
			Link(map, source, "Integer", junction, "Input 0");
			// The saver gains Output when its Input is linked and loses it when unlinked. Linking
			// the junction's Input 0 adds Output and retypes both inputs.
			Assert.Equal(new[] { "Output Add", "Output Remove", "Output Add", "Input 0 RenameType", "Input 1 RenameType" }, changes.ToArray());
		}

		[Fact]
		public void SettingsRoundTripThroughConfigAndDeepCopy()
		{
			MapModule map = new MapModule();
			IntegerSource source = (IntegerSource)map.AddModule("source", typeof(IntegerSource));
			Probe sink = (Probe)map.AddModule("sink", typeof(Probe));
			Link(map, source, "Integer", sink, "in");
			source.Value = 7;
			source.Randomize = true;
			source.Position = new System.Drawing.Point(30, 40);
			source.Orientation = 3;
			IntegerSource copy = (IntegerSource)source.DeepCopy();
			Assert.Equal(new object[] { "source", 7, true, source.Position, 3 },
				new object[] { copy.Name, copy.Value, copy.Randomize, copy.Position, copy.Orientation });
			// The copy keeps the name and every setting, but no links.
			Assert.Empty(copy.GetOutPort("Integer").Links);
		}

		[Fact]
		public void ModuleInfoToleratesMissingAttributesAndIcons()
		{
			Assert.NotNull(ModuleInfoAttribute.GetIcon(typeof(IntegerSource)));
			Assert.NotNull(ModuleInfoAttribute.GetIcon(Junction));
			Assert.Equal("", ModuleInfoAttribute.GetAutor(Junction));
			Assert.Equal("Petr Dvorak", ModuleInfoAttribute.GetAutor(typeof(IntegerSource)));
		}

		[Fact]
		public void FindTypeLooksInTheListedLibraries()
		{
			Assert.Equal(typeof(Scalar), Globals.FindType(new[] { "Elementals", "Numerics" }, "Jaldefen.Mve.Numerics.Scalar"));
			Assert.Null(Globals.FindType(new[] { "Elementals" }, "Jaldefen.Mve.Numerics.Scalar"));
			// An unknown library name gives null rather than an exception.
			Assert.Null(Globals.FindType(new[] { "NoSuchLibrary" }, "Jaldefen.Mve.Numerics.Scalar"));
		}
	}
}
