/*
 * Reopens an existing property-setter tracepoint for editing from the context menu over a debugger
 * value. CanExecuteImpl asks TracepointsManager whether a tracepoint exists on the value.
 * ExecuteImpl builds the setter's function location with BreakpointOnPropertyHelper and checks
 * that TracepointEditorWindowController knows a tracepoint there. It then calls the controller's
 * AddSetterTracepoint for the value.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class EditSetterTracepointContextCommand : ContextCommand
	{
		private readonly TracepointEditorWindowController _controller;
		private readonly BreakpointOnPropertyHelper _helper;
		private readonly TracepointsManager _manager;

		[ImportingConstructor]
		public EditSetterTracepointContextCommand(TracepointEditorWindowController controller, BreakpointOnPropertyHelper helper, TracepointsManager manager)
		{
			// Any exception here is logged without showing the error notification UI, so it does
			// not stop the MEF import.
			try {
				_controller = controller;
				_helper = helper;
				_manager = manager;
			}
			catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
		{
			return TelemetryAction.FeatureEditTracepoint;
		}

		protected override bool CanExecuteImpl(ExpressionTextAndValue context)
		{
			return _manager.BreakpointExistsOnProperty<TracepointAdditionalData>(context.Value);
		}

		protected override void ExecuteImpl(ExpressionTextAndValue context)
		{
			// A value that is null or not a DebugValue, or one the helper rejects for a setter
			// breakpoint, ends the command before the controller is involved.
			var debugValue = context.Value as DebugValue;

			if (debugValue == null)
				return;

			if (!_helper.IsValidForASetterBreakpoint(debugValue)) {
				return;
			}

			var functionLocation = new FunctionBreakpointLocation(_helper.GetPropertySetterMethodName(debugValue), 1, 1);

			// The tracepoint info found here is only tested for null and is not passed on;
			// AddSetterTracepoint receives just the value and two false flags.
			var bpInfo = _controller.GetTracepointInfoOnLocation(functionLocation);

			if (bpInfo == null)
				return;

			_controller.AddSetterTracepoint(debugValue, false, false);
		}
	}
}
