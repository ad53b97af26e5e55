using System;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics {
  /// <summary>
  /// This structure represents an integer value.
  /// </summary>
  [DataObject("This structure represents an integer value.")]
  public struct Integer : IDataObject {
    /// <summary>
    /// Value of the integer.
    /// </summary>
    public int Value;
    /// <summary>
    /// Constructor. 
    /// </summary>
    /// <param name="val">Value of the new integer.</param>
    public Integer(int val) {
      Value = val;
    }
    /// <summary>
    /// Performs deserialization of the Integer structure from XmlTextReader.
    /// </summary>
    /// <param name="xmlTextReader">XmlTextReader from which we
    /// are deserializing.</param>
    public void ReadData(XmlTextReader xmlTextReader) {
      Value = int.Parse(xmlTextReader.ReadString().Trim(), Globals.nfi);
    }
    /// <summary>
    /// Performs the serialization of the Integer structure to XmlTextWriter.
    /// </summary>
    /// <param name="xmlTextWriter">XmlTextWriter to which we are serializing.</param>
    public void WriteData(XmlTextWriter xmlTextWriter) {
      xmlTextWriter.WriteString(Value.ToString(Globals.nfi));
    }
    /// <summary>
    /// Performs deep copy of this integer.
    /// </summary>
    /// <returns>Deep copy of this integer.</returns>
    public IDataObject DeepCopy() {
      return new Integer(Value);
    }
    /// <summary>
    /// This function checks consitency of the structure. Always returns true.
    /// </summary>
    /// <returns>Always true</returns>
    public bool CheckConsistence() {
      return true;
    }

    /// <summary>
    /// Returns the names of extra libraries used by this structure.
    /// </summary>
    public string[] LibNames {
      get {
        string[] arr = new string[1];

        arr[0] = Globals.GetLibraryName(GetType());
        return arr;
      }
    }
    /// <summary>
    /// The string representation of the integer.
    /// </summary>
    /// <returns>String representation of the integer.</returns>
    public override string ToString() {
      return "Integer: " + Value;
    }

    /// <summary>
    /// Operator that allows to convert Integer to int.
    /// </summary>
    /// <param name="i">Integer we are converting from.</param>
    /// <returns>Converted integer.</returns>
    public static implicit operator int(Integer i) {
      return i.Value;
    }
    /// <summary>
    /// Operator that allows to convert int to Integer.
    /// </summary>
    /// <param name="i">Int we are converting from.</param>
    /// <returns>Converted integer.</returns>
    public static implicit operator Integer(int i) {
      return new Integer(i);
    }
  }
}
