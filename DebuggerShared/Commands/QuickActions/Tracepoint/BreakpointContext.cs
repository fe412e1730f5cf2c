using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.QuickActions.Tracepoint
{
    /// <summary>
    /// Data of selected Breakpoints
    /// </summary>
    public class BreakpointContext : BreakpointContextBase<BreakpointInfo>
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public BreakpointContext(BreakpointInfo value) : base(SolvaVexContext.BreakpointAction, value)
        {
        }
    }
}
