/*
 * Startup debugging hooks: run before attaching, supply launch flags and signal when execution
 * reaches regular code.
 */
using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Visualizer.Controller
{
    public interface IBreakBehaviorDuringStartup
    {
        void OnBeforeAttach();

        event EventHandler OnInRegularCode;

        __VSDBGLAUNCHFLAGS2 GetDebugLaunchFlags();
    }
}
