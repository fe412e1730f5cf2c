/*
 * A composite HUD visualization that draws every target twice, once as a hover background and once
 * as semi-bold text, by passing the targets to two injected visualizations. It records which
 * targets it sent to each one in a multi-value dictionary keyed by visualization. Clear uses that
 * record to remove only matching targets, and ClearAll uses it to undo everything drawn. Clear
 * matches targets by their syntax node or token, not by target identity.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Hud.TextBackground;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.CodeAnalysis;
using Microsoft.Collections.Extensions;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis.Hover
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionHoverVisualization : IHudVisualization
    {
        private readonly IFluentPartState _fluentPartState;
        private readonly HoverTextBackgroundVisualization _hoverTextBackgroundVisualization;
        private readonly SemiBoldTextVisualization _boldVisualization;
        /// <summary>
        /// For each child visualization, the targets it has drawn so far. Both clear methods take
        /// what to remove from here.
        /// </summary>
        private readonly MultiValueDictionary<IHudVisualization, VisualizationTarget> _visualizationTargets;

        [ImportingConstructor]
        public FluentExpressionHoverVisualization(IFluentPartState fluentPartState, HoverTextBackgroundVisualization hoverTextBackgroundVisualization, SemiBoldTextVisualization  boldVisualization)
        {
            // If construction throws, the error is logged and swallowed, and any field after the
            // failing step stays null.
            try
            {
                _fluentPartState = fluentPartState;
                _hoverTextBackgroundVisualization = hoverTextBackgroundVisualization;
                _boldVisualization = boldVisualization;
                _visualizationTargets = new MultiValueDictionary<IHudVisualization, VisualizationTarget>();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Visualize(IEnumerable<VisualizationTarget> targets)
        {
            // Both lists receive every target, and the incoming sequence is enumerated only once
            // for the two children.
            var backgroundTargets = new List<VisualizationTarget>();
            var boldTargets = new List<VisualizationTarget>();
            foreach (var target in targets)
            {
                backgroundTargets.Add(target);
                boldTargets.Add(target);
            }
            Visualize(_hoverTextBackgroundVisualization, backgroundTargets);
            Visualize(_boldVisualization, boldTargets);
        }

        /// <summary>
        /// The record is updated before drawing so that it matches what was sent to the child,
        /// which Clear and ClearAll rely on.
        /// </summary>
        private void Visualize(IHudVisualization visualization, IEnumerable<VisualizationTarget> targets)
        {
            _visualizationTargets.AddRange(visualization, targets);
            visualization.Visualize(targets);
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            // The keys are copied with ToList because the Remove calls below change the dictionary
            // during the loop.
            foreach (var visualization in _visualizationTargets.Keys.ToList())
            {
                // A stored target matches when its SyntaxNodeOrToken appears among those of the
                // passed targets. The passed sequence is projected again for each stored target,
                // so it must be safe to enumerate more than once.
                var visualizationTargets = _visualizationTargets[visualization].Where(t => t.SyntaxNodeOrToken.In(targets.Select(ty=> ty.SyntaxNodeOrToken))).ToList();
                visualizationTargets.ForEach(target=>_visualizationTargets.Remove(visualization, target));
                visualization.Clear(visualizationTargets);
            }
        }

        /// <summary>
        /// Each child clears everything recorded for it, and only after the loop is the whole
        /// record emptied, since the dictionary cannot change while its keys are enumerated.
        /// </summary>
        public void ClearAll()
        {
            foreach (var visualization in _visualizationTargets.Keys)
            {
                visualization.Clear(_visualizationTargets[visualization]);
            }
            _visualizationTargets.Clear();
        }
    }
}
