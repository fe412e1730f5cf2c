/*
 * Computes the set of syntax nodes to gray out as branches that will not be taken while the
 * debugger is paused. GetNewTargets walks every visible view model in the shared repository and
 * asks the branching analyzer to analyze its expression against the values it presents. It then
 * flattens each analysis's non-branching nodes into one immutable set of targets. The base
 * controller draws those targets through the injected GrayingOutVisualization.
 */
using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class GrayOutDeadCodePathHudController : SimplifyPartControllerBase
    {
        private readonly BranchingPrecognitionAnalyzer _branchingAnalyzer;

        [ImportingConstructor]
        public GrayOutDeadCodePathHudController(OpenTextViewCollection textViewCollection,
            DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            GrayingOutVisualization visualization,
            CompleteExpressionViewModelRepository repository, 
            ILanguageServiceFactory factory, 
            Visualizer.Suspendables.IVisualizationCoordinator visualizationCoordinator, 
            PrecognitionExpressionEvaluator precognitionExpressionEvaluator, IRoslynServices roslyn)
                : base(textViewCollection, debugController, delayedActionRunner, visualization, repository, visualizationCoordinator)
        {
            try
            {
                // The factory result is cast to the version-specific language service to reach the
                // analyzer. A failure here is logged without showing the error UI, so MEF
                // construction still completes.
                _branchingAnalyzer = ((ILanguageServiceVersionSpecific)factory.GetOrCreate()).GetOrCreateBranchingPrecognitionAnalyzer(precognitionExpressionEvaluator, roslyn);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override bool ShouldClearBeforeUpdate
        {
            get { return true; }
        }

        protected override System.Collections.Immutable.ImmutableHashSet<VisualizationTarget> GetNewTargets()
        {

            // An analysis may be null, and then it adds no nodes. The same node reported by
            // several view models collapses into one target because the result is a hash set.
            return _repository.GetVisibleViewModels(true)
                .Select(v => _branchingAnalyzer.GetOrCreatreAnalysisForExpression(v.ExpressionBeingVisualized, v.ValuesPresented.ToList()))
                .SelectMany(analysis => analysis?.NonBranchingSyntaxNodes ?? Enumerable.Empty<SyntaxNode>())
                .Select(n => new VisualizationTarget(n))
                .ToImmutableHashSet();
        }
    }
}
