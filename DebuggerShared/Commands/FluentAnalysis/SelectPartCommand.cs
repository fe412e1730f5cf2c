/*
 * Selects a fluent part, but gives priority to conflicting debugger options: if the manager
 * detects a conflict it is asked to fix it, and the part is not selected during that call.
 * Otherwise the part goes to the orchestrator's UpdateSelectedPart. The command is exported as one
 * shared instance.
 */
namespace DebuggerShared.Commands.FluentAnalysis
{
    using System;
    using System.ComponentModel.Composition;
    using DebuggerShared.Hud.Implementation.FluentAnalysis;
    using DebuggerShared.Services;
    using DebuggerShared.Services.ErrorNotification;
    using SafeDebuggerShared.Services.Telemetries;
    using DebuggerShared.Visualizer.StatementsVisualization.Model;

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class SelectPartCommand : OzCommand<OpenFluentFlowPartContextData>
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly ConflictingDebuggerOptionsManager _conflictingDebuggerOptionsManager;

        [ImportingConstructor]
        public SelectPartCommand(
            IFluentExpressionOrchestrator fluentOrchestrator,
            ConflictingDebuggerOptionsManager conflictingDebuggerOptionsManager)
        {
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _conflictingDebuggerOptionsManager = conflictingDebuggerOptionsManager;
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
            // A part is required, and a null context or part makes ExecuteImpl return without
            // doing anything.
            return partContext?.Part != null;
        }

        protected override void ExecuteImpl(OpenFluentFlowPartContextData partContext)
        {
            if (!CanExecuteImpl(partContext))
            {
                return;
            }

            // With a conflict, selection is skipped entirely on this call, so selecting the part
            // needs a later execution once no conflict is reported.
            if (_conflictingDebuggerOptionsManager.IsConflictDetected())
            {
                _conflictingDebuggerOptionsManager.FixConflicts(false);
            }
            else
            {
                _fluentOrchestrator.UpdateSelectedPart(partContext.Part);
            }
        }
    }
}
