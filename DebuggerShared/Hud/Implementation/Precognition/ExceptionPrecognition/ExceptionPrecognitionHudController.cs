/*
 * Shows a floating inter-line warning when the exception analysis predicts that the statement
 * about to run will throw. The constructor gets an exception interceptor from its factory and
 * subscribes to the analyzer, so every finished analysis calls Initiate. GetNodesImpl clears the
 * earlier visuals and then yields the throwing expression only when CanVisualize passes.
 * GetTextBounds widens the displayed span to the whole statement at the debugger position.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    [Export(typeof(ExceptionPrecognitionHudController))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ExceptionPrecognitionHudController : InterLineHudVisualizationController
    {
        private readonly IExceptionInterceptor _exceptionInterceptor;
        private readonly ExceptionPrecognitionAnalyzer _exceptionPrecognitionAnalyzer;

        [ImportingConstructor]
        public ExceptionPrecognitionHudController(OpenTextViewCollection openTextViewCollection,
            DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner,
            ExceptionPrecognitionFloatingVisualization visualization,
            ExceptionInterceptorFactory factory,
            ExceptionPrecognitionAnalyzer exceptionPrecognitionAnalyzer,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(openTextViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
            try
            {
                _exceptionInterceptor = factory.GetOrCreate();
                _exceptionPrecognitionAnalyzer = exceptionPrecognitionAnalyzer;
                // The handler ignores the event arguments, so any analysis completion triggers
                // Initiate, whether or not it succeeded.
                _exceptionPrecognitionAnalyzer.ExpressionEvaluationAnalyzed += delegate { Initiate(); };
            }
            catch (Exception e)
            {
                // The exception's own message is used as the log text, and no error UI is shown.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            }
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetNodesImpl(DebuggerBreakParseData parseData)
        {
            // Clearing first removes the warning from the previous pass, even when nothing is
            // yielded below.
            ClearAll();
            // This result is dereferenced only after CanVisualize has confirmed that a result
            // exists and succeeded.
            var analysis = _exceptionPrecognitionAnalyzer.GetCurrentAnalysisOrRequestIfUnavailable();
            var nextStatementToExecute = parseData.NextStatementToExecute;
            if (CanVisualize(nextStatementToExecute))
            {
                yield return analysis.Analysis.ThrowingExpression.ToSyntaxNodeOrToken();
            }
        }

        protected override TextSpan GetTextBounds(SyntaxNodeOrToken n)
        {
            // The node argument is ignored. The bounds come from freshly updated parse data, as
            // the span of the statement that SimplifyStatementFinder finds at the debugger
            // position.
            var updatedParseData = _debugController.GetUpdatedParseData();
            return SimplifyStatementFinder.GetStatement(updatedParseData.SemanticModel, updatedParseData.DebuggerPostion).Span;
        }

        /// <summary>
        /// Returns true only when all of these hold: there is a next statement, an analysis result
        /// exists and succeeded, the interceptor reports no exception in scope, the state is
        /// ExceptionImminent, and the coordinator lets this controller show the throwing
        /// expression.
        /// </summary>
        private bool CanVisualize(SyntaxNode nextStatementToExecute)
        {
            if (nextStatementToExecute != null)
            {
                var analysisResult = _exceptionPrecognitionAnalyzer.GetCurrentAnalysisOrRequestIfUnavailable();
                // When the result is missing or failed, nothing is shown for this pass.
                if (analysisResult == null || analysisResult.Succeeded == false)
                {
                    return false;
                }

                // Because && short-circuits, the coordinator is consulted only after both earlier
                // checks pass.
                if (!_exceptionInterceptor.IsThereExceptionInScope() &&
                    IsExceptionAboutToHappen(analysisResult) &&
                    VisualizationCoordinator.CanVisualize(this, analysisResult.Analysis.ThrowingExpression))
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsExceptionAboutToHappen(PrecognitionAnalyzer<ExceptionPrecognitionAnalysis>.AnalysisResult preAnalysis)
        {
            // Every other ImminentExceptionState value counts as not imminent.
            return preAnalysis.Analysis.State == ImminentExceptionState.ExceptionImminent;
        }

        protected override string ShouldBeEnabledSettingName()
        {
            // ExceptionPrecognitionClassifierHudController uses the same setting name, so one
            // setting toggles both controllers.
            return "IsExceptionAnnotationEnabled";
        }
    }
}
