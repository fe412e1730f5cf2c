/*
 * Menu command that opens the tracepoint editor window for the tracepoint in a TracepointContext.
 * It uses the same editor controller as the other tracepoint commands and is offered only for a
 * live tracepoint that the editor is not already showing.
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
    public class EditTracepointCommand : OzCommand<TracepointContext>
    {
        private readonly TracepointEditorWindowController _controller;

        [ImportingConstructor]
        public EditTracepointCommand(TracepointEditorWindowController controller)
        {
            try
            {
                _controller = controller;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(TracepointContext context)
        {
            return TelemetryAction.FeatureEditTracepoint;
        }

        protected override bool CanExecuteImpl(TracepointContext context)
        {
            var editedBreakpoint = _controller.CurrentlyEditedBreakpoint;
            // Sameness is judged by revision number through TracepointAdditionalData, so with
            // nothing under edit any live tracepoint qualifies, and while another tracepoint is
            // being edited this one still passes.
            return context.Value.IsAlive && (editedBreakpoint == null || !TracepointAdditionalData.IsSameRevisionNumber(editedBreakpoint, context.Value));
        }

        protected override void ExecuteImpl(TracepointContext context)
        {
            _controller.OpenEditor(context.Value, false);
        }
    }
}
