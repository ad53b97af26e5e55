/*
 * Editor states: no map open, or a map that is running, aborting or idle.
 */
namespace Jaldefen.Mve.MapEditor
{
using System.Windows;
using System.Windows.Forms;

  internal enum GUIState {
    NoMap       = 0x0,
    MapRunning  = 0x1,
    MapAborting = 0x2,
    MapIdle     = 0x3,
  }

}
