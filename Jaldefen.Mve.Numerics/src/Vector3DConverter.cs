using System;
using System.ComponentModel;
using System.Globalization;

namespace Jaldefen.Mve.Numerics {
  /// <summary>
  /// Converts Vector3D to and from the text "x; y; z", so that a Vector3D can be
  /// edited in a property grid.
  /// </summary>
  public class Vector3DConverter : TypeConverter {
    /// <summary>
    /// A Vector3D can be made of a string.
    /// </summary>
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
      return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
    }
    /// <summary>
    /// Parses the text "x; y; z".
    /// </summary>
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) {
      if (!(value is string))
        return base.ConvertFrom(context, culture, value);
      string[] readTokens = ((string)value).Split(';');
      if (readTokens.Length != 3)
        throw new FormatException("Vector3D must be given as \"x; y; z\".");
      return new Vector3D(
        double.Parse(readTokens[0], culture),
        double.Parse(readTokens[1], culture),
        double.Parse(readTokens[2], culture));
    }
    /// <summary>
    /// Writes the vector as the text "x; y; z".
    /// </summary>
    public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) {
      if (destinationType == typeof(string) && value is Vector3D) {
        Vector3D v = (Vector3D)value;
        return v.X.ToString(culture) + "; " + v.Y.ToString(culture) + "; " + v.Z.ToString(culture);
      }
      return base.ConvertTo(context, culture, value, destinationType);
    }
  }
}
