using System;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// The frame an inspection query runs over: it stands for the debuggee's stopped frame, so the
    /// query's arguments are read from the debuggee frame's arguments.
    /// </summary>
    internal sealed class InspectionFrame : BaseFrame
    {
        private readonly LocalContextWrapper m_frameContext;
        private readonly CorFrame m_corFrame;

        internal InspectionFrame(MethodBase queryMethod, LocalContextWrapper frameContext)
            : base(frameContext.VM, GetFrameMethod(queryMethod, frameContext))
        {
            m_frameContext = frameContext;
            m_corFrame = frameContext.GetActiveFrameNoThrow();
        }

        public override Slot GetArgument(int idx)
        {
            if (m_corFrame == null)
            {
                throw new InterpreterExecutionException("There is no active frame");
            }
            return m_frameContext.GlobalContext.GetSlotForCorValue(m_corFrame.GetArgument(idx));
        }

        public override Type GetArgType(int idx)
        {
            return Utility.GetArgType(Method, idx);
        }

        private static MethodBase GetFrameMethod(MethodBase queryMethod, LocalContextWrapper frameContext)
        {
            CorFrame frame = frameContext.GetActiveFrameNoThrow();
            return frame != null ? frame.Function.LmrMethod : queryMethod;
        }
    }

    /// <summary>
    /// The query calls a method the interpreter cannot run while real function evaluation is off.
    /// </summary>
    internal class FunctionCallNotSupportedException : InterpreterExecutionException
    {
        internal FunctionCallNotSupportedException()
            : base("Function evaluation is disabled")
        {
        }
    }
}
