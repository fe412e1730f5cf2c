/*
 * Frame to navigate to: the one where the exception was thrown, or the one where it was caught.
 */
namespace DebuggerShared.Visualizer.Exceptions.ViewModels
{
  public enum FrameToNavigateTo
  {
    Thrown,
    Caught
  }
}
