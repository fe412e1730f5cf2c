/*
 * Horizontal direction: left, right or none.
 */
namespace DebuggerShared.Hud.PartDataTip
{
  public enum HorizontalDirection
  {
    Left,
    Right,
    None
  }
}
