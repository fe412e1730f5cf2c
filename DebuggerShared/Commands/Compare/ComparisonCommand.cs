/*
 * Opens the comparison window for a subject value and a chosen candidate. It is exported through
 * MEF as a shared part, is always executable, and reports the compare feature for telemetry. On
 * execute it reads the context's lazy subject value and passes it, with the candidate, to the
 * injected ComparisonOrchestrator.
 */
using System;
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;
using System.Threading.Tasks;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.WatchTree;
using DebuggerShared.Visualizer.WatchTree.UI;
using DebuggerShared.Visualizer.WatchTree.UI.ViewModels;
using Mono.Cecil;
using SafeDebuggerShared;
using DebuggerShared.Helpers;
using ProfilingServerShared;
using Task = System.Threading.Tasks.Task;

namespace DebuggerShared.Commands.Compare
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ComparisonCommand: OzCommand<ComparisonContextData>
    {
        private readonly ComparisonOrchestrator _comparisonOrchestrator;
        [ImportingConstructor]
        public ComparisonCommand(ComparisonOrchestrator comparisonOrchestrator)
        {
            // A failure here is only logged, without error UI, so composition continues.
            try
            {
                _comparisonOrchestrator = comparisonOrchestrator;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public override TelemetryAction GetTelemetryAction(ComparisonContextData context)
        {
            return TelemetryAction.FeatureCompare;
        }

        protected override bool CanExecuteImpl(ComparisonContextData context) => true;

        protected override void ExecuteImpl(ComparisonContextData context)
        {
            // A null context is ignored silently.
            if (context == null)
            {
                return;
            }
            // Reading Subject.Value triggers the lazy subject here, at execute time.
            _comparisonOrchestrator.ShowComparisonWindow(context.Subject.Value, context.Candidate);
        }
    }
}
