/*
 * Severity levels for error dialogs, the kind of overlay being drawn on a map, and delegate
 * signatures for no-argument, string and state callbacks.
 */
namespace Jaldefen.Mve.MapEditor
{
using System.Windows;
using System.Windows.Forms;

  internal enum ExceptionState {
    None        = 0x0,
    Information = 0x1,
    Warning     = 0x2,
    Error       = 0x3,
  }

  internal enum DrawGraphics {
    None        = 0x0,
    Connection  = 0x1,
    Selection   = 0x2,
  }

  internal delegate void VoidDelegate();
  internal delegate void StringDelegate(string str);
  internal delegate void ActivateCallBack(bool p, bool r);
  internal delegate void ActivateRunItemsCallBack(GUIState state);
}
