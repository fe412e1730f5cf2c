/*
 * Base HUD controller that shows the nodes marked by a precognition analysis as targets in the
 * editor. On each HUD update, it clears all targets, then either applies the analyzer's cached
 * result or lets the analyzer request an evaluation. A requested result arrives later through
 * ExpressionEvaluationAnalyzed, whose handler applies it the same way. Subclasses decide which
 * syntax nodes or tokens to highlight through GetUpdatedNodes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.Immutable;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;
using EnvDTE;
using DebugController = SafeDebuggerShared.Visualizer.Controller.DebugController;

namespace DebuggerShared.Hud.Implementation.Precognition {
    abstract class PrecognitionHudController<TAnalysis> : HudVisualizationControllerBase {
        protected PrecognitionHudController(PrecognitionAnalyzer<TAnalysis> precognitionAnalyzer, OpenTextViewCollection textViewCollection, DebugController debugController, DelayedDispatcherActionRunner delayedActionRunner, IHudVisualization visualization, IVisualizationCoordinator visualizationCoordinator)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinator) {
            PrecognitionAnalyzer = precognitionAnalyzer;

            PrecognitionAnalyzer.ExpressionEvaluationAnalyzed += OnExpressionAnalyzed;
        }

        private PrecognitionAnalyzer<TAnalysis> PrecognitionAnalyzer { get; set; }
        
        protected override void InitiateHudUpdate() {
            // Clearing first means the HUD stays empty while an evaluation is pending, instead of
            // showing targets from an earlier statement.
            ClearAll();
            var analysisResult = PrecognitionAnalyzer.GetCurrentAnalysisOrRequestIfUnavailable();
            if (analysisResult != null) {
                UpdateHudViaAnalysis(analysisResult.Succeeded, analysisResult.Analysis);
            }
        }

        protected abstract IEnumerable<SyntaxNodeOrToken> GetUpdatedNodes(TAnalysis analysis);

        private void OnExpressionAnalyzed(object sender, ExpressionAnalyzedEventArgs<TAnalysis> e) {
            UpdateHudViaAnalysis(e.Succeeded, e.Analysis);
        }

        private void UpdateHudViaAnalysis(bool succeeded, TAnalysis analysis) {
            // A disabled HUD and a failed analysis both leave the current targets as they are,
            // which right after InitiateHudUpdate means empty.
            if (!IsEnabled)
                return;

            if (!succeeded)
                return;

            // Each node or token becomes a target, collected into an immutable hash set so equal
            // targets appear once.
            UpdateCurrentTargets(GetUpdatedNodes(analysis).Select(CreateTarget).ToImmutableHashSet());
        }
    }
}
