using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Microsoft.VisualStudio.VIL.VisualStudioHost;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// Answers SolvaVex's interpreter's questions to the debug engine for one CLR runtime. Types
    /// map through the runtime's helper and async return frames through the interpreter's context;
    /// SolvaVex's interpreter keeps no return values, so those are reported as not available.
    /// </summary>
    internal class SolvaVexVilCallback : IVilDebugEngineCallback
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        private readonly SolvaVexVilHelper m_helper;

        public SolvaVexVilCallback(SolvaVexVilHelper helper)
        {
            m_helper = helper;
        }

        /// <summary>
        /// The return frame's type parameters are those of the debuggee's frame of the same method on
        /// the frame's thread; none when the debuggee has no such frame.
        /// </summary>
        public object GetAsyncReturnStackFrame(DkmStackWalkFrame frame)
        {
            VSGlobalContext context = m_helper.TypeSystem.GlobalContext;
            CorFrame corFrame = context.FindCorFrame(context.GetCorThread(frame), frame);
            return new AsyncReturnStackFrame(corFrame != null ? corFrame.TypeParameters : new CorType[0]);
        }

        public int GetDebuggerCustomSymbol(string name, DkmInspectionSession inspectionSession, out DkmManagedReturnValueInfo returnValue)
        {
            returnValue = null;
            return E_NOTIMPL;
        }

        public DkmClrType GetDkmClrType(DkmClrAppDomain appDomain, Type type)
        {
            return SolvaVexVilHelper.GetDkmType(appDomain, type);
        }
    }
}
