/*
 * Builds HUD targets from the debugger's current parse data. A subclass picks the nodes in
 * GetNodes, each node becomes a target through CreateTarget, and the set goes to
 * UpdateCurrentTargets.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud
{
    public abstract class SimpleHudVisualizationController : HudVisualizationControllerBase
    {
        protected SimpleHudVisualizationController(OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, IHudVisualization visualization, IVisualizationCoordinator visualizationCoordinator) : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinator)
        {
        }

        /// <summary>
        /// Called only with non-null parse data.
        /// </summary>
        protected abstract IEnumerable<SyntaxNodeOrToken> GetNodes(DebuggerBreakParseData parseData);

        protected override void InitiateHudUpdate()
        {
            UpdateCurrentTargets(GetUpdatedTargets());
        }

        ImmutableHashSet<VisualizationTarget> GetUpdatedTargets()
        {
            var parseData = _debugController.GetUpdatedParseData();

            // Missing parse data yields an empty set, which makes UpdateCurrentTargets clear every
            // target it was showing when enabled.
            return parseData != null ? ImmutableHashSet.ToImmutableHashSet(GetNodes(parseData).Select(CreateTarget)) : ImmutableHashSet<VisualizationTarget>.Empty;
        }
    }
}
