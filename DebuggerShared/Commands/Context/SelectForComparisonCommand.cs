/*
 * Picks a debugger value as the left side of a comparison and opens the comparison window through
 * the shared ComparisonOrchestrator. CanExecuteImpl rejects quick-info tips and unknown or
 * temporary-toggle contexts. It also rejects values that cannot be re-evaluated later, fake or
 * stale values, null values and values that represent a type. It only allows selection while the
 * orchestrator has no LeftSide yet.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.UI;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.Context {
	[PartCreationPolicy(CreationPolicy.Shared)]
	[Export]
	public class SelectForComparisonCommand : ContextCommand {
		private readonly ComparisonOrchestrator _comparisonOrchestrator;

		[ImportingConstructor]
		public SelectForComparisonCommand(ComparisonOrchestrator comparisonOrchestrator)
		{
			try {
				_comparisonOrchestrator = comparisonOrchestrator;
			}
			catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
		{
			return TelemetryAction.FeatureSelectLeftSideForCompare;
		}

		protected override bool CanExecuteImpl(ExpressionTextAndValue context)
		{
			// These three contexts are refused before the value is looked at.
			if (context.SolvaVexContext == SolvaVexContext.QuickInfoTip || context.SolvaVexContext == SolvaVexContext.UnknownContext || context.SolvaVexContext == SolvaVexContext.TemporaryToggle)
				return false;

			if (!CanEvaluateExpressionInTheFuture(context))
				return false;

			// A direct cast, not "as"; the null check after it only covers a null Value.
			var debugValue = (DebugValue)context.Value;
			if (debugValue != null && (debugValue.IsFake || debugValue.IsStale))
				return false;

			// Once LeftSide is set, this command reports false, so a second value cannot become
			// the left side through it.
			if (_comparisonOrchestrator.LeftSide != null || context.Value.IsNull)
				return false;
			return DebugValueDoesNotRepresentType(context.Value);
		}

		protected override void ExecuteImpl(ExpressionTextAndValue context)
		{
			// The chosen value goes in the first argument and null in the second.
			_comparisonOrchestrator.ShowComparisonWindow(context.Value, null);
		}
	}
}
