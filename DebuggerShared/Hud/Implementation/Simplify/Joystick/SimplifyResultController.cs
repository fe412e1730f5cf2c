/*
 * Chooses which expressions get a Simplify result adornment: visible view models from the shared
 * repository that carry a boolean value, and none at all in the Linq display type.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.VisualStudio.Text;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.Suspendables;

namespace DebuggerShared.Hud.Implementation.Simplify.Joystick
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyResultController : SimplifyPartControllerBase
    {
        [ImportingConstructor]
        public SimplifyResultController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, SimplifyResultVisualization visualization, CompleteExpressionViewModelRepository repository, VisualizationCoordinatorFactory visualizationCoordinatorFactory) : base(textViewCollection, debugController, delayedActionRunner, visualization, repository, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
        }

        protected override bool ShouldClearBeforeUpdate => false;

        protected override ImmutableHashSet<VisualizationTarget> GetNewTargets()
        {
            // In Linq display no targets are returned, so the result is an empty set rather than
            // null.
            if (_repository.CurrentDisplayType == StatementDisplayType.Linq)
            {
                return ImmutableHashSet<VisualizationTarget>.Empty;
            }

            // Targets are built from each view model's visualized expression and gathered into an
            // immutable set, so equal targets collapse to one under VisualizationTarget's
            // equality.
            return _repository.GetVisibleViewModels().Where(vm => vm.BooleanValue.HasValue) // we only show these adornments for expressions that are clearly booleans
                                                     .Select(vm => new VisualizationTarget(vm.ExpressionBeingVisualized))
                                                     .ToImmutableHashSet();
        }
    }
}
