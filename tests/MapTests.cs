/*
 * Tests the MapModule model and its Runtime without any forms, using Link, Run, Probe, Junction
 * and Descreaser from CoreTests. Probe's Runs count shows which modules a run executed, and its
 * Veto and CancelOnRun members make it refuse link changes or cancel the runtime. The tests cover
 * an XML save and load of a full map, refused connections, unique names, pull execution,
 * cancelling, level marking, and groups that expose inner ports and restore positions when
 * dissolved.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Elementals;
using Jaldefen.Mve.Numerics;
using Xunit;
using static Jaldefen.Mve.Tests.CoreTests;

namespace Jaldefen.Mve.Tests
{
	public class MapTests
	{
		[Fact]
		public void SavedMapLoadsBackWithEverything()
		{
			MapModule map = new MapModule { NRuns = 3, mapSize = new Size(300, 200) };
			IntegerSource source = (IntegerSource)map.AddModule("source", typeof(IntegerSource));
			source.Value = 9;
			source.Position = new Point(10, 20);
			source.Orientation = 1;
			// One port permutation entry is set so the load must bring it back.
			source.PortPermutations[2] = new System.Collections.Generic.List<int> { 0 };
			Module printer = map.AddModule("printer", typeof(ConsolePrinter));
			Link(map, source, "Integer", printer, "input");
			printer.GetInPort("input").Path.Add(new ControlPoint(new Point(5, 6)));
			map.CreateGroup("group", new[] { "printer" });
			string file = Path.GetTempFileName();
			map.SaveIntoXML(file);

			MapModule loaded = new MapModule();
			loaded.LoadFromXML(file);
			IntegerSource source2 = (IntegerSource)loaded.GetModule("source");
			InPort input = loaded.GetModule("printer").GetInPort("input");
			// Seven values are compared as one array. The module count is 3: source, printer and
			// the group holding the printer.
			Assert.Equal(new object[] { 3, new Size(300, 200), 9, new Point(10, 20), 1, 0, 3 },
				new object[] { loaded.NRuns, loaded.mapSize, source2.Value, source2.Position, source2.Orientation,
					source2.PortPermutations[2][0], loaded.Modules.Count });
			Assert.Same(source2.GetOutPort("Integer"), input.Link);
			Assert.Equal(new Point(5, 6), ((ControlPoint)input.Path[0]).Point);
			Assert.True(loaded.GetModule("printer").IsInGroup);
			// A truncated file must be reported as an MveException.
			File.WriteAllText(file, "<map");
			Assert.Throws<MveException>(() => new MapModule().LoadFromXML(file));
		}

		[Fact]
		public void ConnectionsAreRefusedWithAReason()
		{
			MapModule map = new MapModule();
			Probe a = (Probe)map.AddModule("a", typeof(Probe));
			Probe b = (Probe)map.AddModule("b", typeof(Probe));
			Module scalarUser = map.AddModule("mult", typeof(VectMultScalar));
			Link(map, a, "out", b, "in");
			// A cycle, because a already feeds b.
			Assert.False(map.IsConnectable(b.GetOutPort("out"), a.GetInPort("in")));          // cycle
			Assert.False(map.IsConnectable(a.GetOutPort("out"), b.GetInPort("in")));          // linked input
			Assert.False(map.IsConnectable(a.GetOutPort("out"), a.GetInPort("in")));          // same module
			Assert.False(map.IsConnectable(a.GetOutPort("out"), scalarUser.GetInPort("scalar"))); // type
			// Link throws where IsConnectable refuses, here for the cycle.
			Assert.Throws<MveException>(() => Link(map, b, "out", a, "in"));
			// A vetoing module makes RemoveConnection throw MveConnectException; a vetoing target
			// makes Link throw and leaves its input unlinked.
			b.Veto = true;
			Assert.Throws<MveConnectException>(() => map.RemoveConnection(a.GetOutPort("out"), b.GetInPort("in")));
			Probe c = (Probe)map.AddModule("c", typeof(Probe));
			c.Veto = true;
			Assert.Throws<MveException>(() => Link(map, a, "out", c, "in"));
			Assert.Null(c.GetInPort("in").Link);
		}

		[Fact]
		public void NamesStayUnique()
		{
			MapModule map = new MapModule();
			map.AddModule("a", typeof(Probe));
			map.AddModule("a1", typeof(Probe));
			Assert.Throws<MveException>(() => map.RenameModule("a", "a1"));
			Assert.Throws<MveException>(() => map.RenameModule("a", " "));
			Assert.Throws<MveException>(() => map.AddModule("a", typeof(Probe)));
			// With a and a1 taken, the first free numbered name is a2; with true, a free name such
			// as b comes back unchanged, but a taken one still gets a number.
			Assert.Equal("a2", map.FindNonDupliciteName("a", false));
			Assert.Equal("b", map.FindNonDupliciteName("b", true));
			Assert.Equal("a2", map.FindNonDupliciteName("a", true));
		}

		[Fact]
		public void RunsPullEachNeededModuleOncePerRun()
		{
			MapModule map = new MapModule();
			Probe source = (Probe)map.AddModule("source", typeof(Probe));
			Probe left = (Probe)map.AddModule("left", typeof(Probe));
			Probe right = (Probe)map.AddModule("right", typeof(Probe));
			Probe idle = (Probe)map.AddModule("idle", typeof(Probe));
			Module junction = map.AddModule("junction", Junction);
			Module sink = map.AddModule("sink", typeof(Probe));
			Link(map, source, "out", left, "in");
			Link(map, source, "out", right, "in");
			Link(map, left, "out", junction, "Input 0");
			Link(map, idle, "out", junction, "Input 1");
			Link(map, junction, "Output", sink, "in");
			// Over three runs the source runs once per run although two modules read it, right
			// runs although nothing reads it, and idle, linked only to the junction's second
			// input, never runs.
			Run(map, 3);
			Assert.Equal(new[] { 3, 3, 3, 0 }, new[] { source.Runs, left.Runs, right.Runs, idle.Runs });

			Runtime parallel = new Runtime { Map = map, PerformParallelUpdates = true };
			parallel.Execute(1);
			// A parallel run must give the same counts, one more each.
			Assert.Equal(new[] { 4, 4, 4, 0 }, new[] { source.Runs, left.Runs, right.Runs, idle.Runs });
		}

		[Fact]
		public void CancelStopsBetweenModules()
		{
			MapModule map = new MapModule();
			Probe first = (Probe)map.AddModule("first", typeof(Probe));
			Probe second = (Probe)map.AddModule("second", typeof(Probe));
			Link(map, first, "out", second, "in");
			Runtime runtime = new Runtime { Map = map };
			// The first probe cancels the runtime while it runs, so of five runs asked for, it
			// runs once and second never does.
			first.CancelOnRun = runtime;
			runtime.Execute(5);
			Assert.Equal(new[] { 1, 0 }, new[] { first.Runs, second.Runs });

			// a stop while a module pulls its input does not mark that module Failed
			Module lower = map.AddModule("lower", Descreaser);
			map.RemoveConnection(first.GetOutPort("out"), second.GetInPort("in"));
			Link(map, first, "out", lower, "Input");
			Link(map, lower, "Output", second, "in");
			first.CancelOnRun = null;
			ModuleState state = ModuleState.Ready;
			// Cancelling as soon as lower enters Running stops the run while lower is pulling its
			// input, and its last state must be Ready.
			lower.StateChanged += (s, newState) =>
			{
				state = newState;
				if (newState == ModuleState.Running)
					runtime.CancelExecute(false);
			};
			runtime.Execute(1);
			Assert.Equal(ModuleState.Ready, state);
		}

		[Fact]
		public void LevelsFollowAutoUpdateInputs()
		{
			MapModule map = new MapModule();
			Module source = map.AddModule("source", typeof(IntegerSource));
			Module printer = map.AddModule("printer", typeof(ConsolePrinter));
			Module lower = map.AddModule("lower", Descreaser);
			Module printer2 = map.AddModule("printer2", typeof(ConsolePrinter));
			Link(map, source, "Integer", printer, "input");
			Link(map, source, "Integer", lower, "Input");
			Link(map, lower, "Output", printer2, "input");
			new Runtime { Map = map }.MarkModulesLvl();
			// Source and lower are both at level 0 although lower is fed by source; each printer
			// is one level above its feeder.
			Assert.Equal(new[] { 0, 1, 0, 1 }, new[] { source.MapLvl, printer.MapLvl, lower.MapLvl, printer2.MapLvl });
		}

		[Fact]
		public void GroupExposesTheInnerPortsLinkedOutside()
		{
			MapModule map = new MapModule();
			Probe a = (Probe)map.AddModule("a", typeof(Probe));
			Probe b = (Probe)map.AddModule("b", typeof(Probe));
			Probe c = (Probe)map.AddModule("c", typeof(Probe));
			Link(map, a, "out", b, "in");
			Link(map, b, "out", c, "in");
			a.Position = new Point(40, 60);
			b.Position = new Point(260, 60);
			ModuleGroup group = map.CreateGroup("g", new[] { "a", "b" });
			// The group exposes a's input and b's output, but not b's input, whose link stays
			// inside the group.
			Assert.Equal(new object[] { a.GetInPort("in") }, new ArrayList(group.InPorts).ToArray());
			Assert.Equal(new object[] { b.GetOutPort("out") }, new ArrayList(group.OutPorts).ToArray());
			Assert.True(group.ContainsInPort(a.GetInPort("in")));
			Assert.False(group.ContainsInPort(b.GetInPort("in")));
			// Running through the group still reaches c once.
			Run(map);
			Assert.Equal(1, c.Runs);
			// Dissolving moves each member by the group's offset: a goes from (40, 60) to the
			// group's (440, 260), and b keeps its 220 pixels to the right at (660, 260).
			group.Position = new Point(440, 260);
			map.DisposeGroup("g");
			Assert.Equal(new[] { new Point(440, 260), new Point(660, 260) }, new[] { a.Position, b.Position });
			Assert.False(a.IsInGroup);
			Assert.Null(map.GetModule("g"));
		}
	}
}
