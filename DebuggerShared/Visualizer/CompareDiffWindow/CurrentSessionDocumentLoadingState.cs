/*
 * Loading states of the current session's document, including one for loading the rest.
 */
namespace DebuggerShared.Visualizer.CompareDiffWindow
{
  public enum CurrentSessionDocumentLoadingState
  {
    Loading,
    Loaded,
    LoadingFailed,
    None,
    LoadingRest
  }
}
