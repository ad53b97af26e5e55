/*
 * Flag-like values choosing between no items, a single module, or a module group.
 */
namespace Jaldefen.Mve.MapEditor
{
using System.Windows.Forms;

internal enum ModuleItems {
  None        = 0x0,
  OnlyModule  = 0x1,
  ModuleGroup = 0x2,
}

}
