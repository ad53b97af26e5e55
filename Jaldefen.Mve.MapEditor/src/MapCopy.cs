/*
 * Value records that hold modules, groups and the connections of a map selection for copy and
 * paste, including each item's visibility.
 */
namespace Jaldefen.Mve.MapEditor
{
using System.Collections;
using System.Drawing;
using Jaldefen.Mve.Core;

	/// <summary>
	/// Basic wrapper for copying and pasting modules
	/// </summary>
	internal struct ModuleCopy {
    internal Module module;
    internal bool visible;
	}

  /// <summary>
	/// Wrapper for copying and pasting groups
	/// </summary>
	internal struct GroupCopy {
  	internal string groupID;
    internal Point position;
    internal int orientation;
    /// <summary>
    /// Modules are listed by string identifiers, not by reference.
    /// </summary>
    internal string[] modules;
    internal bool visible;
	}

  /// <summary>
	/// Wrapper for copying and pasting map modules
	/// </summary>
  internal struct MapCopy {
    /// <summary>
    /// The lists are untyped ArrayLists, so readers must cast each element.
    /// </summary>
    internal ArrayList modules;
    internal ArrayList groups;
    internal ArrayList connections;
	}

}
