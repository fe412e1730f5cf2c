using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.QuickActions.Tracepoint
{
    /// <summary>
    /// Base class for all breakpoint context objects
    /// </summary>
    public abstract class BreakpointContextBase<TBreakpointInfo> : ContextData where TBreakpointInfo : BreakpointInfoBase
    {
        /// <summary>
        /// Returns the <see cref="BreakpointInfoBase"/>
        /// </summary>
        public TBreakpointInfo Value { get; set; }

        /// <summary>
        /// Ctor
        /// </summary>
        protected BreakpointContextBase(SolvaVexContext solvaVexContext, TBreakpointInfo value) : base(solvaVexContext)
        {
            Value = value;
        }
    }
}
