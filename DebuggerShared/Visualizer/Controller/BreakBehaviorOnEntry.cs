/*
 * Makes a debug session stop at the program entry point, then step once. The launch flags request
 * a stop at entry, and a load-complete handler breaks the debugger. The first break-mode event
 * then raises OnInRegularCode and issues a step over. Both handlers remove themselves when they
 * run, so each OnBeforeAttach call drives this sequence once.
 */
using System;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.Controller
{
    class BreakBehaviorOnEntry : IBreakBehaviorDuringStartup
    {
        public event EventHandler OnInRegularCode;

        public void OnBeforeAttach()
        {
            VisualStudioEvents.DebuggerLoadComplete += VisualizationServices_DebuggerLoadComplete;
            VisualStudioEvents.DebuggerEnterBreakMode += VisualStudioEvents_DebuggerEnterBreakModeAfterEntry;

        }

        static void VisualizationServices_DebuggerLoadComplete(object sender, EventArgs e)
        {
            VisualStudioEvents.DebuggerLoadComplete -= VisualizationServices_DebuggerLoadComplete;
            VisualStudioServices.DteDebugger.Break(false);
        }

        private void VisualStudioEvents_DebuggerEnterBreakModeAfterEntry(object sender, DebuggerEnterBreakModeArgs e)
        {
            VisualStudioEvents.DebuggerEnterBreakMode -= VisualStudioEvents_DebuggerEnterBreakModeAfterEntry;
            if (OnInRegularCode != null)
                OnInRegularCode(this, null);
            // Queued on the thread pool rather than called inline, so the step is requested
            // outside this break-mode event handler.
            ThreadPoolUtils.SafeQueueUserWorkItem(state => VisualStudioServices.DteDebugger.StepOver(false));

        }

        public __VSDBGLAUNCHFLAGS2 GetDebugLaunchFlags()
        {
            return __VSDBGLAUNCHFLAGS2.DBGLAUNCH_StopAtEntryPoint;
        }
    }
}
