/*
 * Exercises the map editor through its real forms and checks that the underlying MapModule model
 * follows every GUI action. Each test builds a shown editor on a fresh config with NewEditor and
 * adds map windows with NewMap. Most tests then start from the linked pair that SourceAndPrinter
 * builds, and drive GMap, GModule and SelectedGroup before asserting on links, control point
 * paths, groups, names or saved state. Message boxes would block the test thread, so Answer starts
 * a WinForms timer whose ticks run inside the box's own modal loop and set its result. The static
 * answered count only covers boxes seen since the latest Answer call.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.Elementals;
using Jaldefen.Mve.MapEditor;
using Jaldefen.Mve.Numerics;
using Xunit;
using Editor = Jaldefen.Mve.MapEditor.MapEditor;

namespace Jaldefen.Mve.Tests
{
	public class MapEditorTests
	{
		/// <summary>
		/// Two folders up from the test binaries' folder; GetFullPath folds the ".." parts away so
		/// the path can be compared with map.FileName.
		/// </summary>
		static readonly string Example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
			"..", "..", "examples", "integer-printer.xml"));

		/// <summary>A shown editor on an empty config, opening the maps given as its command line.</summary>
		static Editor NewEditor(params string[] maps)
		{
			// The fresh config is made before the editor is constructed, so the editor reads it
			// and not one left by an earlier test.
			ConfigTests.NewConfigFile();
			Editor editor = new Editor(maps);
			editor.Show();
			return editor;
		}

		static GMap NewMap(Editor editor)
		{
			GMap map = new GMap(editor);
			// MdiParent is set before Show so the map opens as a child window of the editor and is
			// listed in editor.MdiChildren.
			map.MdiParent = editor;
			map.Show();
			return map;
		}

		static GConnection Connect(GMap map, GModule from, GModule to)
		{
			// Ports are picked by name, "Integer" out and "input" in, so this works only for
			// modules that have those ports, such as IntegerSource and ConsolePrinter; FindPort
			// maps each model port to its GUI port.
			return map.AddConnection((GOutPort)from.FindPort(from.Module.GetOutPort("Integer")),
				(GInPort)to.FindPort(to.Module.GetInPort("input")));
		}

		/// <summary>A source at the left and a printer at the right of a new map, linked.</summary>
		static GMap SourceAndPrinter(Editor editor, out GModule source, out GModule printer)
		{
			GMap map = NewMap(editor);
			source = map.AddModule("source", typeof(IntegerSource));
			printer = map.AddModule("printer", typeof(ConsolePrinter));
			// The printer sits at (300, 100) so the two modules do not overlap and the link
			// between their pins has a length that control points can be placed on.
			printer.Location = new Point(300, 100);
			Connect(map, source, printer);
			return map;
		}

		/// <summary>
		/// Boxes answered since the latest Answer call; reset there.
		/// </summary>
		static int answered;

		/// <summary>Gives each message box the answer and counts it in answered: a box runs its own
		/// loop on this thread, the timer answers from there.</summary>
		static System.Windows.Forms.Timer Answer(DialogResult answer)
		{
			answered = 0;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
			timer.Tick += delegate
			{
				// Boxes are matched by type name, and a box already holding the answer is skipped
				// so it is not counted twice; at most one box is answered per tick.
				foreach (Form form in Application.OpenForms)
					if (form.GetType().Name == "MessageBoxForm" && form.DialogResult != answer)
					{
						form.DialogResult = answer;
						answered++;
						return;
					}
			};
			timer.Start();
			return timer;
		}

		/// <summary>
		/// Counts nodes with the text at every depth by recursing into each node's children.
		/// </summary>
		static int Count(TreeNodeCollection nodes, string text)
		{
			int count = 0;
			foreach (TreeNode node in nodes)
				count += (node.Text == text ? 1 : 0) + Count(node.Nodes, text);
			return count;
		}

		[Fact]
		public void ExampleMapRunsAsShipped()
		{
			// Console output is captured so the printer's text can be searched, and restored in
			// finally even when an assertion throws.
			TextWriter old = Console.Out;
			StringWriter text = new StringWriter();
			Console.SetOut(text);
			try
			{
				using (Editor editor = NewEditor(Example))
				{
					GMap map = (GMap)editor.MdiChildren[0];
					Assert.Equal(Example, map.FileName);
					map.Start(false, false);
					// The run goes on off this thread; polling until the state leaves MapRunning
					// waits for it to end before the editor is disposed.
					while (map.MapState == GUIState.MapRunning)
						Thread.Sleep(10);
				}
			}
			finally
			{
				Console.SetOut(old);
			}
			Assert.Contains("Integer: 42", text.ToString());
		}

		[Fact]
		public void RemovedModuleTakesItsLinks()
		{
			using (Editor editor = NewEditor())
			{
				GModule source, printer;
				GMap map = SourceAndPrinter(editor, out source, out printer);
				InPort input = printer.Module.GetInPort("input");
				Assert.Same(map.GConnections[0], ((GInPort)printer.FindPort(input)).Link);
				// A second link into an input that already has one is refused, and the GUI keeps
				// exactly one connection.
				Assert.Throws<MveException>(() => Connect(map, source, printer));    // input already linked
				Assert.Single(map.GConnections);

				// Removing the source also drops its link from the GUI and the model, leaves only
				// the printer in the model and marks the map modified.
				map.RemoveModule(source);
				Assert.Empty(map.GConnections);
				Assert.Null(input.Link);
				Assert.Single(map.MapModule.Modules);
				Assert.True(map.MapModified);
			}
		}

		[Fact]
		public void PortPinFollowsTheModuleOrientation()
		{
			using (Editor editor = NewEditor())
			{
				GModule source = NewMap(editor).AddModule("source", typeof(IntegerSource));
				GPort output = source.FindPort(source.Module.GetOutPort("Integer"));
				// At orientation 0 the output pin lies one pixel inside the right edge;
				// orientation 1 moves it to one pixel inside the bottom edge.
				Assert.Equal(source.Right - 1, output.PinOnMap.X);       // east side
				source.Orientation = 1;
				Assert.Equal(source.Bottom - 1, output.PinOnMap.Y);      // south side
			}
		}

		[Fact]
		public void ControlPointsShapeTheConnection()
		{
			using (Editor editor = NewEditor())
			{
				GModule source, printer;
				GMap map = SourceAndPrinter(editor, out source, out printer);
				GConnection link = (GConnection)map.GConnections[0];
				Point from = link.GOutPort.PinOnMap, to = link.GInPort.PinOnMap;
				Point middle = new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2);

				// Index 0 puts a point on the straight line; index 1 puts one 100 pixels below it.
				// The segments are then pin to middle (0), middle to bent (1) and bent to pin (2),
				// so a point 50 pixels below the middle lies on segment 1.
				GControlPoint straight = map.AddControlPoint(link, 0, middle);
				Assert.True(link.IsPointOnStraightLine(straight));
				GControlPoint bent = map.AddControlPoint(link, 1, middle + new Size(0, 100));
				Assert.False(link.IsPointOnStraightLine(bent));
				Assert.Equal(new object[] { straight.ControlPoint, bent.ControlPoint },
					printer.Module.GetInPort("input").Path.ToArray());
				Assert.Equal(1, link.IsSelectedConnection(middle + new Size(0, 50)));   // the bent segment

				// After removal the bent point moves up to index 0 and the model path keeps one
				// point.
				map.RemoveControlPoint(straight);
				Assert.Same(bent, link[0]);
				Assert.Single(printer.Module.GetInPort("input").Path);
			}
		}

		[Fact]
		public void SelectionIsCopiedRotatedGroupedAndCut()
		{
			using (Editor editor = NewEditor())
			{
				GModule source, printer;
				GMap map = SourceAndPrinter(editor, out source, out printer);
				SelectedGroup selection = map.SelectedGroup;
				// Copying and pasting both modules adds source1 and printer1 with their own link,
				// so the map shows two connections.
				selection.MouseSelection(-1, -1, 1000, 1000);        // rubber band around everything
				selection.Paste(selection.Copy());
				MapModule model = map.MapModule;
				Module pasted = model.GetModule("source1");
				Assert.Same(pasted.GetOutPort("Integer"), model.GetModule("printer1").GetInPort("input").Link);
				Assert.Equal(2, map.GConnections.Count);

				selection.Rotate();                                  // the pasted modules are selected
				Assert.Equal(3, pasted.Orientation);
				selection.CreateGroup();
				Assert.True(pasted.IsInGroup);
				// Three controls: the original source and printer, and the group that now shows
				// the two pasted modules.
				Assert.Equal(3, map.Controls.Count);
				selection.SelectModule(map.FindModule(pasted));
				selection.DisposeGroup();
				Assert.False(pasted.IsInGroup);

				selection.SelectModule(map.FindModule(pasted));
				// Cutting source1 takes its link with it, so printer1 keeps no input and only the
				// original connection is left.
				selection.Cut();
				Assert.Null(model.GetModule("source1"));
				Assert.Null(model.GetModule("printer1").GetInPort("input").Link);
				Assert.Single(map.GConnections);
			}
		}

		[Fact]
		public void SavedMapsComeBackAtTheNextStart()
		{
			string file = Path.Combine(Path.GetTempPath(), "mve-editor-test.xml");
			using (Editor editor = NewEditor())
			{
				GModule source, printer;
				GMap map = SourceAndPrinter(editor, out source, out printer);
				// Saving gives the map its file name; NRuns is changed and the map marked modified
				// so the Save menu handler has new state to write, and clearing MapModified shows
				// that it did.
				map.SaveToFile(file);
				map.MapModule.NRuns = 4;
				map.SetMapModified();
				editor.itemSave_Click(map, EventArgs.Empty);
				Assert.False(map.MapModified);
				Assert.Same(map, editor.OpenMap(file));              // an open map is not opened twice
				// The first editor is closed before the second is built; the second, given no
				// maps, reopens the saved file with NRuns 4 and both modules, and keeps the file
				// once in its history.
				editor.Close();
			}
			using (Editor editor = new Editor(new string[0]))
			{
				GMap map = (GMap)editor.MdiChildren[0];
				Assert.Equal(file, map.FileName);
				Assert.Equal(4, map.MapModule.NRuns);
				Assert.Equal(2, map.Controls.Count);
				Assert.Equal(new string[] { file }, editor.MEConfig.HistoryOpenedMaps);
			}
		}

		[Fact]
		public void SelectAllMovesEachModuleOnce()
		{
			using (Editor editor = NewEditor())
			{
				GModule source, printer;
				GMap map = SourceAndPrinter(editor, out source, out printer);
				Point at = source.Location;
				// The source is already selected before SelectAll, so a 10-pixel move that shifts
				// it by exactly 10 shows it was not added twice.
				map.SelectedGroup.SelectModule(source);
				map.SelectedGroup.SelectAll();
				map.SelectedGroup.Move(new Size(10, 0));
				Assert.Equal(at + new Size(10, 0), source.Location);
			}
		}

		[Fact]
		public void PastedGroupKeepsItsInnerGroupAndLinks()
		{
			using (Editor editor = NewEditor())
			using (Answer(DialogResult.OK))                          // an error box would wait forever
			{
				GModule source, printer, feed, sink;
				GMap map = SourceAndPrinter(editor, out source, out printer);
				feed = map.AddModule("feed", typeof(IntegerSource));
				sink = map.AddModule("sink", typeof(ConsolePrinter));
				Connect(map, feed, sink);
				MapModule model = map.MapModule;
				// Printer and sink go into inner, then inner and source into outer, so after
				// ReconstructMap only outer and feed are shown. Pasting everything must rebuild
				// both groups and keep the links that run inside them; the two shown connections
				// are the ones from each feed to its outer group.
				model.CreateGroup("inner", new string[] { "printer", "sink" });
				model.CreateGroup("outer", new string[] { "inner", "source" });
				map.ReconstructMap();                                // outer and feed are shown, linked
				map.SelectedGroup.SelectAll();
				map.SelectedGroup.Paste(map.SelectedGroup.Copy());
				Assert.True(((ModuleGroup)model.GetModule("outer1")).Modules.Contains(model.GetModule("inner1")));
				Assert.Same(model.GetModule("source1").GetOutPort("Integer"), model.GetModule("printer1").GetInPort("input").Link);
				Assert.Same(model.GetModule("feed1").GetOutPort("Integer"), model.GetModule("sink1").GetInPort("input").Link);
				Assert.Equal(2, map.GConnections.Count);
			}
		}

		[Fact]
		public void ClosingARunningMapUnsavedStopsIt()
		{
			using (Editor editor = NewEditor())
			{
				GModule source, printer;
				GMap map = SourceAndPrinter(editor, out source, out printer);
				// The largest run count keeps the map running until closing stops it.
				map.MapModule.NRuns = int.MaxValue;
				map.Start(false, false);
				using (Answer(DialogResult.No))
				{
					map.Close();
					// Waits at most 300 × 10 ms = 3 s for the run to stop.
					for (int i = 0; i < 300 && map.MapState == GUIState.MapRunning; i++)
						Thread.Sleep(10);
					Application.DoEvents();                          // shows an error the run posted
				}
				Assert.Equal(GUIState.MapIdle, map.MapState);
				// DoEvents would let an error box posted by the run open and be answered, so a
				// count of 1 shows that only the save prompt came up.
				Assert.Equal(1, answered);                           // the save prompt alone
			}
		}

		[Fact]
		public void ModuleViewListsEachPortTypeAndSkipsABrokenLibrary()
		{
			// B.dll derives from class A of A.dll, but the A.dll of its folder has no class A
			string lib = Path.Combine(Path.GetTempPath(), "mve-broken-lib"), a = Path.Combine(lib + "-old", "A.dll");
			// A.dll with class A is built in the -old folder first so that B.dll can be compiled
			// against it; the lib folder then gets its own A.dll holding only class C.
			Directory.CreateDirectory(lib);
			Directory.CreateDirectory(lib + "-old");
			Microsoft.CSharp.CSharpCodeProvider compiler = new Microsoft.CSharp.CSharpCodeProvider();
			compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new string[0], a), "public class A {}");
			compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new string[] { a }, Path.Combine(lib, "B.dll")), "public class B : A {}");
			compiler.CompileAssemblyFromSource(new System.CodeDom.Compiler.CompilerParameters(new string[0], Path.Combine(lib, "A.dll")), "public class C {}");
			ConfigTests.NewConfigFile();
			// The library paths are kept and put back in finally so the broken folder does not
			// reach later tests.
			string[] saved = Globals.LibPaths;
			try
			{
				// The test binaries' folder supplies the real modules, and the broken folder must
				// be skipped without stopping the editor.
				new MEConfig().LibPaths = new string[] { AppDomain.CurrentDomain.BaseDirectory, lib };
				using (Editor editor = new Editor(new string[0]))
				{
					TreeView inputs = (TreeView)editor.ModuleView.Controls.Find("treeViewInport", true)[0];
					Assert.Equal(2, Count(inputs.Nodes, "GenericJunction"));    // under IDataObject and Integer
				}
			}
			finally
			{
				Globals.LibPaths = saved;
			}
		}

		[Fact]
		public void MemoryViewKeepsAtLeastOneSample()
		{
			using (MemoryView view = new MemoryView())
			{
				view.Show();
				NumericUpDown count = (NumericUpDown)view.Controls["nmSampleCount"];
				// One is the lowest sample count: stepping down from 1 must leave 1.
				count.Value = 1;
				count.DownButton();
				Assert.Equal(1, count.Value);
			}
		}
	}
}
