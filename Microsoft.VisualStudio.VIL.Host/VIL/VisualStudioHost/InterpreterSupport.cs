using System;
using System.Globalization;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// What the interpreter's host needs to know about the debug engine that uses it.
    /// </summary>
    [Flags]
    public enum InterpreterOptions
    {
        None = 0,
        /// <summary>Debugger visualizers (custom viewers) may run under the interpreter.</summary>
        Interpreter_EnableCustomViewers = 0x1,
        /// <summary>The options a debug engine's interpreter runs with.</summary>
        Debugger = Interpreter_EnableCustomViewers,
    }

    /// <summary>
    /// Answers the interpreter needs from the debug engine component that owns it.
    /// </summary>
    public interface IVilDebugEngineCallback
    {
        /// <summary>The async method state an async return stack frame stands for (an AsyncReturnStackFrame).</summary>
        object GetAsyncReturnStackFrame(DkmStackWalkFrame frame);

        /// <summary>A debugger pseudo-variable such as $returnvalue; 0 when found.</summary>
        int GetDebuggerCustomSymbol(string name, DkmInspectionSession inspectionSession, out DkmManagedReturnValueInfo returnValue);

        /// <summary>The debug engine's type for an interpreter type, in the given app domain.</summary>
        DkmClrType GetDkmClrType(DkmClrAppDomain appDomain, Type type);
    }
}
