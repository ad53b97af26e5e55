using System;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics {
  /// <summary>
  /// This class represents an N-dimensional vector stored in an array.
  /// </summary>
  [DataObject("This class represents an N-dimensional vector stored in an array.")]
  public class VectorND : IVector, IDataObject {
    private double[] values;
    /// <summary>
    /// Returns the array of the vector elements.
    /// </summary>
    public double[] Values {
      get {
        return values;
      }
    }
    /// <summary>
    /// Constructor used when the vector is read from XML.
    /// </summary>
    private VectorND() {
    }
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="vals">Elements of the vector (the array is not copied).</param>
    public VectorND(double[] vals) {
      values = vals;
    }
    /// <summary>
    /// Performs deserialization of the VectorND from XmlTextReader.
    /// </summary>
    /// <param name="xmlTextReader">XmlTextReader from which we
    /// are deserializing.</param>
    public void ReadData(XmlTextReader xmlTextReader) {
      string[] readTokens;

      readTokens = xmlTextReader.ReadString().Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
      values = new double[readTokens.Length];
      for (int i = 0; i < readTokens.Length; i++) {
        values[i] = double.Parse(readTokens[i], Globals.nfi);
      }
    }
    /// <summary>
    /// Performs the serialization of the VectorND to XmlTextWriter.
    /// </summary>
    /// <param name="xmlTextWriter">XmlTextWriter to which we are serializing.</param>
    public void WriteData(XmlTextWriter xmlTextWriter) {
      string strValues = "";
      for (int i = 0; i < values.Length; i++) {
        strValues += values[i].ToString("R", Globals.nfi) + " ";
      }
      xmlTextWriter.WriteString(strValues);
    }
    /// <summary>
    /// Performce deep copy of this VectorND.
    /// </summary>
    /// <returns>Deep copy of this VectorND.</returns>
    public IDataObject DeepCopy() {
      return new VectorND((double[])values.Clone());
    }
    /// <summary>
    /// This function checks consitency of the vector. Always returns true.
    /// </summary>
    /// <returns>Always true.</returns>
    public bool CheckConsistence() {
      return true;
    }

    /// <summary>
    /// Returns the modulus (magnitude).
    /// </summary>
    /// <returns>Resulting magnitude.</returns>
    public double Abs() {
      double sum = 0;
      foreach (double d in values) {
        sum += d * d;
      }
      return System.Math.Sqrt(sum);
    }
    /// <summary>
    /// Indexer that allows to get/set components of the vector in the same way
    /// as in the array.
    /// </summary>
    public double this[int index] {
      get {
        return values[index];
      }
      set {
        values[index] = value;
      }
    }

    /// <summary>
    /// Returns the dimension of the vector. 
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public int Length {
      get {
        return values.Length;
      }
    }
    /// <summary>
    /// Returns the libraries used by this vector.
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public string[] LibNames {
      get {
        string[] arr = new string[1];

        arr[0] = Globals.GetLibraryName(GetType());
        return arr;
      }
    }
    /// <summary>
    /// The string representation of the vector.
    /// </summary>
    /// <returns>String representation of the vector.</returns>
    public override string ToString() {
      return "VectorND: [" + String.Join("; ", values) + "]";
    }

    /// <summary>
    /// Operator that allows to convert VectorND to Vector2D (the first two
    /// elements are copied).
    /// </summary>
    /// <param name="v">N-dimensional vector.</param>
    /// <returns>2D vector.</returns>
    public static explicit operator Vector2D(VectorND v) {
      return new Vector2D(v[0], v[1]);
    }
    /// <summary>
    /// Operator that allows to convert VectorND to Vector3D (the first three
    /// elements are copied).
    /// </summary>
    /// <param name="v">N-dimensional vector.</param>
    /// <returns>3D vector.</returns>
    public static explicit operator Vector3D(VectorND v) {
      return new Vector3D(v[0], v[1], v[2]);
    }
  }

}
