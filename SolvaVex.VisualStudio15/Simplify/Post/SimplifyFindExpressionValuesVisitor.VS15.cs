/*
 * Extends the base expression-value visitor to compute values for C# 7 pattern syntax while
 * walking an expression. For an `is` pattern it evaluates the operand, and a constant pattern when
 * present, through the debugger. It decides the match and binds the boolean result to the node
 * through the shared binder. An `is` test against a qualified enum name is settled by comparing
 * text. Tuple initializers are kept out of value binding.
 */
using System;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Shared.Extensions;
using SolvaVex.Infrastructure.Common;
using ProfilingServerShared;
using System.Threading;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared;
using EnvDTE90a;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;

namespace SolvaVex.VisualStudio15.Simplify.Post
{
    // VS15 Syntax
    internal class SimplifyFindExpressionValuesVisitorVS15 : SimplifyFindExpressionValuesVisitor
	{
        public SimplifyFindExpressionValuesVisitorVS15(CancellationToken cancellationToken, SemanticModel semanticModel,
            Debugger4 debugger, ExpressionValueBinder binder,
            IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer) :
            base(cancellationToken, semanticModel, debugger, binder, invocationResultObtainer, sideEffectAnalyzer)
        {
        }

        protected override string FeatureName => "Simplify VS15";

        /// <summary>
        /// The declarator is always bound to the value, but a tuple-literal initializer is not, so
        /// only non-tuple initializer expressions receive it.
        /// </summary>
        protected override void BindDeclaratorValue(VariableDeclaratorSyntax node, IDataValue value)
        {
            if (!(node.Initializer.Value is TupleExpressionSyntax))
            {
                _binder.Bind(node.Initializer.Value, value);
            }

            _binder.Bind(node, value);
        }

        public override void VisitIsPatternExpression(IsPatternExpressionSyntax node)
        {
            // Stays false for any pattern that is neither a constant nor a declaration pattern,
            // and also for non-null values whose types the constant branch cannot compare.
            bool isMatch = false;
            var expressionValue = Evaluate(node.Expression);


            if (node.Pattern is ConstantPatternSyntax constantPattern)
            {
                var constantValue = Evaluate(constantPattern.Expression);

                // Two nulls match; a single null falls through to the type check below and so
                // leaves the result false.
                if (expressionValue.IsNull && constantValue.IsNull)
                {
                    isMatch = true;
                }
                else
                {
                    // Equality is decided on the rendered display text, so a value of 5 matches
                    // `is 5` because both render the same. Objects of other types never match
                    // here.
                    if (expressionValue.IsStringOrPrimitiveOrDecimalOrEnum() && constantValue.IsStringOrPrimitiveOrDecimalOrEnum())
                    {
                        isMatch = expressionValue.RenderValueForDisplay() == constantValue.RenderValueForDisplay();
                    }
                }
            }
            
            
            // A declaration pattern matches when the value's runtime type is, or derives from, the
            // declared type. For example, a runtime string tested with `is object o` gives true.
            if (node.Pattern is DeclarationPatternSyntax declaration)
            {
                var expressionType = expressionValue.GetConcreteType();
                var declarationType = _semanticModel.GetSymbolInfo(declaration.Type).Symbol.GetTypeSymbol();
                isMatch = expressionType.IsOrDerivesFrom(declarationType);
            }

            _binder.Bind(node, DebugValue.CreateValue(isMatch));
        }

        public override void VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            // accommodate enum pattern
            if (node.Kind() == SyntaxKind.IsExpression && node.Right is QualifiedNameSyntax)
            {
                var leftOperand = Evaluate(node.Left);
                // Only the last identifier of the qualified name is used. It is passed through
                // TrimEnumNames and then compared with the left value's display text.
                var rightOperand = IDataValueExtensions.TrimEnumNames(((QualifiedNameSyntax)node.Right).Right.Identifier.ValueText);
                _binder.Bind(node, DebugValue.CreateValue(leftOperand.RenderValueForDisplay() == rightOperand));
            }
            else
            {
                base.VisitBinaryExpression(node);
            }
        }
    }
}
