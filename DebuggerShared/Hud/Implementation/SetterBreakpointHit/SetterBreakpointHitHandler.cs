/*
 * Tracks setter breakpoint hits and moves the debugger to user code after one. On each break-state
 * change it checks whether the last-hit breakpoint carries setter data. If so, and the hit is not
 * yet handled, it first turns on the debugger's show-external-code option when that is off; on a
 * later change, with the option on, it jumps to the most nested user-code frame. The option is
 * switched back off on the change after that, and entering run mode clears the handled flag so the
 * next hit is processed. As IAnnotationAboveLineObserver it answers true whenever a setter hit is
 * current.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.UI;
using System.Windows.Threading;

namespace DebuggerShared.Hud.Implementation.SetterBreakpointHit
{
    [Export(typeof(IAnnotationAboveLineObserver))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SetterBreakpointHitHandler : IAnnotationAboveLineObserver
    {
        private readonly BreakpointsService _bpService;
        private readonly DebugController _debugController;
        private readonly IDebuggerInternalAdapter _debugger;
        /// <summary>
        /// Set once navigation to user code has run for the current break; cleared on entering run
        /// mode.
        /// </summary>
        bool _handled = false;
        /// <summary>
        /// Set when this handler turned show-external-code on, so that it is turned back off
        /// afterwards.
        /// </summary>
        private bool _restoreShowExternalCodeNextTime;

        [ImportingConstructor]
        public SetterBreakpointHitHandler(BreakpointsService bpService, DebugController debugController)
        {
            try
            {
                _bpService = bpService;
                _debugController = debugController;
                this._debugger = VisualStudioServices.DebuggerInternal;
                _debugController.EnterRunMode += OnEnteredRunMode;
                _debugController.BreakStateChanged += OnBreakStateChanged;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void OnEnteredRunMode(object sender, Services.EventArgs.DebugModeChangedEventArgs e)
        {
            _handled = false;
        }

        private void OnBreakStateChanged(object sender, DebuggerBreakStateData newState)
        {
            // Trace with the option off: the first change turns it on and sets the restore flag;
            // the next change, still unhandled, navigates; a later change takes the else branch
            // and turns the option off.
            if(GetSetterBreakpointJustHitAdditionalData() != null && !_handled)
            {
                OnSetterBreakpointHit();
            }
            else if(_restoreShowExternalCodeNextTime)
            {
                SetShowExternalCode(false);
                _restoreShowExternalCodeNextTime = false;
            }
        }

        private void SetShowExternalCode(bool newStatus)
        {
            // Queued on the calling thread's dispatcher at Input priority rather than run inside
            // the event handler.
            Dispatcher.CurrentDispatcher.BeginInvoke(() =>
                _debugger.SetDebuggerOption(DEBUGGER_OPTIONS.Option_ShowExternalCode, (uint) (newStatus ? 1 : 0)),
                DispatcherPriority.Input);
        }

        private void OnSetterBreakpointHit()
        {
            if (_debugger.GetDebuggerOption(DEBUGGER_OPTIONS.Option_ShowExternalCode) == 0)
            {
                SetShowExternalCode(true);
                _restoreShowExternalCodeNextTime = true;
            }
            else
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(() =>
                {
                    // _handled is set inside the queued action, so it becomes true only when
                    // navigation actually runs.
                    _handled = true;
                    _debugController.GoToMostNestedUserCodeStackFrame();
                }, DispatcherPriority.Input);
            }
        }

        public SetterBreakpointAdditionalData GetSetterBreakpointJustHitAdditionalData()
        {
            var bpInfo = _bpService.GetBreakpointLastHit();
            if (bpInfo == null)
                return null;

            var freezeOnLine = bpInfo.AdditionalData as SetterBreakpointAdditionalData;
            if (freezeOnLine == null)
                return null;

            // Setter data alone is not enough; its kind must also be Setter.
            if (!freezeOnLine.BreakpointKind.Equals(BreakpointInfoKind.Setter))
                return null;

            return freezeOnLine;
        }

        public BreakpointLocation GetSetterBreakpointJustHitLocation()
        {
            var bpInfo = _bpService.GetBreakpointLastHit();
            if (bpInfo == null)
                return null;

            var freezeOnLine = bpInfo.AdditionalData as SetterBreakpointAdditionalData;
            if (freezeOnLine == null)
                return null;

            if (!freezeOnLine.BreakpointKind.Equals(BreakpointInfoKind.Setter))
                return null;

            return bpInfo.Location;
        }

        public bool HasAnnotationAboveLine(SyntaxNode syntaxNode)
        {
            var freezeOnLine = GetSetterBreakpointJustHitAdditionalData();
            if (freezeOnLine == null)
                return false;

            var isFrozen = (freezeOnLine).BreakpointKind == BreakpointInfoKind.Setter;
            if (isFrozen)
                return true;

            return false;
        }
    }
}
