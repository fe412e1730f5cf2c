/*
 * Offers a context-menu action that adds the selected value as an operand to the comparison
 * already started in ComparisonOrchestrator, which MEF supplies to one shared instance.
 * CanExecuteImpl offers it only when a left side exists and the new value fits. ExecuteImpl then
 * builds a fresh ComparisonCandidate and passes it to the orchestrator.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.WatchTree.UI;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Extension_Methods;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Commands.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class CompareWithCommand : ContextCommand
    {
        private readonly ComparisonOrchestrator _comparisonOrchestrator;

        [ImportingConstructor]
        public CompareWithCommand(ComparisonOrchestrator comparisonOrchestrator)
        {
            try
            {
                _comparisonOrchestrator = comparisonOrchestrator;
            }
            catch (System.Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureCompare;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            // Returns false when the left side is missing or has no declared type (a null LeftSide
            // makes the null-conditional yield null). It also returns false when the value is a
            // type, is null, or cannot be evaluated later.
            var currentlyCompared = _comparisonOrchestrator.LeftSide;
            if (currentlyCompared?.GetDeclaredType() == null 
                || context.Value.RepresentsType 
                || context.Value.IsNull
                || !CanEvaluateExpressionInTheFuture(context))
            {
                return false;
            }

            if (!_comparisonOrchestrator.CanAddComparisonOperand(CreateCandidate(context)))
            {
                return false;
            }
			// Last check: the concrete types of the new value and of the left side must be
			// comparable.
			return ComparisonCandidateFinder.AreTypesComparable(new[] { context.Value.GetConcreteType(), 
                currentlyCompared.GetConcreteType() });
		}

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            var candidate = CreateCandidate(context);
            _comparisonOrchestrator.AddComparisonOperand(candidate);
        }

        /// <summary>
        /// The Lazy captures the context, so the value is read only when the candidate first asks
        /// for it.
        /// </summary>
        private static ComparisonCandidate CreateCandidate(ExpressionTextAndValue context)
        {
            var candidate = new ComparisonCandidate(ComparisonCandidateType.Selection, context.DisplayName,
                context.Value.GetConcreteType(),
                new System.Lazy<IDataValue>(() => context.Value));
            return candidate;
        }
    }
}
