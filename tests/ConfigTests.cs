/*
 * Checks that editor and core settings persist through a config file. Each test points the config
 * at a fresh temporary file, writes values through one MEConfig, and reads them back through new
 * MEConfig or CoreConfig instances with no explicit save in between. The tests also cover the
 * removal of repeats from lists, per-window named items, and the defaults for a missing or
 * truncated file.
 */
using System;
using System.Drawing;
using System.IO;
using Jaldefen.Mve.Core;
using Jaldefen.Mve.MapEditor;
using Xunit;

namespace Jaldefen.Mve.Tests
{
	public class ConfigTests
	{
		/// <summary>Points the config at an empty file of the tests.</summary>
		internal static string NewConfigFile()
		{
			string file = Path.Combine(Path.GetTempPath(), "mve-config-tests.xml");
			// Deleting first makes every test start without a file, since all tests share this one
			// path.
			File.Delete(file);
			Environment.SetEnvironmentVariable("MVE_CONFIG", file);
			return file;
		}

		[Fact]
		public void SettingsAreReadBackAfterRestart()
		{
			NewConfigFile();
			MEConfig config = new MEConfig();
			config.LastMapDir = "/maps";
			config.HelpDirectories = new string[] { "/help" };
			config.InsertMapIntoHistory("a.xml");
			config.InsertMapIntoHistory("b.xml");
			// Inserting a.xml again moves it behind b.xml instead of adding a second entry, so the
			// history reads b.xml, a.xml.
			config.InsertMapIntoHistory("a.xml");
			MEConfig restarted = new MEConfig();
			Assert.Equal("/maps", restarted.LastMapDir);
			Assert.Equal(new string[] { "/help" }, restarted.HelpDirectories);
			Assert.Equal(new string[] { "b.xml", "a.xml" }, restarted.HistoryOpenedMaps);
		}

		[Fact]
		public void UniqueListsDropRepeats()
		{
			NewConfigFile();
			string[] saved = Globals.LibPaths;
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			try
			{
				MEConfig config = new MEConfig();
				config.OpenFiles = new string[] { "a.xml", "b.xml", "a.xml" };
				config.LibPaths = new string[] { dir, "lib", dir };
				Assert.Equal(new string[] { "a.xml", "b.xml" }, new MEConfig().OpenFiles);
				Assert.Equal(new string[] { dir, "lib" }, new MEConfig().LibPaths);
			}
			finally
			{
				// Restored in finally so that whatever went into this shared static list does not
				// reach other tests, even when an assertion fails.
				Globals.LibPaths = saved;
			}
		}

		[Fact]
		public void NamedItemsRoundTrip()
		{
			NewConfigFile();
			MEConfig config = new MEConfig();
			config.SetWindowDisplay(MEConfig.OUTPUT, false);
			config.SetWindowPosition(MEConfig.OUTPUT, new Point(10, 20));
			config.SetWindowSize(MEConfig.OUTPUT, new Size(300, 200));
			MEConfig restarted = new MEConfig();
			Assert.False(restarted.IsWindowDiplayed(MEConfig.OUTPUT, true));
			Assert.Equal(new Point(10, 20), restarted.GetWindowPosition(MEConfig.OUTPUT, Point.Empty));
			Assert.Equal(new Size(300, 200), restarted.GetWindowSize(MEConfig.OUTPUT, Size.Empty));
		}

		[Fact]
		public void EditorAndCoreSettingsBothSurvive()
		{
			NewConfigFile();
			string[] saved = Globals.LibPaths;
			try
			{
				MEConfig config = new MEConfig();
				config.OpenFiles = new string[] { "a.xml" };
				config.LibPaths = saved;
				config.LastMapDir = "/maps";
				// CoreConfig reads the library paths back from the same file after MEConfig wrote
				// its own settings, so neither kind of setting overwrites the other.
				Assert.Equal(saved, new CoreConfig().LibPaths);
				Assert.Equal(new string[] { "a.xml" }, new MEConfig().OpenFiles);
				Assert.Equal("/maps", new MEConfig().LastMapDir);
			}
			finally
			{
				Globals.LibPaths = saved;
			}
		}

		[Theory]
		[InlineData(null)]
		[InlineData("<configuration><opened-maps>")]
		public void MissingOrUnreadableFileGivesDefaults(string content)
		{
			string file = NewConfigFile();
			if (content != null)
				File.WriteAllText(file, content);
			MEConfig config = new MEConfig();
			Assert.Empty(config.OpenFiles);
			Assert.Empty(config.HistoryOpenedMaps);
			Assert.Equal(".", config.LastMapDir);
			Assert.Equal(new string[] { "./helps", "./mmdoc" }, config.HelpDirectories);
			// The second argument is the value used when nothing is stored, here true.
			Assert.True(config.IsWindowDiplayed(MEConfig.DEBUG, true));
			Assert.Null(new CoreConfig().LibPaths);
		}
	}
}
