using System.Xml;

namespace Jaldefen.Mve.Core
{
	/// <summary>
	/// Data that travels between module ports.
	/// </summary>
	public interface IDataObject
	{
		/// <summary>Reads the payload; the reader stands on the data element.</summary>
		void ReadData(XmlTextReader reader);
		/// <summary>Writes the payload inside the data element.</summary>
		void WriteData(XmlTextWriter writer);
		IDataObject DeepCopy();
		/// <summary>Checks the object; details are printed by the object itself.</summary>
		bool CheckConsistence();
		/// <summary>Names of the libraries (without ".dll") the object needs.</summary>
		string[] LibNames { get; }
	}
}
