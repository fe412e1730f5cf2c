/*
 * Possible outcomes of a serialization run: completed, canceled, timed out, a need to let all
 * threads run, or one of several failure and termination cases.
 */
namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
  public enum SerializationResult
  {
    Completed,
    Canceled,
    TimedOut,
    AllowAllThreadToRunRequired,
    FailedDueToExceptionInUserCode,
    TerminatedDueToStackOverflow,
    TerminatedDuringEvaluation,
    TerminatedWithErrorDuringEvaluation
  }
}
