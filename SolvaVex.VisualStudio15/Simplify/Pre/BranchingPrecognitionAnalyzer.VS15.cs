/*
 * Predicts which branch will run for if statements, switch when clauses and switch statements that
 * contain C# 7 pattern syntax, using expression values evaluated beforehand. Other nodes go to the
 * base analyzer. Each result names the next statement to execute and the syntax nodes that will
 * not run. For a switch, labels are tried in source order, and the first matching section wins,
 * with the default section as fallback. The `_wasEvaluated` field is reset for each switch
 * analysis and filled during label matching. It is read afterwards to decide how much of each
 * unmatched section is reported.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using DataValueSharedInterfaces;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.Infrastructure.Common;
using ProfilingServerShared;

namespace SolvaVex.VisualStudio15.Simplify.Pre
{
    internal class BranchingPrecognitionAnalyzerVS15 : BranchingPrecognitionAnalyzer
    {
        /// <summary>
        /// Holds the sections whose pattern label had a value during the current switch analysis,
        /// plus the matched section. It is only valid between its reset in CreateSwitchAnalysis and
        /// the loop that follows.
        /// </summary>
        private List<SwitchSectionSyntax> _wasEvaluated;

        public BranchingPrecognitionAnalyzerVS15(PrecognitionExpressionEvaluator precognitionExpressionEvaluator,
            IRoslynServices roslyn) : base(precognitionExpressionEvaluator, roslyn)
        {
        }

        /// <summary>
        /// True when the node or any descendant is a declaration pattern, an is-pattern expression
        /// or a when clause.
        /// </summary>
        public static bool IsCsharp7Syntax(SyntaxNode node)
        {
            return node.DescendantNodesAndSelf().Any(n => n is DeclarationPatternSyntax || n is IsPatternExpressionSyntax || n is WhenClauseSyntax);
        }

        /// <summary>
        /// Nodes with pattern syntax that are not a switch, an if or a when clause produce null,
        /// meaning no prediction.
        /// </summary>
        protected override BranchingPrecognitionAnalysis CreateAnalysis(SyntaxNode expressionBeingVisualized, IList<ExpressionWithValue> values)
        {
            if (!IsCsharp7Syntax(expressionBeingVisualized))
            {
                return base.CreateAnalysis(expressionBeingVisualized, values);
            }

            return new SwitchOnType<SyntaxNode, BranchingPrecognitionAnalysis>(expressionBeingVisualized)
                .Case((SwitchStatementSyntax switchStatement) => CreateSwitchAnalysis(switchStatement, values))
                .Case((IfStatementSyntax ifStatement) => CreateIfAnalysis(ifStatement, values))
                .Case((WhenClauseSyntax whenClause) => CreateWhenAnalysis(whenClause, values))
                .Default((n) => (null));
        }

        private BranchingPrecognitionAnalysis CreateIfAnalysis(IfStatementSyntax ifStatement, IList<ExpressionWithValue> values)
        {
            // The condition's value is found by syntactic equivalence rather than by node
            // identity. A missing value or a thrown exception gives no prediction.
            var evaluation = values.FirstOrDefault(x => SyntaxFactory.AreEquivalent(x.Expression, ifStatement.Condition));
            if (evaluation?.Value == null || evaluation.Value.RepresentsThrownException)
            {
                return null;
            }

            return base.CreateAnalysis(ifStatement, evaluation.Value);
        }

        private BranchingPrecognitionAnalysis CreateWhenAnalysis(WhenClauseSyntax whenClause, IList<ExpressionWithValue> values)
        {
            var evaluation = values.FirstOrDefault(x => SyntaxFactory.AreEquivalent(x.Expression, whenClause.Condition));
            if (evaluation?.Value == null || evaluation.Value.RepresentsThrownException)
            {
                return null;
            }

            var conditionEvaluation = evaluation.Value.GetBooleanValue();
            SwitchSectionSyntax parentSection = GetParentSection(whenClause);

            // When the condition is true, execution continues at the first statement of the
            // enclosing section and nothing is marked as skipped. When it is false, every
            // statement in that section is skipped. A non-boolean value yields null.
            if (conditionEvaluation == true)
            {
                return new BranchingPrecognitionAnalysis
                {
                    PrecognitiveNextStatementToExecute = parentSection.Statements.FirstOrDefault(),
                    NonBranchingSyntaxNodes = ImmutableArray<SyntaxNode>.Empty
                };
            }
            if (conditionEvaluation == false)
            {
                return new BranchingPrecognitionAnalysis
                {
                    PrecognitiveNextStatementToExecute = null,
                    NonBranchingSyntaxNodes = parentSection.Statements.Cast<SyntaxNode>().ToImmutableArray()
                };
            }
            return null;

        }



        private BranchingPrecognitionAnalysis CreateSwitchAnalysis(SwitchStatementSyntax switchStatement, IList<ExpressionWithValue> values)
        {

            // A thrown exception anywhere among the values abandons the whole switch prediction,
            // not just one label.
            if (values.Any(ev => ev.Value != null && ev.Value.RepresentsThrownException))
            {
                return null;
            }

            // Constant case labels are compared using operators resolved at the switch's start
            // position.
            var operatorsHandler = new OperatorsHandler(new SemanticPosition(_roslyn.GetSemanticModel(switchStatement.SyntaxTree), switchStatement.SpanStart));


            _wasEvaluated = new List<SwitchSectionSyntax>();


            var labels = switchStatement.Sections.SelectMany(n => n.Labels).ToImmutableArray();

            var defaultLabel = labels.OfType<DefaultSwitchLabelSyntax>().FirstOrDefault();

            // If no label matches, the section holding the default label is used. With no default
            // either, no prediction is made.
            var matchedSection = GetMatchedSwitchSection(labels, values, operatorsHandler)
                ?? (SwitchSectionSyntax)(defaultLabel)?.Parent;

            if (matchedSection == null)
            {
                return null;
            }

            _wasEvaluated.Add(matchedSection);



            List<SyntaxNode> nonBranchingSyntaxNodes = new List<SyntaxNode>();

            // Sections that were never evaluated are reported whole. Evaluated but unmatched
            // sections report only their statements, so their labels stay visible. For example,
            // with pattern A evaluated but unmatched, B matched and C never reached, A's
            // statements and all of section C are listed.
            foreach (var section in switchStatement.Sections)
            {
                if (!_wasEvaluated.Contains(section))
                {
                    nonBranchingSyntaxNodes.Add(section);
                }
                else
                {
                    if (section != matchedSection)
                    {
                        nonBranchingSyntaxNodes.AddRange(section.Statements);
                    }
                }
            }


            return new BranchingPrecognitionAnalysis
            {
                PrecognitiveNextStatementToExecute = matchedSection.Statements.FirstOrDefault(),
                NonBranchingSyntaxNodes = nonBranchingSyntaxNodes.ToImmutableArray()
            };
        }

        private SwitchSectionSyntax GetMatchedSwitchSection(ImmutableArray<SwitchLabelSyntax> labels, IList<ExpressionWithValue> values, OperatorsHandler operatorsHandler)
        {
            // Labels are scanned in source order and the first match ends the scan. Default labels
            // are skipped here and handled by the caller.
            foreach (var label in labels)
            {
                if (label is CaseSwitchLabelSyntax caseLabel && IsMatch(caseLabel, values, operatorsHandler, out var representException))
                {
                    if (!representException)
                    {
                        return (SwitchSectionSyntax)caseLabel.Parent;
                    }
                    return null;
                }

                if (label is CasePatternSwitchLabelSyntax patternSwitchLabel && IsMatch(patternSwitchLabel, values, out representException))
                {
                    if (!representException)
                    {
                        return (SwitchSectionSyntax)patternSwitchLabel.Parent;
                    }

                    return null;
                }

            }

            return null;
        }

        private bool IsMatch(CaseSwitchLabelSyntax caseLabel, IList<ExpressionWithValue> values, OperatorsHandler operatorsHandler, out bool representException)
        {
            representException = false;
            // The switch expression's value is located by reference equality with the evaluated
            // expression node.
            var matchedVariableEvaluation = values.FirstOrDefault(ev => ev.Expression == ((SwitchStatementSyntax)caseLabel.Parent.Parent).Expression);
            if (matchedVariableEvaluation?.Value == null)
            {
                return false;
            }

            if (matchedVariableEvaluation.Value.RepresentsThrownException)
            {
                representException = true;
                return false;

            }

            // Each label's constant is evaluated once without side effects and cached per label. A
            // suffix is appended to the expression except on pre-VS14 debuggers.
            var caseValue = _switchLabelConstantValues
                .GetOrCreateValue(caseLabel, s => _debugger.EvaluateWithoutSideEffects(caseLabel.Value + (VisualStudioServices.PreVS14 ? "" : ",nse"), Consts.DEBUGGER_TIMEOUT_MILISEC));
            // A null case constant matches only a null switch value.
            if (caseValue.IsNull)
            {
                return matchedVariableEvaluation.Value.IsNull;
            }

            // The values are compared only when the switch value's runtime type is, or derives
            // from, the constant's type. For example, value 3 against `case 3` runs `==` and gives
            // true. A type mismatch or a failed operation counts as no match.
            if (matchedVariableEvaluation.Value.GetConcreteType().IsOrDerivesFrom(caseValue.GetConcreteType()))
            {
                var equalityResult = operatorsHandler.PerformBinaryOperation(SyntaxKind.EqualsEqualsToken, new List<IDataValue> { caseValue, matchedVariableEvaluation.Value });
                if (equalityResult == null)
                {
                    return false;
                }
                return equalityResult.GetBooleanValue() == true;
            }
            return false;
        }

        private bool IsMatch(CasePatternSwitchLabelSyntax caseLabel, IList<ExpressionWithValue> values, out bool representException)
        {
            representException = false;
            // The value looked up is that of the when condition when there is one, otherwise that
            // of the pattern, after removing parentheses.
            var labelNode = caseLabel.WhenClause?.Condition ?? (SyntaxNode)caseLabel.Pattern;
            labelNode = labelNode.UnwrapParenthesis();
            var matchedVariableEvaluation = values.FirstOrDefault(ev => ev.Expression == labelNode);

            if (matchedVariableEvaluation?.Value == null)
            {
                return false;
            }

            if (matchedVariableEvaluation.Value.RepresentsThrownException)
            {
                representException = true;
                return false;
            }
            // Having a value marks the section as evaluated before the match is decided. This
            // keeps an unmatched section's labels out of the skipped list.
            _wasEvaluated.Add((SwitchSectionSyntax)caseLabel.Parent);

            if (caseLabel.WhenClause != null)
            {
                return matchedVariableEvaluation.Value.GetBooleanValue() == true;
            }


            // Without a when clause, the mere presence of a pattern value counts as a match.
            return true;
        }

        private SwitchSectionSyntax GetParentSection(WhenClauseSyntax whenClause)
        {
            // Walks up the ancestors to the nearest enclosing switch section.
            var parentSwitch = whenClause.Parent;
            while (!(parentSwitch is SwitchSectionSyntax))
            {
                parentSwitch = parentSwitch.Parent;
            }

            return (SwitchSectionSyntax)parentSwitch;
        }
    }
}
