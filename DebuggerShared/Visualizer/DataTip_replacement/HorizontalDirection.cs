/*
 * Horizontal direction: left, right or none.
 */
namespace DebuggerShared.Visualizer.DataTip_replacement
{
  public enum HorizontalDirection
  {
    Left,
    Right,
    None
  }
}
