/*
 * Colors preview targets by their text. Targets whose syntax text contains "thisIsFalse" get the
 * false background, those containing "thisIsTrue" get the true background, and both groups get a
 * black foreground. A multi-value dictionary records the targets drawn on each layer. Clear uses
 * it to remove only the matching targets from each layer, and ClearAll uses it to undo every layer
 * at once.
 */
using System;
using System.Collections.Generic;
using Microsoft.Collections.Extensions;
using System.ComponentModel.Composition;
using System.Linq;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Hud.TextBackground;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;

namespace DebuggerShared.Hud.Implementation.Identifier.HudPreview.Colorizer
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PreviewSimplifyColorizerVisualization : IHudVisualization
    {
        private readonly IHudVisualization _falseBackground;
        private readonly IHudVisualization _trueBackground;
        private readonly BlackForegroundVisualization _blackForeground;
        /// <summary>
        /// Maps each layer to the targets drawn on it. This is the only record used to undo
        /// drawing.
        /// </summary>
        private readonly MultiValueDictionary<IHudVisualization, VisualizationTarget> _visualizationTargets;

        [ImportingConstructor]
        public PreviewSimplifyColorizerVisualization(PreviewFalseTextBackgroundVisualization falseBackground,
                                                     PreviewTrueTextBackgroundVisualization trueBackground,
                                                     BlackForegroundVisualization blackForeground)
        {
            try
            {
                _trueBackground = trueBackground;
                _falseBackground = falseBackground;
                _blackForeground = blackForeground;
                _visualizationTargets = new MultiValueDictionary<IHudVisualization, VisualizationTarget>();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public void Visualize(IEnumerable<VisualizationTarget> targets)
        {
            // The input is reused when it is already an array, so the sequence is enumerated only
            // once.
            VisualizationTarget[] visualizationTargets = targets as VisualizationTarget[] ?? targets.ToArray();
            if(!visualizationTargets.Any())
            {
                return;
            }
            var trueVisualizationTargets = new List<VisualizationTarget>();
            var falseVisualizationTargets = new List<VisualizationTarget>();
            foreach (var visualizationTarget in visualizationTargets)
            {
                // Matching is by substring, so a name such as thisIsTrueValue also matches, and a
                // text holding both markers goes into both lists.
                var text = visualizationTarget.SyntaxNodeOrToken.AsNode().ToString();
                if(text.Contains("thisIsFalse"))
                {
                    falseVisualizationTargets.Add(visualizationTarget);
                }
                if (text.Contains("thisIsTrue"))
                {
                    trueVisualizationTargets.Add(visualizationTarget);
                }
            }

            Visualize(_falseBackground, falseVisualizationTargets);
            Visualize(_trueBackground, trueVisualizationTargets);
            // Union removes duplicates, so a target in both lists gets the foreground once. A
            // target matching neither marker is not drawn at all.
            Visualize(_blackForeground, trueVisualizationTargets.Union(falseVisualizationTargets));
        }

        private void Visualize(IHudVisualization visualization, IEnumerable<VisualizationTarget> targets)
        {
            // Targets are recorded before drawing, so a later Clear or ClearAll can find them.
            _visualizationTargets.AddRange(visualization, targets);
            visualization.Visualize(targets);
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            // The keys are copied to a list because the Remove below changes the dictionary during
            // the walk.
            foreach (var vis in _visualizationTargets.Keys.ToList())
            {
                // Picks the targets on this layer whose node or token appears among the requested
                // targets.
                var toClear = _visualizationTargets[vis].Where(t => t.SyntaxNodeOrToken.In(targets.Select(ty => ty.SyntaxNodeOrToken))).ToList();
                toClear.ForEach(a => _visualizationTargets.Remove(vis, a));
                vis.Clear(toClear);
            }
        }

        public void ClearAll()
        {
            foreach(var key in _visualizationTargets.Keys)
            {
                key.Clear(_visualizationTargets[key]);
            }
            // The dictionary is emptied only after every layer has been cleared, so the next
            // Visualize starts with no record.
            _visualizationTargets.Clear();
        }
    }
}
