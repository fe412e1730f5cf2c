/*
 * Creates the inter-line annotation adornments for simplified sub-expressions. Each target's
 * syntax node is resolved through the repository to its statement view model, which says whether
 * to draw above the line and gives the expression view model bound to an IdentifierAnnotationView.
 * Vertical space grows with how shallow the expression is in the statement's display tree.
 */
using System.ComponentModel.Composition;
using System.Linq;
using DataValueSharedInterfaces;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using Microsoft.VisualStudio.Text.Tagging;
using System.Windows;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Simplify.Interline
{
    [Export]
    class SimplifyAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly CompleteExpressionViewModelRepository _repository;

        [ImportingConstructor]
        public SimplifyAdornmentFactory(CompleteExpressionViewModelRepository repository,
            EvaluateSideEffectOnceContextCommand evaluateSideEffectOnceCommand,
            UnmarkAsPureContextCommand unmarkAsPureCommand,
            EvaluateNowMenuFactory evaluateNowMenuFactory)
        {
            // Any exception here is logged without UI, so MEF composition does not fail.
            try
            {
                _repository = repository;
            }
            catch (System.Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// The view model must be a SimplifyExpressionViewModel, or the cast throws.
        /// </summary>
        protected override double GetInterlineVerticalHeight(double adornmentHeight, IInterlineViewModel viewModel)
        {
            var vm = (SimplifyExpressionViewModel)viewModel;
            var cevm = vm.StatementViewModel;

            int level = GetLevel(cevm, vm.ExpressionWithValue.Expression);
            // Each level adds one adornment height: 20 high at level 3 gives 60.
            return adornmentHeight * level;
        }

        /// <summary>
        /// Ranks the node against the deepest displayed value: with depths 1, 2 and 3, a node at
        /// depth 3 gets level 1 and one at depth 1 gets level 3, so shallower expressions sit
        /// farther from the line. Max throws on an empty ValuesToDisplay.
        /// </summary>
        private static int GetLevel(CompleteExpressionViewModel vm, SyntaxNodeOrToken node)
        {
            int maxDepth = vm.ValuesToDisplay.Select(v => vm.GetDisplayDepth(v.Expression)).Max();
            int currentDepth = vm.GetDisplayDepth(node);
            return (maxDepth - currentDepth+1);
        }
        /// <summary>
        /// The setting belongs to the statement view model, so all expressions of one statement
        /// share a side.
        /// </summary>
        protected override bool ShouldBeAboveLine(VisualizationTarget visualizationTarget)
        {
            return
                _repository.GetCorrespondingViewModel(visualizationTarget.SyntaxNodeOrToken.AsNode()).ShouldBeAboveLine;
        }

        protected override FrameworkElement CreateView()
        {
            return new IdentifierAnnotationView();
        }

        /// <summary>
        /// Two lookups: first the statement view model for the node, then the expression view model
        /// inside it for that same node.
        /// </summary>
        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget)
        {
            return
                _repository.GetCorrespondingViewModel(visualizationTarget.SyntaxNodeOrToken.AsNode())
                    .GetExpressionViewModelFor(visualizationTarget.SyntaxNodeOrToken.AsNode());
        }
    }
}
