using System;

namespace Jaldefen.Mve.Core
{
	/// <summary>An error of a module, a data type or a map operation.</summary>
	public class MveException : Exception
	{
		private Module module;

		public MveException(Module module, string message)
			: base(message)
		{
			this.module = module;
		}

		public MveException(Type type, string message)
			: base(message)
		{
		}

		public MveException(Module module, string message, Exception inner)
			: base(message, inner)
		{
			this.module = module;
		}

		/// <summary>The module that failed, or null.</summary>
		public Module Module { get { return module; } }
	}

	/// <summary>A connection that may not be removed.</summary>
	public class MveConnectException : MveException
	{
		public MveConnectException(Module module, string message)
			: base(module, message)
		{
		}
	}
}
