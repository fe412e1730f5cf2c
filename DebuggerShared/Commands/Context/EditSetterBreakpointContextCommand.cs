/*
 * Reopens an existing property-setter breakpoint for editing from the context menu over a debugger
 * value. CanExecuteImpl asks BreakpointsManager whether a setter breakpoint exists on the value.
 * ExecuteImpl builds the setter's function location with BreakpointOnPropertyHelper and asks
 * SetterBreakpointWindowController for the breakpoint at that location. It then calls the
 * controller's AddSetterBreakpoint with that breakpoint's current condition.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI.AddSetterBreakpoints;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class EditSetterBreakpointContextCommand : ContextCommand
	{
		private readonly SetterBreakpointWindowController  _windowController;
		private readonly BreakpointOnPropertyHelper _helper;
		private readonly BreakpointsManager _manager;

		[ImportingConstructor]
		public EditSetterBreakpointContextCommand(SetterBreakpointWindowController windowController, BreakpointOnPropertyHelper helper, BreakpointsManager manager)
		{
			// Any exception here is logged without showing the error notification UI, so it does
			// not stop the MEF import.
			try {
				_windowController = windowController;
				_helper = helper;
				_manager = manager;
			}
			catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
		{
			return TelemetryAction.FeatureEditBreakpoint;
		}

		protected override bool CanExecuteImpl(ExpressionTextAndValue context)
		{
			return _manager.BreakpointExistsOnProperty<SetterBreakpointAdditionalData>(context.Value);
		}

		protected override void ExecuteImpl(ExpressionTextAndValue context)
		{
			// A value that is null or not a DebugValue, or one the helper rejects for a setter
			// breakpoint, ends the command before the window controller is involved.
			var debugValue = context.Value as DebugValue;

			if (debugValue == null)
				return;

			if (!_helper.IsValidForASetterBreakpoint(debugValue)) {
				return;
			}

			var functionLocation = new FunctionBreakpointLocation(_helper.GetPropertySetterMethodName(debugValue), 1, 1);

			// The lookup goes through the window controller rather than BreakpointsManager.Items.
			// Its result is needed for the condition below, so a missing breakpoint stops here.
			var breakpoint = _windowController.GetBreakpointOnLocation(functionLocation);

			if (breakpoint == null)
				return;

			// The existing breakpoint's UserDefinedCondition is passed on, so the edit carries the
			// condition the breakpoint already has.
			_windowController.AddSetterBreakpoint(debugValue, false, breakpoint.AdditionalData.UserDefinedCondition);
		}
	}
}
