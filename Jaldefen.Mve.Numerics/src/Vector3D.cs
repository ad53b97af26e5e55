using System;
using System.Xml;
using System.ComponentModel;
using System.Globalization;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics {
  /// <summary>
  /// This structure represents a 3D vector defined by three elements - X, Y 
  /// and Z.
  /// </summary>
  [TypeConverter(typeof(Jaldefen.Mve.Numerics.Vector3DConverter))]
  [Jaldefen.Mve.Core.DataObject("This structure represents a 3D vector defined by three elements - X, Y and Z.")]
  public struct Vector3D : IVector, IDataObject {
    /// <summary>
    /// Epsilon used for comparing.
    /// </summary>
    public static double Epsilon = Globals.EpsilonDoubleImplicit;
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
    private double z;
    /// <summary>
    /// The property returns or sets Z element of vector.
    /// </summary>
    public double Z {
      get {
        return z;
      }
      set {
        z = value;
      }
    }
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="vx">Value of X element.</param>
    /// <param name="vy">Value of Y element.</param>
    /// <param name="vz">Value of Z element.</param>
    public Vector3D(double vx, double vy, double vz) {
      x = vx;
      y = vy;
      z = vz;
    }
    /// <summary>
    /// Performs deserialization of the Vector3D structure from XmlTextReader.
    /// </summary>
    /// <param name="xmlTextReader">XmlTextReader from which we
    /// are deserializing.</param>
    public void ReadData(XmlTextReader xmlTextReader)	{
      NumberFormatInfo provider = new CultureInfo("en-US", false).NumberFormat;
      string[] readTokens;

      readTokens = xmlTextReader.ReadString().Trim().Split(' ');
      X = double.Parse(readTokens[0], provider);
      Y = double.Parse(readTokens[1], provider);
      Z = double.Parse(readTokens[2], provider);
    }
    /// <summary>
    /// Performs the serialization of the Vector3D structure to XmlTextWriter.
    /// </summary>
    /// <param name="xmlTextWriter">XmlTextWriter to which we are serializing.</param>
    public void WriteData(XmlTextWriter xmlTextWriter)	{
      NumberFormatInfo provider = new CultureInfo("en-US", false).NumberFormat;

      xmlTextWriter.WriteString(
        X.ToString(provider) + " " +
        Y.ToString(provider) + " " +
        Z.ToString(provider)
        );
    }
    /// <summary>
    /// Performce deep copy of this Vector3D.
    /// </summary>
    /// <returns>Deep copy of this Vector3D.</returns>
    public IDataObject DeepCopy() {
      return new Vector3D(X, Y, Z);
    }
    /// <summary>
    /// This function checks consitency of the point. Always returns true.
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
      return System.Math.Sqrt(X * X + Y * Y + Z * Z);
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
          case 2: return Z;
          default:
          throw new System.IndexOutOfRangeException(GetType().FullName + ": Dimension exceeded."); 
        }
      }
      set {
        switch (index) {
          case 0: X = value; break;
          case 1: Y = value; break;
          case 2: Z = value; break;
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
        return 3;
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
      return "Vector3D: [" + X + "; " + Y + "; " + Z + "]";
    }
    /// <summary>
    /// Static method for comparing two zero-based vectors.
    /// </summary>
    /// <param name="a">First vector.</param>
    /// <param name="b">Second vector.</param>
    /// <returns>Returns true if the values stored in the vectors are equal.</returns>
    public static bool Equals(object a, object b) {
      if ( !(a is Vector3D) || !(b is Vector3D) )
        return false;
      if ((System.Math.Abs(((Vector3D)a).X - ((Vector3D)b).X) <= Epsilon) &&
        (System.Math.Abs(((Vector3D)a).Y - ((Vector3D)b).Y) <= Epsilon) &&
        (System.Math.Abs(((Vector3D)a).Z - ((Vector3D)b).Z) <= Epsilon) )
        return true;
      return false;
    }
    /// <summary>
    /// Returns true if vectors are equal.
    /// </summary>
    /// <param name="obj">Vector to compare.</param>
    /// <returns>True if vectors are equal.</returns>
    public override bool Equals(object obj) {
      return Equals(this, obj);
    }
    /// <summary>
    /// Returns a hash code. It is the same for all vectors, since vectors closer than Epsilon are equal.
    /// </summary>
    /// <returns>Hash code associated to this vector.</returns>
    public override int GetHashCode() {
      return 0;
    }

    /// <summary>
    /// Operator that allows to convert Vector3D to Vector2D (just the x and
    /// y coordinates values are copied).
    /// </summary>
    /// <param name="v">3D vector.</param>
    /// <returns>2D vector.</returns>
    public static explicit operator Vector2D(Vector3D v) {
      return new Vector2D(v.X, v.Y);
    }
    /// <summary>
    /// Operator that allows to convert this Vector3D to VectorND.
    /// </summary>
    /// <param name="v">Zero-based Vector.</param>
    /// <returns>Dynamic-array-based vector.</returns>
    public static implicit operator VectorND(Vector3D v) {
      double[] arr = new double[3];

      arr[0] = v.X;
      arr[1] = v.Y;
      arr[2] = v.Z;
      return new VectorND(arr);
    }
    /// <summary>
    /// Comparison operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>True if elements are equal within epsilon.</returns>
    public static bool operator ==(Vector3D a, Vector3D b) {
      return Equals(a, b);
    }
    /// <summary>
    /// Negative comparison operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>True if at least one element is different.</returns>
    public static bool operator !=(Vector3D a, Vector3D b) {
      return !(a == b);
    }
  }

}
