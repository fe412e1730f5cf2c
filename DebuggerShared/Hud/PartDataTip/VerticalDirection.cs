/*
 * Vertical direction: top, bottom or none.
 */
namespace DebuggerShared.Hud.PartDataTip
{
  public enum VerticalDirection
  {
    Top,
    Bottom,
    None
  }
}
