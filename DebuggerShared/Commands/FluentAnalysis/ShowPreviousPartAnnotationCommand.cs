/*
 * Steps the selected fluent part's annotation back to its previous destination. The guard needs a
 * context part equal to the selected part in the shared IFluentPartState, a known DestinationCount
 * and an index above zero. Execute subtracts one from the index and passes the result to the
 * orchestrator.
 */
namespace DebuggerShared.Commands.FluentAnalysis
{
    using System;
    using System.ComponentModel.Composition;
    using DebuggerShared.Hud.Implementation.FluentAnalysis;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using SafeDebuggerShared.Services.Telemetries;
    using SolvaVex.Infrastructure.Common.Services;

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class ShowPreviousPartAnnotationCommand : OzCommand<OpenFluentFlowPartContextData>
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public ShowPreviousPartAnnotationCommand(IFluentExpressionOrchestrator fluentOrchestrator, IFluentPartState fluentPartState)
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
            // The lifted comparison 0 < DestinationIndex is false for a null index, so stepping
            // back needs an index of at least 1, for example 1 goes back to 0. Unlike the forward
            // command, the guard checks no upper bound against DestinationCount.
            return partContext?.Part != null
                   && this._fluentPartState.SelectedPart != null
                   && this._fluentPartState.SelectedPart.Equals(partContext.Part) 
                   && this._fluentPartState.SelectedPart.DestinationCount != null 
                   && 0 < this._fluentPartState.SelectedPart.DestinationIndex;
        }

        protected override void ExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            if (!CanExecuteImpl(partContext))
            {
                return;
            }

            var selectedPart = this._fluentPartState.SelectedPart;
            // Once the guard has passed, the index is at least 1, so for example index 2 becomes
            // 1.
            var currentIndex = selectedPart.DestinationIndex ?? 0;

            _fluentOrchestrator.UpdateDestinationIndexForSelectedPart((currentIndex - 1));
        }
    }
}
