/*
 * Tracks the selected debugger stack frame as both a VS SDK and a DTE object, plus the read-only
 * topmost SDK frame.
 */
using Microsoft.VisualStudio.Debugger.Interop;

using JetBrains.Annotations;
using EnvDTE;

namespace SafeDebuggerShared.Visualizer.Controller
{
    public interface ICurrentStackFrameFinder
    {
        [CanBeNull]
        IDebugStackFrame2 CurrentVsSdkFrame { get; set; }
        [CanBeNull]
        StackFrame CurrentDteFrame { get; set; }
        IDebugStackFrame2 TopMostVsSdkFrame { get; }
    }
}
