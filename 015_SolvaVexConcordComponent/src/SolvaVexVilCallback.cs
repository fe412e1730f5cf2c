using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.VIL.VisualStudioHost;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace SolvaVex.ConcordComponent
{
    /// <summary>
    /// Answers SolvaVex's interpreter's questions to the debug engine for one CLR runtime. Types
    /// map through the runtime's helper; SolvaVex's interpreter keeps no return values and walks no
    /// async return frames of its own, so those are reported as not available.
    /// </summary>
    internal class SolvaVexVilCallback : IVilDebugEngineCallback
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        private readonly SolvaVexVilHelper m_helper;

        public SolvaVexVilCallback(SolvaVexVilHelper helper)
        {
            m_helper = helper;
        }

        public object GetAsyncReturnStackFrame(DkmStackWalkFrame frame)
        {
            return null;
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
