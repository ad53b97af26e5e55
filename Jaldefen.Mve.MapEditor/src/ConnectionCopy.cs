/*
 * Identifies a copied connection by module and port names, with its line points and visibility.
 */
namespace Jaldefen.Mve.MapEditor
{
using System.Drawing;
using Jaldefen.Mve.Core;

  /// <summary>
	/// Wrapper for copying and pasting connection
	/// </summary>
  internal struct ConnectionCopy {
    internal string outModule;
    internal string outPort;
    internal string inModule;
    internal string inPort;
    internal Point[] points;
    internal bool visible;
	}

}
