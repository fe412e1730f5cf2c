/*
 * Vertical direction: top, bottom or none.
 */
namespace DebuggerShared.Visualizer.DataTip_replacement
{
  public enum VerticalDirection
  {
    Top,
    Bottom,
    None
  }
}
