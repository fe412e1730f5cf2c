/*
 * Generic command that opens a breakpoint editor window for the breakpoint in the context. The
 * controller type decides which editor opens, and its view model must edit BreakpointInfo. This
 * open type is not discoverable, so MEF only sees closed subclasses such as ConditionalCommand and
 * SetterCommand.
 */
namespace DebuggerShared.Commands.QuickActions.Breakpoint
{
    using System.ComponentModel.Composition;
    using DebuggerShared.Commands.QuickActions.Tracepoint;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using DebuggerShared.UI.AddSetterBreakpoints;
    using SafeDebuggerShared.Services.Telemetries;

    [PartNotDiscoverable]
    public class EditBreakpointCommand<TController, TViewModel> : OzCommand<BreakpointContext>
        where TController : BreakpointEditorWindowControllerBase<BreakpointInfo, TViewModel>
        where TViewModel : DebuggerShared.UI.BreakpointViewModelBase<BreakpointInfo>
    {
        /// <summary>
        /// The editor window's controller. Its CurrentlyEditedBreakpoint shows whether an edit is
        /// already under way.
        /// </summary>
        private readonly TController _controller;

        [ImportingConstructor]
        public EditBreakpointCommand(TController controller)
        {
            try
            {
                _controller = controller;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(BreakpointContext context)
        {
            return TelemetryAction.FeatureEditBreakpoint;
        }

        protected override bool CanExecuteImpl(BreakpointContext context)
        {
            // Disabled while any breakpoint is open in this controller's editor, so each editor
            // handles one edit at a time.
            return _controller.CurrentlyEditedBreakpoint == null;
        }

        protected override void ExecuteImpl(BreakpointContext context)
        {
            // Passes the context's breakpoint straight to the editor.
            _controller.OpenEditor(context.Value, false);
        }
    }
}
