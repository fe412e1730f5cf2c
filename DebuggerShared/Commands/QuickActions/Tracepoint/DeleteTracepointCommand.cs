/*
 * Menu command, shared as a single MEF export, that deletes the tracepoint carried by a
 * TracepointContext through the tracepoints manager. It is enabled only while that tracepoint is
 * still alive and the tracepoint editor window is closed, and its use is reported under the
 * delete-tracepoint telemetry action.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using SafeDebuggerShared.Services.Telemetries;
using System;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Commands.QuickActions.Tracepoint
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteTracepointCommand : OzCommand<TracepointContext>
    {
        private readonly TracepointsManager _tpManager;
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public DeleteTracepointCommand(TracepointsManager tpManager, TracepointEditorWindowController controller)
        {
            try
            {
                _tpManager = tpManager;
                _controller = controller;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(TracepointContext context)
        {
            return TelemetryAction.FeatureDeleteTracepoint;
        }

        protected override bool CanExecuteImpl(TracepointContext context)
        {
            // An open editor blocks deletion even when it is editing a different tracepoint, and a
            // tracepoint that is no longer alive is never offered.
            return context.Value.IsAlive && !_controller.IsEditorOpen;
        }

        protected override void ExecuteImpl(TracepointContext context)
        {
            _tpManager.DeleteBreakpoint(context.Value);
        }
    }
}
