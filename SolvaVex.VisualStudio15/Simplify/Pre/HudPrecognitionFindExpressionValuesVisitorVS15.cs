/*
 * Extends the precognition expression-value visitor to handle C# 7 syntax: switch labels,
 * is-patterns, out/ref variable declarations and tuple deconstruction. It computes their values
 * from values obtained through the debugger and binds them through _binder. VisitSwitchStatement
 * evaluates the switch expression once and stores its value and concrete runtime type in fields.
 * The label visitors compare against those fields and write their outcome to
 * _currentCaseLabelConditionResult, which the switch loop reads after each label. Type checks rely
 * on IsOrDerivesFrom against the concrete type of a value rather than its declared type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using DataValueSharedInterfaces;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Hud.Implementation.Precognition;
using DebuggerShared.Roslyn;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using ProfilingServerShared;

namespace SolvaVex.VisualStudio15.Simplify.Pre
{
    internal class HudPrecognitionFindExpressionValuesVisitorVS15 : HudPrecognitionFindExpressionValuesVisitor
    {
        /// <summary>
        /// Set once per switch statement and read by the label visitors; the concrete type is the
        /// runtime type of the switched value.
        /// </summary>
        private IDataValue _switchOnExpressionValue;
        private ITypeSymbol _switchOnExpressionConcreteType;
        /// <summary>
        /// Outcome of the label just evaluated: true for a match, false for a failed comparison,
        /// and null when the label was skipped or its when clause had no value.
        /// </summary>
        private bool? _currentCaseLabelConditionResult;

        public HudPrecognitionFindExpressionValuesVisitorVS15(CancellationToken cancellationToken,
            SemanticModel semanticModel, Debugger4 debugger, ExpressionValueBinder binder,
            IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer) : base(
            cancellationToken, semanticModel, debugger, binder, invocationResultObtainer, sideEffectAnalyzer)
        {
        }

        protected override string FeatureName => "Value-Precognition VS15";

        public override void VisitSwitchStatement(SwitchStatementSyntax node)
        {
            _switchOnExpressionValue = Evaluate(node.Expression);
            // Without a value there is nothing for the labels to compare against, so the whole
            // switch is rejected.
            if (_switchOnExpressionValue == null) throw new NotSupportedException("Switch expression must have value");
            _switchOnExpressionConcreteType = _switchOnExpressionValue.GetConcreteType();
            foreach (var section in node.Sections)
                foreach (var label in section.Labels)
                {
                    // Reset before each label so that a result left by the previous label cannot
                    // end the loop; a label that sets nothing leaves it null.
                    _currentCaseLabelConditionResult = null;
                    Evaluate(label);
                    // Labels are tried in source order, and the loop stops at the first one that
                    // matched. For a value 3 with `case 1:` then `case 3:`, the first label sets
                    // false and the second sets true, which ends the loop.
                    if (_currentCaseLabelConditionResult != null && _currentCaseLabelConditionResult.Value)
                        return;
                }
        }

        public override void VisitCasePatternSwitchLabel(CasePatternSwitchLabelSyntax node)
        {
            if (IsPatternFromSameType(node.Pattern))
            {
                // The pattern variable is bound to a PurposelyMissingDataValue rather than to the
                // switched value.
                _binder.Bind(node.Pattern, new PurposelyMissingDataValue());
                _currentCaseLabelConditionResult = true;
                // A when clause overrides the match: its boolean value decides, and a condition
                // that cannot be evaluated leaves null, which the switch loop treats as no match.
                if (node.WhenClause?.Condition != null)
                    _currentCaseLabelConditionResult = Evaluate(node.WhenClause.Condition)?.GetBooleanValue();
            }
        }

        public override void VisitCaseSwitchLabel(CaseSwitchLabelSyntax node)
        {
            // The equality check runs only when the switched value's concrete type is the case
            // value's runtime type or derives from it; otherwise the result stays null.
            if (IsFromSameType(GetRuntimeType(node.Value)))
            {
                var compareResult = _operatorsHandler.PerformBinaryOperation(SyntaxKind.EqualsExpression, new List<IDataValue>
                {
                    Evaluate(node.Value),
                    _switchOnExpressionValue
                });
                _currentCaseLabelConditionResult = compareResult.GetBooleanValue();
            }
        }

        private bool IsPatternFromSameType(PatternSyntax pattern)
        {
            // Returns false when the switched value's concrete type is unknown.
            if (_switchOnExpressionConcreteType == null) return false;
            ExpressionSyntax patternTypeExpression;
            // Constant patterns use the constant expression itself, so its runtime type is what
            // gets compared; patterns other than declaration and constant throw.
            if (pattern is DeclarationPatternSyntax declarationPattern)
                patternTypeExpression = declarationPattern.Type;
            else if (pattern is ConstantPatternSyntax constantPattern)
                patternTypeExpression = constantPattern.Expression;
            else throw new NotImplementedException();
            return IsFromSameType(GetRuntimeType(patternTypeExpression));
        }

        private bool IsFromSameType(ITypeSymbol patternType)
        {
            // True when the switched value's concrete type is patternType or derives from it, for
            // example a concrete ArgumentNullException checked against ArgumentException.
            return _switchOnExpressionConcreteType.IsOrDerivesFrom(patternType);
        }

        protected override void BindOutOrRefArgument(ArgumentSyntax node)
        {
            if (node.Expression is DeclarationExpressionSyntax declarationEx)
            {
                // Handles `out var x` and `ref` declarations in an argument list; the declared
                // local's symbol supplies the value lookup and its declaration location.
                var symbol = _semanticModel.GetDeclaredSymbol(declarationEx.Designation);
                if (symbol == null)
                    throw new InvalidOperationException("Failed to get symbol of DeclarationExpressionSyntax - FEVV BindOutOrRefArgument");
                // Binding happens only after every bound side-effect value has been evaluated;
                // otherwise the argument is left unbound.
                var sideEffectValuesAreAllEvaluated = _binder.GetBoundValues().OfType<SideEffectCausingValue>().All(ev => ev.IsEvaluated);
                if (sideEffectValuesAreAllEvaluated)
                {
                    if (node.RefOrOutKeyword.Kind() == SyntaxKind.OutKeyword)
                        _binder.BindOutArgument(node, GetInvocationReturnValue(symbol, declarationEx),
                            symbol.Locations.FirstOrDefault());
                    else if (node.RefOrOutKeyword.Kind() == SyntaxKind.RefKeyword)
                    {
                        // The ref branch casts the designation to a single variable, then binds
                        // both the pre-execution value looked up by the variable's name and the
                        // invocation return value.
                        var identifier = ((SingleVariableDesignationSyntax) declarationEx.Designation).Identifier.ValueText;
                        _binder.Bind(node, _binder.GetPreExecutionValue(identifier), GetInvocationReturnValue(symbol, declarationEx));
                    }
                }
            }
            else
            {
                base.BindOutOrRefArgument(node);
            }
        }

        protected override bool CanEvaluateExpression(SyntaxNode node)
        {
            // Declaration expressions count as evaluable in addition to whatever the base accepts.
            return node is DeclarationExpressionSyntax || base.CanEvaluateExpression(node);
        }

        protected override void HandleSimpleAssignment(AssignmentExpressionSyntax node)
        {
            if (node.Left is DeclarationExpressionSyntax declarationEx)
            {
                // For deconstruction such as `var (a, b) = GetPair();`, the right side is
                // evaluated once, its own binding is removed, and each variable is bound to a
                // tuple member.
                var res = Evaluate(node.Right);
                if (res == null) return;
                _binder.RemoveBoundNode(node.Right);
                // A single designation takes Item1. In a parenthesized one, the pre-increment adds
                // one to the counter ForEach passes, so a counter of 0 gives Item1 and the next
                // variable gets Item2.
                if (declarationEx.Designation is SingleVariableDesignationSyntax variableSyntax)
                    _binder.Bind(variableSyntax, res.GetMemberForComparison("Item1"));
                else if (declarationEx.Designation is ParenthesizedVariableDesignationSyntax parenthesizedDesignation)
                    parenthesizedDesignation.Variables.ForEach((variable, counter) =>
                        _binder.Bind(variable, res.GetMemberForComparison($"Item{++counter}")));
                else throw new NotImplementedException();
            }
            else
                base.HandleSimpleAssignment(node);
        }

        public override void VisitIsPatternExpression(IsPatternExpressionSyntax node)
        {
            // Stays false unless a pattern branch below proves a match; nothing is bound when
            // either value cannot be evaluated.
            var matches = false;
            var expressionValue = Evaluate(node.Expression);
            if (expressionValue == null) return;
            if (node.Pattern is ConstantPatternSyntax constantPattern)
            {
                var constantValue = Evaluate(constantPattern.Expression);
                if (constantValue == null) return;
                // Two nulls match. Otherwise only strings, primitives, decimals and enums are
                // compared, by their display text, so 5 against 5 matches while any other kind of
                // value stays unmatched.
                if (expressionValue.IsNull && constantValue.IsNull) matches = true;
                else if (expressionValue.IsStringOrPrimitiveOrDecimalOrEnum() &&
                         constantValue.IsStringOrPrimitiveOrDecimalOrEnum())
                    matches = expressionValue.RenderValueForDisplay() == constantValue.RenderValueForDisplay();
            }
            else if (node.Pattern is DeclarationPatternSyntax declarationPattern)
            {
                // A null value never matches a type pattern; otherwise the concrete runtime type
                // must be the pattern type or derive from it.
                matches = !expressionValue.IsNull && expressionValue.GetConcreteType()
                              .IsOrDerivesFrom(_semanticModel.GetSymbolInfo(declarationPattern.Type)
                                  .Symbol.GetTypeSymbol());
            }

            _binder.Bind(node, DebugValue.CreateValue(matches));
        }

        public override void VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            // `x is Color.Red` parses as an is-expression with a dotted name on the right. Instead
            // of a type test, this compares the left value's display text with the last segment of
            // that name after TrimEnumNames.
            if (node.Kind() == SyntaxKind.IsExpression && node.Right is QualifiedNameSyntax typeSyntax)
            {
                var value = Evaluate(node.Left);
                if (value == null) return;
                var typeString = IDataValueExtensions.TrimEnumNames(typeSyntax.Right.Identifier.ValueText);
                _binder.Bind(node, DebugValue.CreateValue(value.RenderValueForDisplay() == typeString));
            }
            else
            {
                base.VisitBinaryExpression(node);
            }
        }
    }
}
