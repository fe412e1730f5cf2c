/*
 * Colors the parts of a simplified boolean expression according to the state its view model
 * reports. Green nodes go into the true list, red nodes into the false list, and unevaluated nodes
 * into the unreachable list; logical-not operators and the active node also get styling. Visualize
 * passes each list to one of the injected text visualizations, picking foreground or background
 * colors and graying or strikethrough from ElviRioSettings. Every target handed out is recorded
 * per visualization, and Clear and ClearAll use that record to undo what was applied.
 */
namespace DebuggerShared.Hud.Implementation.Simplify.Colorizer
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using Microsoft.Collections.Extensions;
    using System.ComponentModel.Composition;
    using System.Linq;
    using Extension_Methods;
    using Hud.Implementation.Precognition.BooleanPrecognition;
    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp;
    using Microsoft.CodeAnalysis.CSharp.Syntax;
    using Visualizer.StatementsVisualization.Model;

    #endregion

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class SimplifyColorizerVisualization : IHudVisualization
    {
        private readonly CompleteExpressionViewModelRepository _repository;
        private readonly GrayingOutVisualization _grayingOutvisualization;
        private readonly RedForegroundTextVisualization _redForegroundTextVisualization;
        private readonly GreenForegroundTextVisualization _greenForegroundTextVisualization;
        private readonly IHudVisualization _strikethrough;
        private readonly IHudVisualization _falseBackground;
        private readonly IHudVisualization _trueBackground;
        private readonly IHudVisualization _semiTransparent;
        private readonly IHudVisualization _bold;
        private readonly BlackForegroundVisualization _blackForeground;
        /// <summary>
        /// Remembers which targets went to which visualization, so clearing can give each
        /// visualization only its own targets.
        /// </summary>
        private readonly MultiValueDictionary<IHudVisualization, VisualizationTarget>
            _visualizationTargets;

        [ImportingConstructor]
        public SimplifyColorizerVisualization(
            CompleteExpressionViewModelRepository repository,
            StrikethroughTextVisualization strikethrough,
            GrayingOutVisualization grayingOutvisualization,
            DebuggerShared.Hud.TextBackground.FalseTextBackgroundVisualization falseBackground,
            RedForegroundTextVisualization redForegroundTextVisualization,
            DebuggerShared.Hud.TextBackground.TrueTextBackgroundVisualization trueBackground,
            GreenForegroundTextVisualization greenForegroundTextVisualization,
            SemiTrasparentTextVisualization semiTransparent,
            BoldTextVisualization bold,
            BlackForegroundVisualization blackForeground)
        {
            try
            {
                _repository = repository;
                _grayingOutvisualization = grayingOutvisualization;
                _redForegroundTextVisualization = redForegroundTextVisualization;
                _greenForegroundTextVisualization = greenForegroundTextVisualization;
                _bold = bold;
                _blackForeground = blackForeground;
                _semiTransparent = semiTransparent;
                _trueBackground = trueBackground;
                _falseBackground = falseBackground;
                _strikethrough = strikethrough;
                _visualizationTargets = new MultiValueDictionary<IHudVisualization, VisualizationTarget>();
            }
            catch (Exception ex)
            {
                DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    "Error in MEF ctor", ex);
            }
        }

        public void Visualize(IEnumerable<VisualizationTarget> targets)
        {
            // The input is materialized once because it is enumerated more than once. An empty
            // input returns before any visualization is touched.
            var visualizationTargets = targets as VisualizationTarget[] ?? targets.ToArray();
            if (!visualizationTargets.Any()) return;

            var unreachables = new List<VisualizationTarget>();
            var trues = new List<VisualizationTarget>();
            var falses = new List<VisualizationTarget>();
            var bolds = new List<VisualizationTarget>();
            var semiTransparents = new List<VisualizationTarget>();
            var activeViewModel = _repository.ActiveVisualizationViewModel;
            foreach (var target in visualizationTargets)
            {
                var node = target.SyntaxNodeOrToken.AsNode();
                var vm = _repository.GetCorrespondingViewModel(node);
                // A target with no view model for its node, or a disabled one, gets no styling at
                // all, not even the bold operator.
                if (vm == null || !vm.IsEnabled)
                    continue;
                // A logical-not node gets a bold target covering only its OperatorToken span, for
                // example just the '!' of '!done'. This is in addition to any coloring of the
                // whole node.
                var logical = node as PrefixUnaryExpressionSyntax;
                if (logical != null && logical.IsKind(SyntaxKind.LogicalNotExpression))
                {
                    bolds.Add(new VisualizationTarget(logical, logical.OperatorToken.Span));
                }
                // The else-if chain sets precedence. An unevaluated node is never colored true or
                // false, and a node that appears in both the green and red lists counts as true.
                if (vm.UnevalutedNodes.Contains(node))
                {
                    unreachables.Add(target);
                }
                else if (vm.GreenNodes.Select(vx => vx.SyntaxNode).Contains(node))
                {
                    trues.Add(target);
                }
                else if (vm.RedNodes.Select(vx => vx.SyntaxNode).Contains(node))
                {
                    falses.Add(target);
                }

                if (vm.IsShown)
                {
                    EmphasizeActiveNode(vm, node, bolds, target, activeViewModel, semiTransparents);
                }
            }
            // Black foreground is applied to both true and false targets before the red/green or
            // background styles.
            Visualize(_blackForeground, trues);
            Visualize(_blackForeground, falses);

            // Any BooleanIndicatorStyle other than "Foreground" uses the background style.
            // Likewise, any UnreachableTextStyle other than "Gray" uses strikethrough.
            if (ElviRioSettings.Default.BooleanIndicatorStyle == "Foreground")
            {
                Visualize(_redForegroundTextVisualization, falses);
                Visualize(_greenForegroundTextVisualization, trues);
            }
            else
            {
                Visualize(_falseBackground, falses);
                Visualize(_trueBackground, trues);
            }

            Visualize(_semiTransparent, semiTransparents);
            Visualize(_bold, bolds);
            
            if(ElviRioSettings.Default.UnreachableTextStyle == "Gray")
                Visualize(_grayingOutvisualization, unreachables);
            else
                Visualize(_strikethrough, unreachables);

        }

        /// <summary>
        /// Acts only in the Simplify display type and only for the node that is vm's active vertex:
        /// that node is bolded and the text outside the active expression is dimmed. The before
        /// span runs from offset 0 to the active expression's start, and the after span from its
        /// end to the end of vm's syntax tree. For example, a 500-character tree with the active
        /// expression at 120..180 gives dimmed spans 0..120 and 180..500. Both spans are attached
        /// to the node.
        /// </summary>
        private void EmphasizeActiveNode(CompleteExpressionViewModel vm, Microsoft.CodeAnalysis.SyntaxNode node, List<VisualizationTarget> bolds, VisualizationTarget target,
            CompleteExpressionViewModel activeVM, List<VisualizationTarget> semiTransparents)
        {
            if (_repository.CurrentDisplayType != StatementDisplayType.Simplify) return;
            var vertexNode = vm.ActiveVertex.SyntaxNode;
            if (node == vertexNode)
            {
                bolds.Add(target);
                var before = Microsoft.CodeAnalysis.Text.TextSpan.FromBounds(0, activeVM.ExpressionBeingVisualized.Span.Start);
                var after = Microsoft.CodeAnalysis.Text.TextSpan.FromBounds(activeVM.ExpressionBeingVisualized.Span.End, vm.ExpressionBeingVisualized.SyntaxTree.Length);
                semiTransparents.Add(new VisualizationTarget(node, before));
                semiTransparents.Add(new VisualizationTarget(node, after));
            }
        }

        /// <summary>
        /// Records the targets before applying them, so Clear and ClearAll can find them later.
        /// </summary>
        private void Visualize(IHudVisualization visualization, IEnumerable<VisualizationTarget> targets)
        {
            _visualizationTargets.AddRange(visualization, targets);
            visualization.Visualize(targets);
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            // The keys are copied to a list because removals inside the loop change the
            // dictionary.
            foreach (var visualization in _visualizationTargets.Keys.ToList())
            {
                var visualizationTargets = _visualizationTargets[visualization];
                // Matching uses SyntaxNodeOrToken only, not span. So the operator-only and dimming
                // targets built on a cleared node are removed along with it.
                var overlappingTargets = visualizationTargets.Where(t => t.SyntaxNodeOrToken.In(targets.Select(ty => ty.SyntaxNodeOrToken))).ToList();

                overlappingTargets.ForEach(a => _visualizationTargets.Remove(visualization, a));
                visualization.Clear(overlappingTargets);
            }
        }

        public void ClearAll()
        {
            foreach (var visualization in _visualizationTargets.Keys)
            {
                visualization.Clear(_visualizationTargets[visualization]);
            }
            // The record is emptied after each visualization is cleared, so a later Clear or
            // ClearAll has nothing left to undo.
            _visualizationTargets.Clear();
        }
    }
}
