/*
 * The debugger's internal event that says its expressions (watch, locals, data tips) are stale. Like
 * the other internal contracts in DebuggerInternalInterop.cs, its interface id lives in an interop
 * assembly of the IDE that is not published: this declaration carries the shape the code calls.
 */
using System.Runtime.InteropServices;

namespace DebuggerShared.Services.Debugger
{
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IDebugExpressionsDirtyEvent
    {
        /// <summary>
        /// True when a debug mode transition (not an edit of a value) made the expressions stale.
        /// </summary>
        bool CausedByModeTransition { get; }
    }
}
