/*
 * Steps the selected fluent part's annotation forward to its next destination. The guard accepts
 * only a context part equal to the selected part in the shared IFluentPartState, with a known
 * DestinationCount and a next index still below that count. Execute adds one to the current index
 * and passes it to the orchestrator.
 */
namespace DebuggerShared.Commands.FluentAnalysis
{
    using System;
    using System.ComponentModel.Composition;
    using DebuggerShared.Hud.Implementation.FluentAnalysis;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using SafeDebuggerShared.Services.Telemetries;

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShowNextPartAnnotationCommand : OzCommand<OpenFluentFlowPartContextData>
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;

        public IFluentPartState FluentPartState => _fluentPartState;

        [ImportingConstructor]
        public ShowNextPartAnnotationCommand(IFluentExpressionOrchestrator fluentOrchestrator, IFluentPartState fluentPartState)
        {
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
                // Sometimes an exception occurs in the constructor, for some reason we aren't sure yet
            }
        }

        public override TelemetryAction GetTelemetryAction(OpenFluentFlowPartContextData partContext)
        {
            return TelemetryAction.FeatureExploreFluentStatement;
        }

        protected override bool CanExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            // Example: with DestinationCount 3, index 1 allows 2 < 3, while index 2 gives 3 < 3
            // and is refused. A null index counts as 0, so a count of 1 never allows a step
            // forward.
            return partContext?.Part != null
                   && this.FluentPartState.SelectedPart != null
                   && this.FluentPartState.SelectedPart.Equals(partContext.Part)
                   && this.FluentPartState.SelectedPart.DestinationCount != null
                   && ((this.FluentPartState.SelectedPart.DestinationIndex ?? 0) + 1) < this.FluentPartState.SelectedPart.DestinationCount;
        }

        protected override void ExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            if (!CanExecuteImpl(partContext))
            {
                return;
            }

            var selectedPart = this.FluentPartState.SelectedPart;
            // A null index is treated as 0 here, as in the guard, so the first step moves to index
            // 1.
            var currentIndex = selectedPart.DestinationIndex ?? 0;

            _fluentOrchestrator.UpdateDestinationIndexForSelectedPart((currentIndex + 1));
        }
    }
}
