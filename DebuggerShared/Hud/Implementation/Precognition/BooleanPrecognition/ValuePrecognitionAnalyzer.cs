/*
 * Turns expression evaluation results handled by the PrecognitionAnalyzer base into value
 * predictions. Analyze gets a success flag. A failure yields null, while a success wraps the
 * result and its visualized expression in a ValuePrecognitionAnalysis.
 * ValuePrecognitionInitializer consumes these analyses through the ExpressionEvaluationAnalyzed
 * event.
 */
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.StatementsVisualization;
using SafeDebuggerShared.Helpers;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class ValuePrecognitionAnalyzer : PrecognitionAnalyzer<ValuePrecognitionAnalysis>
    {
        [ImportingConstructor]
        public ValuePrecognitionAnalyzer(PrecognitionExpressionEvaluator precognitionExpressionEvaluator) : base(precognitionExpressionEvaluator)
        {
        }

        protected override ValuePrecognitionAnalysis Analyze(bool succeeded, SemanticModel semanticModel, StatementVisualizationResult result)
        {
            if (!succeeded)
            {
                return null;
            }

            return CreateAnalysis(semanticModel, result, result.ExpressionBeingVisualized);
        }

        private ValuePrecognitionAnalysis CreateAnalysis(SemanticModel semanticModel, StatementVisualizationResult result, SyntaxNode expression)
        {
         
            if (ShouldAnalyzeNextStatement(semanticModel, expression, result))
            {
                return new ValuePrecognitionAnalysis(expression, result);
            }

            return null;
        }

        /// <summary>
        /// Returns true for every input. So CreateAnalysis never returns null, and every successful
        /// evaluation yields an analysis.
        /// </summary>
        private bool ShouldAnalyzeNextStatement(SemanticModel semanticModel, SyntaxNode expression,
            StatementVisualizationResult result)
        {
            return true;
        }
    }
}
