/*
 * Shared MEF margin item provider for tracepoints. It keeps the base class's filtering, wraps each
 * tracepoint in a TracepointContext and gives every one the same tracepoint icon.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.QuickActions.Tracepoint;
using DebuggerShared.Visualizer.TracePoints.ContextActions;

namespace DebuggerShared.Visualizer.Tracepoints.ContextActions
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class TracepointMarginItemsProvider : BreakpointMarginItemsProviderBase<TracepointInfo, TracepointContext>
    {
        protected override TracepointContext CreateBreakpointContext(TracepointInfo value)
        {
            return new TracepointContext(value);
        }

        internal override string GetContextActionIconUri(TracepointInfo value)
        {
            return "QuickActions_Tracepoint";
        }
    }
}
