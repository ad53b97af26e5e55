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
		static readonly string Example = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
			"..", "..", "examples", "integer-printer.xml"));

		/// <summary>A shown editor on an empty config, opening the maps given as its command line.</summary>
		static Editor NewEditor(params string[] maps)
		{
			ConfigTests.NewConfigFile();
			Editor editor = new Editor(maps);
			editor.Show();
			return editor;
		}

		static GMap NewMap(Editor editor)
		{
			GMap map = new GMap(editor);
			map.MdiParent = editor;
			map.Show();
			return map;
		}

		static GConnection Connect(GMap map, GModule from, GModule to)
		{
			return map.AddConnection((GOutPort)from.FindPort(from.Module.GetOutPort("Integer")),
				(GInPort)to.FindPort(to.Module.GetInPort("input")));
		}

		/// <summary>A source at the left and a printer at the right of a new map, linked.</summary>
		static GMap SourceAndPrinter(Editor editor, out GModule source, out GModule printer)
		{
			GMap map = NewMap(editor);
			source = map.AddModule("source", typeof(IntegerSource));
			printer = map.AddModule("printer", typeof(ConsolePrinter));
			printer.Location = new Point(300, 100);
			Connect(map, source, printer);
			return map;
		}

		[Fact]
		public void ExampleMapRunsAsShipped()
		{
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
				Assert.Throws<MveException>(() => Connect(map, source, printer));    // input already linked
				Assert.Single(map.GConnections);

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

				GControlPoint straight = map.AddControlPoint(link, 0, middle);
				Assert.True(link.IsPointOnStraightLine(straight));
				GControlPoint bent = map.AddControlPoint(link, 1, middle + new Size(0, 100));
				Assert.False(link.IsPointOnStraightLine(bent));
				Assert.Equal(new object[] { straight.ControlPoint, bent.ControlPoint },
					printer.Module.GetInPort("input").Path.ToArray());
				Assert.Equal(1, link.IsSelectedConnection(middle + new Size(0, 50)));   // the bent segment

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
				Assert.Equal(3, map.Controls.Count);
				selection.SelectModule(map.FindModule(pasted));
				selection.DisposeGroup();
				Assert.False(pasted.IsInGroup);

				selection.SelectModule(map.FindModule(pasted));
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
				map.SaveToFile(file);
				map.MapModule.NRuns = 4;
				map.SetMapModified();
				editor.itemSave_Click(map, EventArgs.Empty);
				Assert.False(map.MapModified);
				Assert.Same(map, editor.OpenMap(file));              // an open map is not opened twice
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
	}
}
