using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;

namespace DebuggerShared.Hud.Implementation.Simplify.Colorizer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyColorizerController : SimplifyPartControllerBase
    {
        [ImportingConstructor]
        public SimplifyColorizerController(OpenTextViewCollection textViewCollection,
                                           DebugController debugController,
                                           DelayedDispatcherActionRunner delayedActionRunner,
                                           SimplifyColorizerVisualization visualization,
                                           CompleteExpressionViewModelRepository repository,
                                           VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, repository, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
        }

        /// <summary>
        /// The parts stay the same while their colours follow the active part, so each update draws them anew.
        /// </summary>
        protected override bool ShouldClearBeforeUpdate => true;

        /// <summary>
        /// Every part of each shown statement whose values are in; the visualization colours the ones its view model marks.
        /// </summary>
        protected override ImmutableHashSet<VisualizationTarget> GetNewTargets()
        {
            return _repository.GetVisibleViewModels()
                              .Where(vm => vm.IsEnabled && vm.IsExpressionDataInitialized)
                              .SelectMany(vm => vm.ExpressionBeingVisualized.DescendantNodesAndSelf())
                              .Select(s => new VisualizationTarget(s)).ToImmutableHashSet();
        }
    }
}
