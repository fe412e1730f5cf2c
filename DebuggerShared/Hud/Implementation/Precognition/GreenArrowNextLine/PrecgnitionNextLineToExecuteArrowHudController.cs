/*
 * Places the green arrow at the statement that branching precognition predicts will run next. The
 * constructor gets the analyzer from the version-specific language service, and the base
 * PrecognitionHudController passes each analysis to GetUpdatedNodes, which yields at most that one
 * statement. GetTextBounds moves the arrow when the predicted node is a block whose opening brace
 * shares a line with its control statement.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Suspendables;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Hud.Implementation.Precognition.GreenArrowNextLine
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class PrecgnitionNextLineToExecuteArrowHudController : PrecognitionHudController<BranchingPrecognitionAnalysis>
    {
        /// <summary>
        /// The factory's service is cast to ILanguageServiceVersionSpecific to reach the branching
        /// analyzer; a service of any other type makes this cast throw.
        /// </summary>
        [ImportingConstructor]
        public PrecgnitionNextLineToExecuteArrowHudController(ILanguageServiceFactory factory, OpenTextViewCollection textViewCollection, 
            DebugController debugController, 
            DelayedDispatcherActionRunner delayedActionRunner, GreenArrowVisualization visualization,
            VisualizationCoordinatorFactory visualizationCoordinatorFactory, 
            PrecognitionExpressionEvaluator precognitionExpressionEvaluator, IRoslynServices roslyn)
            : base(((ILanguageServiceVersionSpecific)factory.GetOrCreate()).GetOrCreateBranchingPrecognitionAnalyzer(precognitionExpressionEvaluator, roslyn), textViewCollection, debugController, delayedActionRunner, visualization, visualizationCoordinatorFactory.GetVisualizationCoordinator())
        {
        }

        protected override IEnumerable<SyntaxNodeOrToken> GetUpdatedNodes(BranchingPrecognitionAnalysis analysis)
        {
            SyntaxNodeOrToken nextStatement = analysis.PrecognitiveNextStatementToExecute;
            // With no prediction the sequence is empty, so no arrow is drawn.
            if (nextStatement != null)
            {
                yield return nextStatement;
            }
        }

        protected override TextSpan GetTextBounds(SyntaxNodeOrToken n)
        {
            if (n.AsNode() is BlockSyntax bs)
            {
                SyntaxTree t = bs.SyntaxTree;
                var controlStatementPosition = t.GetDebuggerPosition(bs.Parent.SpanStart);
                var curlyPos = t.GetDebuggerPosition(bs.OpenBraceToken.SpanStart);
                if (controlStatementPosition.Line == curlyPos.Line)
                {
                    var pos = new DebuggerPosition(curlyPos.Line + 1, controlStatementPosition.Column);
                    return new TextSpan(t.GetPosition(pos), 0);
                }
            }
            return base.GetTextBounds(n);
        }
    }
}
