/*
 * A HUD controller that marks the expression that the exception analysis reports as throwing. It
 * passes the analyzer, the text-warning visualization and a coordinator obtained from the factory
 * to the generic precognition base. The only things it adds are the choice of nodes and the name
 * of the setting that enables it.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ExceptionPrecognitionClassifierHudController :
        PrecognitionHudController<ExceptionPrecognitionAnalysis>
    {


        [ImportingConstructor]
        public ExceptionPrecognitionClassifierHudController(ExceptionPrecognitionAnalyzer exceptionPrecognitionAnalyzer,
            OpenTextViewCollection textViewCollection, DebugController debugController,
            DelayedDispatcherActionRunner delayedActionRunner, ExceptionPrecognitionTextWarningVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory)
            : base(exceptionPrecognitionAnalyzer, textViewCollection, debugController, delayedActionRunner,
                   visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
        }

		/// <summary>
		/// Yields nothing when the analysis found no throwing expression, and otherwise yields
		/// exactly that one node, so at most one span is marked.
		/// </summary>
		protected override IEnumerable<SyntaxNodeOrToken> GetUpdatedNodes(ExceptionPrecognitionAnalysis analysis)
        {
            if (analysis.ThrowingExpression == null)
            {
                yield break;
            }

            yield return analysis.ThrowingExpression;
	    }

        /// <summary>
        /// ExceptionPrecognitionHudController returns the same setting name, so a single setting
        /// controls both controllers.
        /// </summary>
        protected override string ShouldBeEnabledSettingName()
        {
            return "IsExceptionAnnotationEnabled";
        }
    }
}
