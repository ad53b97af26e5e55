using System;
using System.Xml;
using Jaldefen.Mve.Core;

namespace Jaldefen.Mve.Numerics {
  /// <summary>
  /// This structure represents a scalar value.
  /// </summary>
  [DataObject("This structure represents a scalar value.")]
  public struct Scalar : IDataObject {
    /// <summary>
    /// Epsilon used for comparing.
    /// </summary>
    public static double Epsilon = Globals.EpsilonDoubleImplicit;
    /// <summary>
    /// Value of the scalar.
    /// </summary>
    public double Value;
    /// <summary>
    /// Constructor. 
    /// </summary>
    /// <param name="val">Value of the new scalar.</param>
    public Scalar(double val) {
      Value = val;
    }
    /// <summary>
    /// Performs deserialization of the Scalar structure from XmlTextReader.
    /// </summary>
    /// <param name="xmlTextReader">XmlTextReader from which we
    /// are deserializing.</param>
    public void ReadData(XmlTextReader xmlTextReader) {
      Value = double.Parse(xmlTextReader.ReadString().Trim(), Globals.nfi);
    }
    /// <summary>
    /// Performs the serialization of the Scalar structure to XmlTextWriter.
    /// </summary>
    /// <param name="xmlTextWriter">XmlTextWriter to which we are serializing.</param>
    public void WriteData(XmlTextWriter xmlTextWriter) {
      xmlTextWriter.WriteString(Value.ToString(Globals.nfi));
    }
    /// <summary>
    /// Performce deep copy of this scalar.
    /// </summary>
    /// <returns>Deep copy of this scalar.</returns>
    public IDataObject DeepCopy() {
      return new Scalar(Value);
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
    /// The string representation of the scalar.
    /// </summary>
    /// <returns>String representation of the scalar.</returns>
    public override string ToString() {
      return "Scalar: " + Value;
    }
    /// <summary>
    /// Static method for comparing two scalars.
    /// </summary>
    /// <param name="a">First object.</param>
    /// <param name="b">Second object.</param>
    /// <returns>Returns true if the values stored in the scalars are equal.</returns>
    public static bool Equals(object a, object b) {
      if (!(a is Scalar) || !(b is Scalar))
        return false;
      return (System.Math.Abs(((Scalar)a).Value - ((Scalar)b).Value) <= Epsilon);
    }
    /// <summary>
    /// Returns true if scalars are equal.
    /// </summary>
    /// <param name="obj">Scalar to compare.</param>
    /// <returns>True if scalars are equal.</returns>
    public override bool Equals(object obj) {
      return Equals(this, obj);
    }
    /// <summary>
    /// Returns a hash code. It is the same for all scalars, since scalars closer than Epsilon are equal.
    /// </summary>
    /// <returns>Hash code associated to this scalar.</returns>
    public override int GetHashCode() {
      return 0;
    }

    /// <summary>
    /// Operator that allows to convert Scalar to double and vice versa.
    /// </summary>
    /// <param name="s">Scalar we are converting from (or to).</param>
    /// <returns>Converted scalar.</returns>
    public static implicit operator double(Scalar s) {
      return s.Value;
    }
    /// <summary>
    /// Operator that allows to convert double to Scalar and vice versa.
    /// </summary>
    /// <param name="d">Double we are converting from (or to).</param>
    /// <returns>Converted scalar.</returns>
    public static implicit operator Scalar(double d) {
      return new Scalar(d);
    }
    /// <summary>
    /// Operator that allows to convert Scalar to float and vice versa.
    /// </summary>
    /// <param name="s">Scalar we are converting from.</param>
    /// <returns>Converted scalar.</returns>
    public static implicit operator float(Scalar s) {
      return (float)s.Value;
    }
    /// <summary>
    /// Operator that allows to convert float to Scalar and vice versa.
    /// </summary>
    /// <param name="f">Float we are converting from.</param>
    /// <returns>Converted scalar.</returns>
    public static implicit operator Scalar(float f) {
      return new Scalar(f);
    }
    /// <summary>
    /// Comparison operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>True if scalars are equal within epsilon.</returns>
    public static bool operator ==(Scalar a, Scalar b) {
      return Equals(a, b);
    }
    /// <summary>
    /// Negative comparison operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>True if at scalars are different.</returns>
    public static bool operator !=(Scalar a, Scalar b) {
      return !(a == b);
    }
    /// <summary>
    /// Addition operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>Addition of a+b.</returns>
    public static Scalar operator +(Scalar a, Scalar b) {
      return new Scalar(a.Value + b.Value);
    }
    /// <summary>
    /// Substraction operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>Substraction of a-b.</returns>
    public static Scalar operator -(Scalar a, Scalar b) {
      return new Scalar(a.Value - b.Value);
    }
    /// <summary>
    /// Multiplication operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>Multiplication of a*b.</returns>
    public static Scalar operator *(Scalar a, Scalar b) {
      return new Scalar(a.Value * b.Value);
    }
    /// <summary>
    /// Division operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>Division of a/b.</returns>
    public static Scalar operator /(Scalar a, Scalar b) {
      return new Scalar(a.Value / b.Value);
    }
    /// <summary>
    /// Power operator.
    /// </summary>
    /// <param name="a">Left-side operand.</param>
    /// <param name="b">Right-side operand.</param>
    /// <returns>Power a^b.</returns>
    public static Scalar Power(Scalar a, Scalar b) {
      return new Scalar(System.Math.Pow(a.Value, b.Value));
    }
  }
}
