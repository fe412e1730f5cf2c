/*
 * Removes a breakpoint through the shared BreakpointsManager and reports the delete-breakpoint
 * telemetry action.
 */
namespace DebuggerShared.Commands.QuickActions.Breakpoint
{
    using System.ComponentModel.Composition;
    using DebuggerShared.Commands.QuickActions.Tracepoint;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using SafeDebuggerShared.Services.Telemetries;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteBreakpointCommand : OzCommand<BreakpointContext>
    {
        /// <summary>
        /// The command holds no breakpoint of its own; the breakpoint arrives with each context.
        /// </summary>
        private readonly BreakpointsManager _bpManager;

        [ImportingConstructor]
        public DeleteBreakpointCommand(BreakpointsManager bpManager)
        {
            try
            {
                _bpManager = bpManager;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(BreakpointContext context)
        {
            return TelemetryAction.FeatureDeleteBreakpoint;
        }

        /// <summary>
        /// Has no precondition, so the command is enabled for any context, even one whose
        /// breakpoint is open in an editor.
        /// </summary>
        protected override bool CanExecuteImpl(BreakpointContext context)
        {
            return true;
        }

        protected override void ExecuteImpl(BreakpointContext context)
        {
            // Hands the context's value to the manager without a null check.
            _bpManager.DeleteBreakpoint(context.Value);
        }
    }
}
