using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.Tracepoints;

namespace DebuggerShared.Commands.QuickActions.Tracepoint
{
    /// <summary>
    /// Data of selected Tracepoints
    /// </summary>
    public class TracepointContext : BreakpointContextBase<TracepointInfo>
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public TracepointContext(TracepointInfo value) : base(SolvaVexContext.TracepointAction, value)
        {
        }
    }
}
