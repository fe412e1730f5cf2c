/*
 * Bolds and underlines the tokens and nodes in the current break's debugged code whose text
 * matches a comparison candidate that is not already a comparison operand. The work runs only when
 * the comparison orchestrator raises ComparisonViewModelUpdated, so InitiateHudUpdate is empty.
 * The constructor subscribes to that event; if subscribing throws, the error is logged and the
 * controller never updates.
 */
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud.Implementation.Simplify.Colorizer;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using DebuggerShared.Visualizer.WatchTree.UI;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation
{
    internal class BoldComparisonCandidatesHudController : HudVisualizationControllerBase
    {
        private readonly ComparisonOrchestrator _comparisonOrchestrator;

        [ImportingConstructor]
        public BoldComparisonCandidatesHudController(OpenTextViewCollection textViewCollection,
                                                     DebugController debugController,
                                                     DelayedDispatcherActionRunner delayedActionRunner,
                                                     BoldUnderLinedTextVisualization visualization,
                                                     ComparisonOrchestrator comparisonOrchestrator,
                                                     VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _comparisonOrchestrator = comparisonOrchestrator;
                // This subscription is the controller's only trigger, because InitiateHudUpdate
                // does nothing.
                _comparisonOrchestrator.ComparisonViewModelUpdated += OnComparisonViewModelUpdated;
            }
            catch (System.Exception exc)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exc);
            }
        }

        private void OnComparisonViewModelUpdated(object sender, System.EventArgs e) {
            // Highlights from the previous comparison are cleared first, so they disappear even
            // when there is no parse data to recompute from.
            ClearAll();

            var currentBreakParseData = _debugController.GetUpdatedParseData();
            if (currentBreakParseData != null) {
                // Text is compared by exact string equality. For example, with candidates "a" and
                // "b" and operand "a", only nodes or tokens whose ToString() is "b" match, and
                // every occurrence of "b" matches.
                var candidates = currentBreakParseData.DebuggedCodeContext.DescendantNodesAndTokens()
                                        .Where(n =>
                                                       _comparisonOrchestrator.AllComparisonCandidates
                                                                              .Where(c => _comparisonOrchestrator.ComparisonOperands
                                                                                                                 .None(op => op.Expression.Equals(c.Name)))
                                                                              .Any(cand => cand.Name.Equals(n.ToString()))
                    
                        );

                // Each match becomes a target through CreateTarget, and the immutable set replaces
                // the current targets as a whole.
                UpdateCurrentTargets(ImmutableHashSet.CreateRange(candidates.Select(CreateTarget)));
            }
        }

        /// <summary>
        /// Left empty because updates are driven only by the orchestrator's event.
        /// </summary>
        protected override void InitiateHudUpdate()
        {
        }
    }
}
