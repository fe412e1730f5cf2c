/*
 * Styles the invocation parts of a fluent expression in the editor according to IFluentPartState,
 * and implements IHudVisualization by delegating to five underlying visualizations. For each
 * incoming target that matches a selected invocation part, Visualize sorts it into background,
 * foreground, bold, semi-transparent and strikethrough lists and passes each list on. Every target
 * handed to a visualization is recorded in a multi-value dictionary keyed by that visualization.
 * Clear and ClearAll use that record to undo exactly what was drawn, so targets drawn outside this
 * class are never cleared here.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.FluentAnalysis;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Hud.TextBackground;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.Collections.Extensions;
using Microsoft.CodeAnalysis.Text;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis.Colorizer
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionColorizerVisualization : IHudVisualization
    {
        private readonly IFluentPartState _fluentPartState;
        private readonly SelectedTextBackgroundVisualization _selectedPartTextBackground;
        private readonly StrikethroughTextVisualization _strikethrough;
        private readonly SemiTrasparentTextVisualization _semiTransparentVisualization;
        private readonly BoldTextVisualization _boldVisualization;
        /// <summary>
        /// Resolved lazily from the component model on the first Visualize call; if that yields
        /// null, the lookup is retried on the next call and background highlighting is skipped
        /// meanwhile.
        /// </summary>
        private IFluentPartResultsViewerDispatcher _fluentPartResultsViewerDispatcher;
        private readonly SelectedFluentOperatorForegroundTextVisualization _selectedPartTextVisualization;
        private readonly MultiValueDictionary<IHudVisualization, VisualizationTarget> _visualizationTargets;

        [ImportingConstructor]
        public FluentExpressionColorizerVisualization(
            IFluentPartState fluentPartState,
            SelectedTextBackgroundVisualization selectedPartTextBackground, 
            StrikethroughTextVisualization strikethrough,
            SelectedFluentOperatorForegroundTextVisualization selectedPartTextVisualization, 
            SemiTrasparentTextVisualization semiTransparentVisualization, 
            BoldTextVisualization boldVisualization)
        {
            // On an exception the error is only logged, leaving later fields unassigned.
            try
            {
                _fluentPartState = fluentPartState;
                _selectedPartTextBackground = selectedPartTextBackground;
                _strikethrough = strikethrough;
                _selectedPartTextVisualization = selectedPartTextVisualization;
                _semiTransparentVisualization = semiTransparentVisualization;
                _boldVisualization = boldVisualization;
                _visualizationTargets = new MultiValueDictionary<IHudVisualization, VisualizationTarget>();

            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }
  
        public void Visualize(IEnumerable<VisualizationTarget> targets)
        {
            var unreachableTargets = new List<VisualizationTarget>();
            var selectedTargets = new List<VisualizationTarget>();
            var backgroundTargets = new List<VisualizationTarget>();
            var semiTransparentTargets = new List<VisualizationTarget>();
            var bold = new List<VisualizationTarget>();

            if (_fluentPartResultsViewerDispatcher == null)
            {
                _fluentPartResultsViewerDispatcher = VisualStudioServices.ComponentModel.GetService<IFluentPartResultsViewerDispatcher>();
            }

            foreach (var visualizationTarget in targets)
            {
                // Matching is by equality with the part's name-and-parameters target; targets with
                // no matching selected part get no styling.
                var fluentPart = _fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.InvocationNameAndParametersVisualizationTarget == visualizationTarget);
                if (fluentPart != null)
                {
                    // The background needs both a visible results viewer and a part that is
                    // selected or lies between the selected and pinned parts.
                    if (IsSelectedOrPartOfMultiOperation(fluentPart) &&
                        _fluentPartResultsViewerDispatcher != null && _fluentPartResultsViewerDispatcher.IsVisible)
                    {
                        backgroundTargets.Add(visualizationTarget);
                    }

                    if (fluentPart.IsSelected)
                    {
                        // The foreground highlight covers only the invocation name, while bold
                        // covers the name together with its parameters.
                        var nameTarget = fluentPart.InvocationNameVisualizationTarget;

                        selectedTargets.Add(nameTarget);
                        bold.Add(visualizationTarget);

                        // Dims everything in the syntax tree outside the query: for a tree of
                        // length 500 and a query spanning 120 to 180, the spans are 0 to 120 and
                        // 180 to 500.
                        var before = TextSpan.FromBounds(start: 0, end: fluentPart.OriginalLinqQuery.Span.Start);
                        var after = TextSpan.FromBounds(start: fluentPart.OriginalLinqQuery.Span.End,
                            end: fluentPart.OriginalLinqQuery.SyntaxTree.Length);

                        semiTransparentTargets.Add(new VisualizationTarget(fluentPart.OriginalLinqQuery, before));
                        semiTransparentTargets.Add(new VisualizationTarget(fluentPart.OriginalLinqQuery, after));
 
                    }

                    if (fluentPart.Reachability == FluentPartReachability.NotReachable)
                    {
                        unreachableTargets.Add(visualizationTarget);
                    }
                }
            }

            Visualize(_semiTransparentVisualization, semiTransparentTargets);
            Visualize(_strikethrough, unreachableTargets);
            Visualize(_selectedPartTextBackground, backgroundTargets);
            Visualize(_selectedPartTextVisualization, selectedTargets);
            Visualize(_boldVisualization, bold);

        }

        private bool IsSelectedOrPartOfMultiOperation(FluentPart part)
        {
            if (part.IsSelected) return true;

            var pinnedPart = _fluentPartState.PinnedPart;
            if (pinnedPart == null) return false;

            var selectedPart = _fluentPartState.SelectedPart;

            // Inclusive range between the selected and pinned parts in either order: selected 2
            // and pinned 5, or selected 5 and pinned 2, both include parts 2 through 5.
            return ((part.OperationIndex >= selectedPart.OperationIndex &&
                        part.OperationIndex <= pinnedPart.OperationIndex)
                    ||
                    (part.OperationIndex <= selectedPart.OperationIndex &&
                         part.OperationIndex >= pinnedPart.OperationIndex));
        }

     
        private void Visualize(IHudVisualization visualization, IEnumerable<VisualizationTarget> targets)
        {
            // Recorded before drawing so Clear and ClearAll can later remove exactly these targets
            // from this visualization.
            _visualizationTargets.AddRange(visualization,targets);
            visualization.Visualize(targets);
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            // The keys are copied to a list so removing entries does not change the collection
            // being enumerated.
            foreach (var visualization in _visualizationTargets.Keys.ToList())
            {
                // Matching is by syntax node or token, not span, so both dimmed ranges built on
                // the query's node are cleared whenever that node is among the targets.
                var removeTargets = _visualizationTargets[visualization].Where(t => t.SyntaxNodeOrToken.In(targets.Select(ty => ty.SyntaxNodeOrToken))).ToList();
                removeTargets.ForEach(target =>_visualizationTargets.Remove(visualization,target));
                visualization.Clear(removeTargets);
            }
        }

        public void ClearAll()
        {
            foreach (var visualization in _visualizationTargets.Keys)
            {
                // Each visualization clears everything recorded for it, then the whole record is
                // emptied.
                visualization.Clear(_visualizationTargets[visualization]);
            }
            _visualizationTargets.Clear();
        }
    }
}
