using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

namespace Jaldefen.Mve.Core
{
	/// <summary>Runs a map: each run pulls the modules whose outputs feed nothing.</summary>
	public class Runtime
	{
		private volatile bool cancel;
		private volatile bool aborted;

		public MapModule Map { get; set; }
		/// <summary>Prints each module's running time on standard output.</summary>
		public bool DisplayModuleRunningTime { get; set; }
		/// <summary>Updates a module's upstream branches on parallel threads.</summary>
		public bool PerformParallelUpdates { get; set; }
		/// <summary>Raises the experiment number of the log at each map run.</summary>
		public bool AutoExperimentIncrement { get; set; }
		/// <summary>True when the last run was aborted by CancelExecute(true).</summary>
		public bool Aborted { get { return aborted; } }

		/// <summary>Makes nRuns runs of the map.</summary>
		public void Execute(int nRuns)
		{
			cancel = false;
			aborted = false;
			if (AutoExperimentIncrement)
				Globals.Experiment++;
			for (int run = 0; run < nRuns && !cancel; run++)
			{
				ArrayList sinks = new ArrayList();
				foreach (Module module in Map.Modules)
					if (!module.isGroup && IsSink(module))
						sinks.Add(module);
				RunContext context = new RunContext(this);
				try
				{
					context.UpdateAll(sinks);
				}
				catch (OperationCanceledException)
				{
					return;
				}
			}
		}

		private static bool IsSink(Module module)
		{
			foreach (OutPort port in module.OutPorts)
				if (port.links.Count > 0)
					return false;
			return true;
		}

		/// <summary>Stops the run between modules; hard also marks it aborted.</summary>
		public void CancelExecute(bool hard)
		{
			cancel = true;
			if (hard)
				aborted = true;
		}

		/// <summary>
		/// MapLvl: 0 without a linked autoUpdate input, else 1 + the highest level of the modules
		/// linked to the autoUpdate inputs.
		/// </summary>
		public void MarkModulesLvl()
		{
			Hashtable levels = new Hashtable();
			foreach (Module module in Map.Modules)
				module.MapLvl = Level(module, levels);
		}

		private static int Level(Module module, Hashtable levels)
		{
			if (levels.Contains(module))
				return (int)levels[module];
			int level = 0;
			if (module.isGroup)
			{
				foreach (Module inner in ((ModuleGroup)module).Modules)
					level = Math.Max(level, Level(inner, levels));
			}
			else
				foreach (InPort port in module.InPorts)
					if (port.AutoUpdate && port.Link != null)
						level = Math.Max(level, 1 + Level(port.Link.Owner, levels));
			levels[module] = level;
			return level;
		}

		/// <summary>Executes one module within a run.</summary>
		internal void ExecuteModule(Module module, RunContext context)
		{
			if (cancel)
				throw new OperationCanceledException();
			if (Globals.DebugLevels[2] != 0)
				foreach (InPort port in module.InPorts)
					if (port.Link != null)
						Globals.Write(2, module.Name + ": " + port.Name
							+ (module.IsDataSame(port.Name) ? " unchanged" : " changed"));
			Globals.Write(1, module.Name + ": start");
			module.OnStateChanged(ModuleState.Running);
			module.context = context;
			Stopwatch watch = Stopwatch.StartNew();
			try
			{
				module.RunExecute();
			}
			catch (Exception e)
			{
				module.OnStateChanged(e is OperationCanceledException ? ModuleState.Ready : ModuleState.Failed);
				MveException mve = e as MveException;
				if (!Globals.CatchExceptions || e is ThreadAbortException || e is OperationCanceledException
					|| (mve != null && mve.Module != null && mve.Module != module))
					throw;
				throw new MveException(module, module.Name + ": " + e.Message, e);
			}
			finally
			{
				module.context = null;
			}
			watch.Stop();
			module.OnStateChanged(ModuleState.Finished);
			Globals.Write(1, module.Name + ": end");
			if (DisplayModuleRunningTime)
				Console.WriteLine(module.Name + ": " + watch.ElapsedMilliseconds + " ms");
		}
	}

	/// <summary>One run: remembers which modules were updated, so each runs at most once.</summary>
	internal class RunContext
	{
		private Runtime runtime;
		private Hashtable done = new Hashtable();

		internal RunContext(Runtime runtime)
		{
			this.runtime = runtime;
		}

		/// <summary>Updates the modules, on parallel threads when the runtime says so.</summary>
		internal void UpdateAll(IList modules)
		{
			if (!runtime.PerformParallelUpdates || modules.Count < 2)
			{
				foreach (Module module in modules)
					Update(module);
				return;
			}
			Exception error = null;
			ArrayList threads = new ArrayList();
			foreach (Module module in modules)
			{
				Module m = module;
				Thread thread = new Thread(delegate ()
				{
					try { Update(m); }
					catch (Exception e) { lock (threads) if (error == null) error = e; }
				});
				threads.Add(thread);
				thread.Start();
			}
			foreach (Thread thread in threads)
				thread.Join();
			if (error != null)
				throw error;
		}

		/// <summary>Updates the upstream modules of the autoUpdate inputs, then executes the module.</summary>
		internal void Update(Module module)
		{
			ManualResetEvent finished;
			lock (done)
			{
				finished = (ManualResetEvent)done[module];
				if (finished == null)
					done[module] = new ManualResetEvent(false);
			}
			if (finished != null)
			{
				finished.WaitOne();
				return;
			}
			try
			{
				ArrayList upstream = new ArrayList();
				foreach (InPort port in module.InPorts)
					if (port.AutoUpdate && port.Link != null && !upstream.Contains(port.Link.Owner))
						upstream.Add(port.Link.Owner);
				UpdateAll(upstream);
				runtime.ExecuteModule(module, this);
			}
			finally
			{
				((ManualResetEvent)done[module]).Set();
			}
		}
	}
}
