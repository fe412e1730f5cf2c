/*
 * Context data for exception-related actions, adding the debugger mode to what the base context
 * data holds.
 */
using DebuggerShared.Visualizer.Factory;
using EnvDTE;

namespace DebuggerShared.ContextActions.Exceptions
{
    public class ExceptionContextData : ContextData
    {
        public ExceptionContextData(SolvaVexContext solvaVexContext) : base(solvaVexContext)
        {
        }

        public dbgDebugMode DebugMode { get; set; }
    }
}
