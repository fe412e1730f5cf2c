/*
 * Redirects the IDE's breakpoint-condition command to this program's own editors while the
 * debugger is paused in a document window. Start subscribes the handler. The handler reads the
 * caret from the active code view and converts it to a 1-based file location. It then looks for a
 * tracepoint at that location before looking for a breakpoint. A tracepoint gets a refusal
 * message. Otherwise a new conditional breakpoint, the conditional editor or the setter editor is
 * opened, and the command is marked handled.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using EnvDTE;
using Microsoft.VisualStudio.TextManager.Interop;
using IVsTextManagerExtensions = DebuggerShared.Extension_Methods.IVsTextManagerExtensions;

namespace DebuggerShared.UI.AddSetterBreakpoints
{   
    public class BreakpointConditionChangeInterceptor : IStartable
    {
        private readonly SetterBreakpointWindowController _setterController;

        private readonly ConditionalBreakpointEditorWindowController _conditionalController;

        private readonly BreakpointsManager _breakpointsManager;

        private readonly TracepointsManager _tracepointsManager;

        /// <summary>
        /// Dependencies arrive through MEF composition; any exception while storing them is logged
        /// without showing UI instead of being thrown.
        /// </summary>
        [ImportingConstructor]
        public BreakpointConditionChangeInterceptor(ConditionalBreakpointEditorWindowController conditionalController, SetterBreakpointWindowController setterController,
                                                    BreakpointsManager breakpointsManager, TracepointsManager tracepointsManager)
        {
            try
            {
                _setterController = setterController;
                _conditionalController = conditionalController;
                _breakpointsManager = breakpointsManager;
                _tracepointsManager = tracepointsManager;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Start()
        {
            // Nothing is intercepted until Start runs, since this subscription is the only place
            // the handler is attached.
            VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdBreakpointCondition).BeforeCommandExecuted += OnBreakpointConditionEdited;
        }

        private void OnBreakpointConditionEdited(object sender, BeforeCommandExecutionEventArg e)
        {
            // Outside a document window or outside break mode the handler leaves Handled unset, so
            // the command runs as it normally would.
            if (VisualStudioServices.Dte.ActiveWindow.Type != vsWindowType.vsWindowTypeDocument || VisualStudioServices.DteDebugger.CurrentMode != dbgDebugMode.dbgBreakMode) return;
            var activeCodeView = VisualStudioServices.VsTextManager.GetActiveCodeView();
            int lineNum, colIndex;
            activeCodeView.GetCaretPos(out lineNum, out colIndex);
            lineNum++;
            colIndex++;
            var filePath = activeCodeView.GetFullPath();
            var breakpointLocation = new FileLocation(new DebuggerPosition(lineNum, colIndex), filePath);
            // Tracepoints are checked first, so a tracepoint at the same location takes precedence
            // over a breakpoint.
            var tracepointAtLocation = _tracepointsManager.FindBreakpoint(breakpointLocation);
            if (tracepointAtLocation != null)
            {
                // This returns before Handled is set, so the command still goes on after the
                // message is shown.
                ShowAppologyMessage();
                return;
            }
            var breakpointToEditCondition = _breakpointsManager.FindBreakpoint(breakpointLocation);
            if (breakpointToEditCondition == null)
            {
                // With no breakpoint at the caret, a conditional breakpoint is offered there with
                // an empty condition.
                _conditionalController.AddConditionalBreakpoint(filePath, lineNum, colIndex, "", true);
            }
            else
            {
                if (breakpointToEditCondition.AdditionalData.BreakpointKind == BreakpointInfoKind.Conditional)
                {
                    _conditionalController.OpenEditor(breakpointToEditCondition, false);
                }
                else
                {
                    // Every kind other than Conditional is treated as a setter breakpoint; the
                    // cast throws InvalidCastException if the data is of another type.
                    var convertedBreakpoint = _breakpointsManager.AddSetterBreakpoint(breakpointToEditCondition.Location, (SetterBreakpointAdditionalData)breakpointToEditCondition.AdditionalData); 
                    // The original additional data is copied onto the breakpoint that
                    // AddSetterBreakpoint returned.
                    convertedBreakpoint.AdditionalData = breakpointToEditCondition.AdditionalData;
                    // The setter editor receives a clone rather than the stored breakpoint
                    // instance.
                    _setterController.OpenEditor(convertedBreakpoint.Clone(), false);
                }
            }
            e.Handled = true;
        }

        private void ShowAppologyMessage()
        {
            SolvaVexMessageBoxWindow.Show("SolvaVex", "You cannot add a condition to a Tracepoint.");
        }

        public bool CanWaitForIdle
        {
            get { return true; }
        }
    }
}
