using System;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// The frame an inspection query runs over: it stands for the debuggee's stopped frame, so the
    /// query's arguments and locals are read from the debuggee frame's.
    /// </summary>
    internal sealed class InspectionFrame : BaseFrame
    {
        private readonly LocalContextWrapper m_frameContext;
        private readonly CorFrame m_corFrame;
        private readonly AsyncReturnStackFrame m_asyncFrame;

        /// <summary>
        /// asyncFrame: the async return frame the query runs in (null for a frame on the thread).
        /// </summary>
        internal InspectionFrame(MethodBase queryMethod, LocalContextWrapper frameContext, AsyncReturnStackFrame asyncFrame = null)
            : base(frameContext.VM, asyncFrame != null ? asyncFrame.Method : GetFrameMethod(queryMethod, frameContext))
        {
            m_frameContext = frameContext;
            m_corFrame = asyncFrame == null ? frameContext.GetActiveFrameNoThrow() : null;
            m_asyncFrame = asyncFrame;
        }

        public override Slot GetArgument(int idx)
        {
            if (idx == 0 && m_asyncFrame != null && m_asyncFrame.This != null)
            {
                return m_asyncFrame.This;
            }
            if (m_corFrame == null)
            {
                throw new InterpreterExecutionException("There is no active frame");
            }
            return m_frameContext.GlobalContext.GetSlotForCorValue(m_corFrame.GetArgument(idx));
        }

        /// <summary>
        /// The stopped frame's local the query starts with; null (the query's default) where the
        /// debuggee has none to give.
        /// </summary>
        public override Slot GetLocalVariable(int idx)
        {
            ICorValue value = m_corFrame == null ? null : m_corFrame.TryGetLocalVariable(idx);
            return value == null ? null : m_frameContext.GlobalContext.GetSlotForCorValue(value);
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
