/*
 * Makes the debugger stop where the caret was when a session starts. Before attaching it adds a
 * one-time breakpoint at the caret of the last active code view and reports at once that execution
 * is in regular code. It keeps the breakpoint in a field, and the first break-mode event deletes
 * it. GetDebugLaunchFlags adds no launch flags.
 */
using System;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using EnvDTE;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.Controller
{
    class BreakBehaviorOnCursorLocation : IBreakBehaviorDuringStartup
    {
        /// <summary>
        /// Null when the breakpoint could not be taken from the added collection; the break-mode
        /// handler then deletes nothing.
        /// </summary>
        private Breakpoint cursorBreakPoint;

        public event EventHandler OnInRegularCode;

        public void OnBeforeAttach()
        {
            VisualStudioEvents.DebuggerEnterBreakMode += VisualStudioEvents_DebuggerEnterBreakMode;
            var lastViewCaret = VisualStudioServices.VsTextManager.GetLastActiveCodeView();
            var filePath = lastViewCaret.GetFullPath();
            int line, column;
            lastViewCaret.GetCaretPos(out line, out column);
            var breakpoints = VisualStudioServices.DteDebugger.Breakpoints.Add("", filePath, line + 1, column + 1, "", dbgBreakpointConditionType.dbgBreakpointConditionTypeWhenTrue, "", "",
                                                                                1, "", 0, dbgHitCountType.dbgHitCountTypeNone);
            try
            {
                cursorBreakPoint = breakpoints.Item(1);
            }
            catch (Exception ex)
            {
                cursorBreakPoint = null;
                Logger.SolvaVex.Warn("Failed to set a breakpoint - Possibly an existing breakpoint exists", ex);
            }
            if (OnInRegularCode != null)
                OnInRegularCode(this, null);
        }

        void VisualStudioEvents_DebuggerEnterBreakMode(object sender, DebuggerEnterBreakModeArgs e)
        {
            // Removing itself first makes the cleanup run for the first break only.
            VisualStudioEvents.DebuggerEnterBreakMode -= VisualStudioEvents_DebuggerEnterBreakMode;
            if (cursorBreakPoint != null)
                cursorBreakPoint.Delete();
        }

        public __VSDBGLAUNCHFLAGS2 GetDebugLaunchFlags()
        {
            return 0;
        }
    }
}
