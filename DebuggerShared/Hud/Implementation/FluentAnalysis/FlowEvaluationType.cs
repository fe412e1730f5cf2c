/*
 * Two enums: how a fluent part's evaluation ended, and whether the part is reachable.
 */
namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
  public enum FluentPartEvaluationType
  {
    NotSet,
    Calculated,
    TimeOut,
    Error
  }

  public enum FluentPartReachability
  {
    Reachable,
    NotReachable,
    Unknown
  }
}
