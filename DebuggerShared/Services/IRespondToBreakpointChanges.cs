/*
 * Contract for receivers of breakpoint add, delete, update and location-change notifications. Each
 * receiver exposes a string Tag.
 */
namespace DebuggerShared.Services
{
  public interface IRespondToBreakpointChanges
  {
    string Tag { get; }

    void OnBreakpointAdded(DebuggerBreakpointInfo bp);

    void OnBreakpointDeleted(DebuggerBreakpointInfo bp);

    void OnBreakpointUpdated(DebuggerBreakpointInfo bp);

    void OnBreakpointLocationChanged(DebuggerBreakpointInfo bp);
  }
}
