using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Jaldefen.Mve.Core
{
	/// <summary>Settings and services shared by the whole environment.</summary>
	public static class Globals
	{
		/// <summary>Where the messages of a debug level go.</summary>
		[Flags]
		public enum WriteTarget { Console = 1, Debug = 2, Log = 4 }

		/// <summary>Culture-independent number format.</summary>
		public static NumberFormatInfo nfi = CultureInfo.InvariantCulture.NumberFormat;
		/// <summary>Comparison tolerance.</summary>
		public static double EpsilonDoubleImplicit = 1e-9;

		/// <summary>Targets of debug levels 0..2.</summary>
		public static WriteTarget[] DebugLevels = { WriteTarget.Console, 0, 0 };
		/// <summary>A module's exception stops the run wrapped in MveException; off lets it pass unwrapped.</summary>
		public static bool CatchExceptions = true;
		/// <summary>Lines of the Log target are written to LogFile.</summary>
		public static bool EnableLogging;
		public static string LogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "experiments.log");
		/// <summary>Number of the current experiment, written with each log line.</summary>
		public static int Experiment = 1;

		private static string[] libPaths;

		/// <summary>Module library folders: those stored in the config, else the program's folder.</summary>
		public static string[] LibPaths
		{
			get
			{
				if (libPaths == null)
				{
					string[] stored = new CoreConfig().LibPaths;
					libPaths = stored != null && stored.Length > 0 ? stored
						: new string[] { AppDomain.CurrentDomain.BaseDirectory };
				}
				return libPaths;
			}
			internal set { libPaths = value; }
		}

		/// <summary>Library (assembly) name without ".dll".</summary>
		public static string GetLibraryName(Type type)
		{
			return type.Assembly.GetName().Name;
		}

		/// <summary>
		/// Finds the type among the listed libraries (names without ".dll"), loading a library from
		/// the library paths when it is not loaded yet; null when it is not found.
		/// </summary>
		public static Type FindType(IEnumerable libNames, string typeFullName)
		{
			foreach (string libName in libNames)
			{
				Assembly assembly = null;
				foreach (Assembly loaded in AppDomain.CurrentDomain.GetAssemblies())
					if (loaded.GetName().Name == libName)
						assembly = loaded;
				if (assembly == null)
					foreach (string dir in LibPaths)
						foreach (string ext in new string[] { ".dll", ".exe" })
						{
							string file = Path.Combine(Path.GetFullPath(dir), libName + ext);
							if (assembly == null && File.Exists(file))
								assembly = Assembly.LoadFrom(file);
						}
				Type type = assembly == null ? null : assembly.GetType(typeFullName);
				if (type != null)
					return type;
			}
			return null;
		}

		/// <summary>Writes a message of a debug level to the targets chosen for that level.</summary>
		public static void Write(int level, string text)
		{
			WriteTarget target = DebugLevels[level];
			if ((target & WriteTarget.Console) != 0)
				Console.WriteLine(text);
			if ((target & WriteTarget.Debug) != 0)
				Trace.WriteLine(text);
			if ((target & WriteTarget.Log) != 0 && EnableLogging)
				lock (LogFile)
					File.AppendAllText(LogFile, Experiment + "\t" + text + Environment.NewLine);
		}
	}
}
