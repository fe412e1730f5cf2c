/*
 * Colorizing depth: shallow or deep.
 */
namespace DebuggerShared.Visualizer.CompareDiffWindow
{
  public enum ColorizingMode
  {
    Shallow,
    Deep
  }
}
