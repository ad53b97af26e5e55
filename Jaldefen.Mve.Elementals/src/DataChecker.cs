/*
 * Calls CheckConsistence on the object arriving at "Input" and prints one console line, prefixed
 * with the module name, saying whether the data are consistent. Details and warnings are expected
 * to have been printed by the object itself, and this line only points to them. The module has no
 * output port, so nothing is passed on.
 */
using System;
using Jaldefen.Mve.Core;
using Jaldefen.Mve;

namespace Jaldefen.Mve.Elementals
{
	/// <summary>
	/// Module which check consistence of data.
	/// </summary>
	[PortInfo("Input","checking data")]
	[ModuleInfo("Chris Walker","Module checks a data consistence by calling of the method CheckConsistenceof data object.",Assemblied="2004-08-26",IconName="Goofy.ico")]
	public class DataChecker : Module
	{
		/// <summary>
		/// with its port
		/// </summary>
		public DataChecker() : base()
		{
			AddInPort("Input",typeof(Core.IDataObject));
		}

		/// <summary>
		/// Performs module's action.
		/// </summary>
		public override void Execute() 
		{
			// true gives the consistent message and false the inconsistent one; exactly one line
			// is printed per run.
			if (GetInput("Input").CheckConsistence())
			{
				System.Console.WriteLine(Name+ ": Data are consistent. Possible warnigs are written above.");
			}
			else
			{
				System.Console.WriteLine(Name+ ": Data are inconsistent. Reason and possible warnigs are written above.");
			}

		}
	}
}
