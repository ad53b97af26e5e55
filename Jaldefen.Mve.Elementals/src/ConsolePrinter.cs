/*
 * Prints the object on the port named "input" to standard output, first the module name and then,
 * on the next line, the object's ToString text. The port name is lowercase and must match exactly
 * in GetInput.
 */
using System;
using Jaldefen.Mve.Core;
using Jaldefen.Mve;

namespace Jaldefen.Mve.Elementals
{
	/// <summary>
	/// Module which print to the standard output
	/// </summary>
	[ModuleInfo("Chris Walker","Module prints content of a data structure to the standatd output.",Assemblied="2004-08-26",IconName="Console.ico",Category="Output")]
	[PortInfo("input","Data to be printed.")]
	public class ConsolePrinter : Module
	{
		/// <summary>
		/// with its port
		/// </summary>
		public ConsolePrinter() : base()
		{
			AddInPort("input",typeof(Core.IDataObject));
		}

		/// <summary>
		/// Performs module's action.
		/// </summary>
		public override void Execute() 
		{
			// What appears depends entirely on the data object's ToString; without an override it
			// is only the type name.
			System.Console.WriteLine(this.Name+": \r\n"+GetInput("input").ToString());
		}
	}
}
