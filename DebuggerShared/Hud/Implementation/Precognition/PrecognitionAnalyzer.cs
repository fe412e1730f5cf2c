/*
 * Base class that turns each finished expression evaluation into a cached analysis of type
 * TAnalysis and republishes it. Its constructor subscribes to the evaluator's done and cleared
 * events. On done, it runs the subclass's Analyze, stores the result and raises
 * ExpressionEvaluationAnalyzed; on cleared, it drops the cache.
 * GetCurrentAnalysisOrRequestIfUnavailable returns the cached result, or triggers an evaluation
 * and returns null, with the answer arriving later through the event.
 */
using System;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Helpers;
using SafeDebuggerShared.Services;

namespace DebuggerShared.Hud.Implementation.Precognition {
    abstract class PrecognitionAnalyzer<TAnalysis> {
        protected readonly PrecognitionExpressionEvaluator _precognitionExpressionEvaluator;

        protected PrecognitionAnalyzer(PrecognitionExpressionEvaluator precognitionExpressionEvaluator) {
            _precognitionExpressionEvaluator = precognitionExpressionEvaluator;
            _precognitionExpressionEvaluator.ExpressionEvaluationDone += OnExpressionEvaluationDone;
            _precognitionExpressionEvaluator.ExpressionEvaluationCleared += OnExpressionEvaluationCleared;
        }

        /// <summary>
        /// Pairs the analysis with whether both the evaluation and the analysis succeeded.
        /// </summary>
        internal class AnalysisResult
        {
            public AnalysisResult(bool succeeded, TAnalysis analysis)
            {
                Succeeded = succeeded;
                Analysis = analysis;
            }

            public bool Succeeded { get; private set; }
            public TAnalysis Analysis { get; private set; }
        }

        private AnalysisResult CurrentAnalysis { get; set; }
        public event EventHandler<ExpressionAnalyzedEventArgs<TAnalysis>> ExpressionEvaluationAnalyzed;

        public AnalysisResult GetCurrentAnalysisOrRequestIfUnavailable()
        {
            if (CurrentAnalysis == null)
            {
                // No result is waited for here; the caller gets null now and the analysis through
                // ExpressionEvaluationAnalyzed later.
                _precognitionExpressionEvaluator.RequestEvaluation();
                return null;
            }
            return CurrentAnalysis;
        }

        protected virtual void OnExpressionEvaluationCleared(object sender, EventArgs e)
        {
            CurrentAnalysis = null;
        }

        protected virtual void OnExpressionEvaluationDone(object sender, ExpressionEvaluationDoneEventArgs e)
        {
            var analysis = Analyze(e.Succeeded, e.SemanticModel, e.Result);
            // A null analysis counts as failure even when the evaluation succeeded. The failed
            // result is still cached, so later requests do not start a new evaluation until the
            // evaluator clears.
            var succeeded = e.Succeeded && analysis != null;
            CurrentAnalysis = new AnalysisResult(succeeded, analysis);

            ExpressionEvaluationAnalyzed.Raise(this, new ExpressionAnalyzedEventArgs<TAnalysis>(succeeded, analysis));
            // This hook runs after the event subscribers have been notified.
            OnExpressionEvaluationDoneInternalImplementation();
        }

        protected virtual void OnExpressionEvaluationDoneInternalImplementation()
        {
        }

        protected abstract TAnalysis Analyze(bool succeeded, SemanticModel semanticModel, StatementVisualizationResult result);

        /// <summary>
        /// A node is analyzed only when there is one: the statement being visualized may have no parent.
        /// </summary>
        protected virtual bool ShouldAnalyze(SyntaxNode node)
        {
            return node != null;
        }
    }
}
