/*
 * Whether an exception belongs to the current session or a previous one.
 */
namespace DebuggerShared.Visualizer.Exceptions
{
  public enum ExceptionRelevanceState
  {
    CurrentSession,
    PreviousSession
  }
}
