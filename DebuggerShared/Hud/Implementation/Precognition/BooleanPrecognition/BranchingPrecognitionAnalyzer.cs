using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DataValueSharedInterfaces;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Services;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;
using static DebuggerShared.Package.VisualizerShared;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    internal class BranchingPrecognitionAnalyzer : PrecognitionAnalyzer<BranchingPrecognitionAnalysis>
    {
        protected readonly IRoslynServices _roslyn;
        protected readonly Debugger4 _debugger;

        protected readonly Dictionary<CaseSwitchLabelSyntax, IDataValue> _switchLabelConstantValues;

        protected readonly Dictionary<SyntaxNode, BranchingPrecognitionAnalysis> _expressionToAnalysisResultMap;

        public BranchingPrecognitionAnalyzer(PrecognitionExpressionEvaluator precognitionExpressionEvaluator, IRoslynServices roslyn) : base(precognitionExpressionEvaluator)
        {
            try
            {
                _roslyn = roslyn;
                _debugger = (Debugger4) VisualStudioServices.Dte.Debugger;
                _switchLabelConstantValues = new Dictionary<CaseSwitchLabelSyntax, IDataValue>();
                _expressionToAnalysisResultMap = new Dictionary<SyntaxNode, BranchingPrecognitionAnalysis>();

                VisualStudioEvents.DebuggerEnterDesignMode += (a, b) => { _switchLabelConstantValues.Clear();};
            }
            catch (Exception e)
            {
                global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
            }
        }

        protected override BranchingPrecognitionAnalysis Analyze(bool succeeded, SemanticModel semanticModel, StatementVisualizationResult result)
        {
            if (!succeeded) return null;
            var analysis = Analyze(result.ExpressionBeingVisualized, result.ExpressionValues);
            _expressionToAnalysisResultMap.Add(result.ExpressionBeingVisualized, analysis);
            return analysis;
        }

        public BranchingPrecognitionAnalysis Analyze(SyntaxNode expressionBeingVisualized, IList<ExpressionWithValue> expressionValues)
        {
            var expressionOrParent = expressionBeingVisualized as SwitchStatementSyntax ?? expressionBeingVisualized.Parent;
            if (!ShouldAnalyze(expressionOrParent)) return null; 
            return CreateAnalysis(expressionOrParent, expressionValues);
        }

        public BranchingPrecognitionAnalysis GetOrCreatreAnalysisForExpression(SyntaxNode expressionBeingVisualized, IList<ExpressionWithValue> expressionValues)
        {
            return _expressionToAnalysisResultMap.TryGetValue(expressionBeingVisualized, out BranchingPrecognitionAnalysis analysis) ? analysis : Analyze(expressionBeingVisualized, expressionValues);
        }

        protected virtual BranchingPrecognitionAnalysis CreateAnalysis(SyntaxNode expressionBeingVisualized, IList<ExpressionWithValue> values)
        {
            return new Extension_Methods.DotNet_Extensions.SwitchOnType<SyntaxNode, BranchingPrecognitionAnalysis>(expressionBeingVisualized)
                .Case<CatchFilterClauseSyntax>(n => CreateAnalysis(n, GetValueForNode(values, n.FilterExpression)))
                .Case<IfStatementSyntax>(n => CreateAnalysis(n, GetValueForNode(values, n.Condition)))
                .Case<SwitchStatementSyntax>(n => CreateAnalysis(n, GetValueForNode(values, n.Expression)))
                .Case<WhileStatementSyntax>(n => CreateAnalysis(n, GetValueForNode(values, n.Condition)))
                .Default(_ => null); 
        }

        private BranchingPrecognitionAnalysis CreateAnalysis(SwitchStatementSyntax statement, IDataValue value) 
        {
            var allLabels = statement.Sections.SelectMany(n => n.Labels).ToImmutableArray();
            var allCaseLabels = allLabels.OfType<CaseSwitchLabelSyntax>().ToImmutableArray();

            var position = new SemanticPosition(_roslyn.GetSemanticModel(statement.SyntaxTree), statement.SpanStart);
            var operatorsHandler = new OperatorsHandler(position);
           
            SwitchLabelSyntax match = allCaseLabels.FirstOrDefault(caseLabel => IsMatch(caseLabel, value, operatorsHandler));

            if (match == null) 
                match = allLabels.OfType<DefaultSwitchLabelSyntax>().FirstOrDefault();

            if (match == null)
                return null;
            
            return new BranchingPrecognitionAnalysis
            {
                PrecognitiveNextStatementToExecute = statement.Sections.Where(s => s.Labels.Any(l => l.Contains(match))).Select(s => s.Statements.First()).
                    FirstOrDefault(),
                NonBranchingSyntaxNodes = statement.Sections.Except(match.Parent.Yield()).
                    ToImmutableArray()
            };
        }

        protected virtual bool IsMatch(CaseSwitchLabelSyntax caseLabel, IDataValue value, OperatorsHandler operatorsHandler)
        {
            var constantValue = _switchLabelConstantValues.GetOrCreateValue(caseLabel,
                s => _debugger.EvaluateWithoutSideEffects($"{caseLabel.Value}{(VisualStudioServices.PreVS14 ? "" : ",nse")}", Consts.DEBUGGER_TIMEOUT_MILISEC));
            var evaluationResult = operatorsHandler.PerformBinaryOperation(SyntaxKind.EqualsExpression,
                new List<IDataValue> {value, constantValue}).GetBooleanValue();
            return evaluationResult == true;
        }

        private static BranchingPrecognitionAnalysis CreateAnalysis(CatchFilterClauseSyntax statement, IDataValue value)
        {
            var success = value.GetBooleanValue();

            var catchClause = (CatchClauseSyntax) statement.Parent;

            if (success == true)
            {
                var tryStatement = (TryStatementSyntax) catchClause.Parent;
                return new BranchingPrecognitionAnalysis()
                {
                    PrecognitiveNextStatementToExecute = catchClause.Block,
                    NonBranchingSyntaxNodes = tryStatement.Catches.Where(c => c.SpanStart > statement.SpanStart).ToImmutableArray<SyntaxNode>()
                };
            }
            if (success == false && catchClause.Block != null)
            {
                return new BranchingPrecognitionAnalysis() { NonBranchingSyntaxNodes = ImmutableArray.Create<SyntaxNode>(catchClause.Block) };
            }

            return null;
        }

        private static BranchingPrecognitionAnalysis CreateAnalysis(WhileStatementSyntax statement, IDataValue value)
        {
            var success = value.GetBooleanValue();
            if (success == true)
            {
                return new BranchingPrecognitionAnalysis
                {
                    PrecognitiveNextStatementToExecute = statement.Statement,
                    NonBranchingSyntaxNodes = ImmutableArray<SyntaxNode>.Empty
                };
            }
            else if (success == false)
            {
                return new BranchingPrecognitionAnalysis
                {
                    PrecognitiveNextStatementToExecute = FindNextStatementAfter(statement),
                    NonBranchingSyntaxNodes = ImmutableArray.Create<SyntaxNode>(statement.Statement)
                };
            }
            return null;
        }

        private IDataValue GetValueForNode(IList<ExpressionWithValue> values, SyntaxNode node)
        {
            return values.FirstOrDefault(x => x.Expression == node)?.Value;
        }


        protected BranchingPrecognitionAnalysis CreateAnalysis(IfStatementSyntax statement, IDataValue value)
        {
            var success = value.GetBooleanValue();
            if (success == true)
            {
                return new BranchingPrecognitionAnalysis
                {
                    PrecognitiveNextStatementToExecute = statement.Statement,
                    NonBranchingSyntaxNodes = statement.Else == null ?
                        ImmutableArray<SyntaxNode>.Empty :
                        ImmutableArray.Create<SyntaxNode>(statement.Else.Statement)
                };
            }
            else if (success == false)
            {
                return new BranchingPrecognitionAnalysis
                {
                    PrecognitiveNextStatementToExecute = statement.Else ?? FindNextStatementAfter(statement),
                    NonBranchingSyntaxNodes = ImmutableArray.Create<SyntaxNode>(statement.Statement)
                };
            }
            return null;
        }

        private static SyntaxToken? GetCloseBraceToken(SyntaxNode block)
        {
            return new Extension_Methods.DotNet_Extensions.SwitchOnType<SyntaxNode, SyntaxToken?>(block)
                .Case<BlockSyntax>(n => n.CloseBraceToken)
                .Case<SwitchSectionSyntax>(n => ((SwitchStatementSyntax) n.Parent).CloseBraceToken)
                .Default(_ => null);
        }

        public static SyntaxNodeOrToken FindNextStatementAfter(SyntaxNode node)
        {
            var parent =
                node.AncestorsAndSelf(true).FirstOrDefault(c => c is BlockSyntax || c is SwitchSectionSyntax);
           
            if (parent == null)
            {
                return null;
            }

            var next = parent.ChildNodes().FirstOrDefault(c => c.SpanStart > node.SpanStart);
            if (next != null)
            {
                return next;
            }
          
            var closeBrace = GetCloseBraceToken(parent);

            if (closeBrace != null)
            {
                return closeBrace.Value;
            }
           
            return null;
        }

        protected override void OnExpressionEvaluationCleared(object sender, EventArgs e)
        {
            base.OnExpressionEvaluationCleared(sender, e);

            var parseData = DebugController.GetUpdatedParseData();
            var nextStatement = parseData?.NextStatementToExecute;
            
            if (nextStatement == null || nextStatement is SwitchStatementSyntax || nextStatement.AncestorsAndSelf(true).Any(node => node is SwitchSectionSyntax))
            {
               return;
            }

            _expressionToAnalysisResultMap.Clear();
        }

        protected override void OnExpressionEvaluationDone(object sender, ExpressionEvaluationDoneEventArgs e)
        {
            _expressionToAnalysisResultMap.Clear();
            base.OnExpressionEvaluationDone(sender, e);
        }
    }
}
