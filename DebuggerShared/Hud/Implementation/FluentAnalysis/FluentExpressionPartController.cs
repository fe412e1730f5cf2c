using System;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Suspendables;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// Starts the LINQ analysis at a break: when the values of the next statement are analyzed, it hands them to
    /// the orchestrator, which finds the queries in the statement, splits them into parts and counts their items in the
    /// debuggee; it then shows each part's counter under its operator.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionPartController : HudVisualizationControllerBase
    {
        private readonly ValuePrecognitionAnalyzer _valuePrecognitionAnalyzer;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;

        [ImportingConstructor]
        public FluentExpressionPartController(ValuePrecognitionAnalyzer valuePrecognitionAnalyzer, IFluentExpressionOrchestrator fluentOrchestrator,
            IFluentPartState fluentPartState, OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, FluentExpressionPartVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _valuePrecognitionAnalyzer = valuePrecognitionAnalyzer;
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;

                _valuePrecognitionAnalyzer.ExpressionEvaluationAnalyzed += OnExpressionAnalyzed;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// A part of a query under the caret is selected: the other HUDs of the statement give way to it.
        /// </summary>
        public bool Active => _fluentPartState.Active;

        protected override void InitiateHudUpdate()
        {
            var analysisResult = _valuePrecognitionAnalyzer.GetCurrentAnalysisOrRequestIfUnavailable();
            if (analysisResult != null)
            {
                Update(analysisResult.Succeeded, analysisResult.Analysis);
            }
        }

        protected override string ShouldBeEnabledSettingName()
        {
            return "IsElviRioLinqEnabled";
        }

        private void OnExpressionAnalyzed(object sender, ExpressionAnalyzedEventArgs<ValuePrecognitionAnalysis> e)
        {
            Update(e.Succeeded, e.Analysis);
        }

        private void Update(bool succeeded, ValuePrecognitionAnalysis analysis)
        {
            if (!IsEnabled)
            {
                return;
            }

            ClearAll();
            _fluentOrchestrator.Update(_debugController.GetUpdatedParseData(), succeeded ? analysis : null);

            UpdateCurrentTargets(_fluentPartState.Parts.Select(p => p.OriginalPartVisualizationTargetWithEndTextSpan).ToImmutableHashSet());
        }
    }
}
