using System;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics {
  /// <summary>
  /// This structure represents a 2D vector defined by two elements - X and Y.
  /// </summary>
  [DataObject("This structure represents a 2D vector defined by two elements - X and Y.")]
  public struct Vector2D : IVector, IDataObject {
    private double x;
    /// <summary>
    /// The property returns or sets X element of vector.
    /// </summary>
    public double X {
      get {
        return x;
      }
      set {
        x = value;
      }
    }
    private double y;
    /// <summary>
    /// The property returns or sets Y element of vector.
    /// </summary>
    public double Y {
      get {
        return y;
      }
      set {
        y = value;
      }
    }
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="vx">Value of X element.</param>
    /// <param name="vy">Value of Y element.</param>
    public Vector2D(double vx, double vy) {
      x = vx;
      y = vy;
    }
    /// <summary>
    /// Performs deserialization of the Vector2D structure from XmlTextReader.
    /// </summary>
    /// <param name="xmlTextReader">XmlTextReader from which we
    /// are deserializing.</param>
    public void ReadData(XmlTextReader xmlTextReader) {
      string[] readTokens;

      readTokens = xmlTextReader.ReadString().Trim().Split(' ');
      X = double.Parse(readTokens[0], Globals.nfi);
      Y = double.Parse(readTokens[1], Globals.nfi);
    }
    /// <summary>
    /// Performs the serialization of the Vector2D structure to XmlTextWriter.
    /// </summary>
    /// <param name="xmlTextWriter">XmlTextWriter to which we are serializing.</param>
    public void WriteData(XmlTextWriter xmlTextWriter) {
      xmlTextWriter.WriteString(X.ToString("R", Globals.nfi) + " " + Y.ToString("R", Globals.nfi));
    }
    /// <summary>
    /// Performce deep copy of this Vector2D.
    /// </summary>
    /// <returns>Deep copy of this Vector2D.</returns>
    public IDataObject DeepCopy() {
      return new Vector2D(X, Y);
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
      return System.Math.Sqrt(X * X + Y * Y);
    }
    /// <summary>
    /// Indexer that allows to get/set components of the vector in the same way
    /// as in the array.
    /// </summary>
    public double this[int index] {
      get {
        switch (index) {
          case 0: return X;
          case 1: return Y;
          default:
          throw new System.IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded."); 
        }
      }
      set {
        switch (index) {
          case 0: X = value; break;
          case 1: Y = value; break;
          default:
          throw new System.IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded."); 
        }
      }
    }

    /// <summary>
    /// Returns the maximal dimension of the vector. 
    /// </summary>
    [System.ComponentModel.Browsable(false)]
    public int Length {
      get {
        return 2;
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
      return "Vector2D: [" + X + "; " + Y + "]";
    }
  }

}
