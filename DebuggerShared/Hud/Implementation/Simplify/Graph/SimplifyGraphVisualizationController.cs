/*
 * Decides where the simplify graph appears: one shared controller feeds the graph visualization at
 * most one target, taken from the repository's active view model.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using DebuggerShared.Helpers;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.Suspendables;

namespace DebuggerShared.Hud.Implementation.Simplify.Graph
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class SimplifyGraphVisualizationController : SimplifyPartControllerBase
    {
        /// <summary>
        /// The coordinator comes from the injected factory instead of being imported directly.
        /// </summary>
        [ImportingConstructor]
        public SimplifyGraphVisualizationController(
            OpenTextViewCollection textViewCollection,
            DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            SimplifyGraphVisualization visualization,
            CompleteExpressionViewModelRepository repository,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, repository, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
        }

        /// <summary>
        /// Existing adornments stay in place while targets are updated.
        /// </summary>
        protected override bool ShouldClearBeforeUpdate => false;
        /// <summary>
        /// Returns an empty set when there is no active view model, when it is hidden, or when its
        /// graph is turned off; otherwise one target for the expression being visualized.
        /// </summary>
        protected override ImmutableHashSet<VisualizationTarget> GetNewTargets()
        {
            var vm = _repository.ActiveVisualizationViewModel;
            if (vm == null || !vm.IsShown || !vm.ShouldShowGraph)
                return ImmutableHashSet<VisualizationTarget>.Empty;

            return ImmutableHashSet.Create(new VisualizationTarget(vm.ExpressionBeingVisualized));
        }
    }

}
