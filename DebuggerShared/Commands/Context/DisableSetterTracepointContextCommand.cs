/*
 * Turns off the tracepoint on a property's setter from the context menu over a debugger value.
 * CanExecuteImpl asks TracepointsManager whether a tracepoint exists on the value. ExecuteImpl
 * uses BreakpointOnPropertyHelper to build the setter's function location, finds the matching
 * tracepoint in the manager's Items and disables it by Identifier.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class DisableSetterTracepointContextCommand : ContextCommand
	{
		private readonly TracepointsManager _manager;
		private readonly BreakpointOnPropertyHelper _helper;

		[ImportingConstructor]
		public DisableSetterTracepointContextCommand(TracepointsManager manager, BreakpointOnPropertyHelper helper)
		{
			// Any exception here is logged without showing the error notification UI, so it does
			// not stop the MEF import.
			try {
				_manager = manager;
				_helper = helper;
			}
			catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
		{
			return TelemetryAction.FeatureDisableTracepoint;
		}

		protected override bool CanExecuteImpl(ExpressionTextAndValue context)
		{
			return _manager.BreakpointExistsOnProperty<TracepointAdditionalData>(context.Value);
		}

		protected override void ExecuteImpl(ExpressionTextAndValue context)
		{
			// A value that is null or not a DebugValue, or one the helper rejects for a setter
			// breakpoint, ends the command without changes.
			var debugValue = context.Value as DebugValue;

			if (debugValue == null)
				return;

			if (!_helper.IsValidForASetterBreakpoint(debugValue)) {
				return;
			}

			var functionLocation = new FunctionBreakpointLocation(_helper.GetPropertySetterMethodName(debugValue), 1, 1);


			// The match relies on Location.Equals against this newly built location, and only the
			// first match is used.
			var bp = _manager.Items.FirstOrDefault(b => b.Location.Equals(functionLocation));

			if (bp == null)
				return;

			// A tracepoint that is already disabled is left alone, so disabling is only requested
			// for an enabled one.
			if (!bp.Enabled)
				return;

			_manager.EnableBreakpoint(bp.Identifier, false);
		}
	}
}
