/*
 * Offers a context-menu action that adds a tracepoint on the setter of the property behind the
 * selected value. MEF supplies one shared instance with the tracepoint editor controller and the
 * property helper. The action is offered while the editor is closed, the helper accepts the value
 * and the expression can be evaluated later. It reports the same telemetry action as the setter
 * breakpoint command.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class AddSetterTracepointContextCommand : ContextCommand
    {
        private readonly TracepointEditorWindowController _controller;
        private readonly BreakpointOnPropertyHelper _helper;

        [ImportingConstructor]
        public AddSetterTracepointContextCommand(TracepointEditorWindowController controller,
            BreakpointOnPropertyHelper helper)
        {
            try
            {
                _controller = controller;
                _helper = helper;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureAddSetterBreakpoint;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return !_controller.IsEditorOpen && _helper.IsValidForASetterBreakpoint(context.Value) && CanEvaluateExpressionInTheFuture(context);
        }

        /// <summary>
        /// CanExecuteImpl does not test the runtime type, so a context value that is not a
        /// DebugValue ends here in InvalidOperationException.
        /// </summary>
        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            var contextDebugValue = context.Value as DebugValue;
            if (contextDebugValue == null)
            {
                throw new InvalidOperationException("The specified context does not contain a DebugValue!");
            }
            
            _controller.AddSetterTracepoint(contextDebugValue, true, true);
        }
    }
}
