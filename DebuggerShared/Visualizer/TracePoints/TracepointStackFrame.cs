/*
 * Stack frame for a tracepoint, built from a method signature string in which generic arguments
 * start with '<'.
 */
using DebuggerShared.Extension_Methods.Helpers;

namespace DebuggerShared.Visualizer.TracePoints
{
    public class TracepointStackFrame : AbstractStackFrame
    {
        public TracepointStackFrame(string methodSignature) : base(methodSignature)
        {
        }

        protected override char GenericsSaperator => '<';
    }
}
