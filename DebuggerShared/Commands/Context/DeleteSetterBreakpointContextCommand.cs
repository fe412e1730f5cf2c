/*
 * Offers a context-menu action that deletes the setter breakpoint on the property behind the
 * selected value. CanExecuteImpl asks BreakpointsManager whether such a breakpoint exists.
 * ExecuteImpl finds it by the setter's function location and deletes it.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class DeleteSetterBreakpointContextCommand : ContextCommand
    {
        private readonly BreakpointsManager _manager;
        private readonly BreakpointOnPropertyHelper _helper;

        [ImportingConstructor]
        public DeleteSetterBreakpointContextCommand(BreakpointsManager manager, BreakpointOnPropertyHelper helper)
        {
            try
            {
                _manager = manager;
                _helper = helper;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureDeleteBreakpoint;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            return _manager.BreakpointExistsOnProperty<SetterBreakpointAdditionalData>(context.Value);
        }

        /// <summary>
        /// Each failed step returns quietly: a value that is not a DebugValue, one the helper
        /// rejects, or no breakpoint at the location.
        /// </summary>
        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            var contextDebugValue = context.Value as DebugValue;
            if (contextDebugValue == null)
            {
                return;
            }

            if (!_helper.IsValidForASetterBreakpoint(contextDebugValue))
            {
                return;
            }

            var location = new FunctionBreakpointLocation(_helper.GetPropertySetterMethodName(contextDebugValue), 1, 1);
            var existingBreakpoint = _manager.GetBreakpointOnLocation(location);
            if (existingBreakpoint == null)
            {
                return;
            }

            _manager.DeleteBreakpoint(existingBreakpoint);
        }
    }
}
