/*
 * Walks a statement's syntax for the "Value-Precognition" feature and binds predicted values to
 * nodes through the shared binder. For an invocation it first evaluates the target expression and
 * the by-value arguments. It then binds the call's return value, but LINQ or IQueryable methods
 * that return sequences get a purposely missing value instead of being run. Ref and out arguments
 * are bound only after the return value. Variable declarators with an initializer take the value
 * already bound to that initializer.
 */
#region Imports

using System.Linq;
using System.Threading;
using DebuggerShared.Helpers.Simplify;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using EnvDTE90a;
using ProfilingServerShared;
using DataValueSharedInterfaces;

#endregion

namespace DebuggerShared.Hud.Implementation.Precognition
{
    internal class HudPrecognitionFindExpressionValuesVisitor : AsyncFindExpressionValuesVisitor
    {
        public HudPrecognitionFindExpressionValuesVisitor(CancellationToken cancellationToken, SemanticModel semanticModel, Debugger4 debugger, ExpressionValueBinder binder, IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer)
            : base(cancellationToken, semanticModel, debugger, binder, invocationResultObtainer, sideEffectAnalyzer)
        {
        }

        protected override string FeatureName
        {
            get { return "Value-Precognition"; }
        }

        public override void VisitVariableDeclarator(VariableDeclaratorSyntax node)
        {
            base.VisitVariableDeclarator(node);
            if (node.Initializer == null) return;
            // Runs after the base visit, so the initializer expression already has its value. For
            // `var x = Foo();` the declarator x gets the same value bound to Foo(). A declarator
            // without an initializer gets no value here.
            _binder.Bind(node, _binder.GetBoundValue(node.Initializer.Value));
        }

        /// <summary>
        /// Returns null, without evaluating, when the symbol did not resolve or when the
        /// expression's text fails the evaluator check. The node is then bound to null.
        /// </summary>
        protected override IDataValue GetInvocationReturnValue(ISymbol symbol, SyntaxNode node)
        {
            if (symbol == null) return null;
            if (!CanEvaluateExpression(node)) return null;
            return base.GetInvocationReturnValue(symbol, node);
        }

        protected virtual bool CanEvaluateExpression(SyntaxNode node)
        {
            return VsSDKExpressionEvaluator.CanEvaluateExpression(node.AugmentToString());
        }

        public override void VisitInvocationExpression(InvocationExpressionSyntax node)
        {
            Evaluate(node.Expression);
            
            // Only by-value arguments are evaluated before the call. Ref and out arguments are
            // skipped here and bound after the call.
            foreach (var argument in node.ArgumentList.Arguments.Where(n => n.RefOrOutKeyword.Kind() == SyntaxKind.None))
                Evaluate(argument);

            ISymbol s = _semanticModel.GetSymbolInfo(node).Symbol;
            var methodSymbol = s as IMethodSymbol;
            // Such calls get a PurposelyMissingDataValue and are not evaluated. Because of the
            // early return, their ref and out arguments are not bound either.
            if (methodSymbol != null && (methodSymbol.IsLinqMethodsThatReturnIEnumerable() || methodSymbol.IsIQueryableMethod())) {
                _binder.Bind(node, new PurposelyMissingDataValue());
                return;
            }

            _binder.Bind(node, GetInvocationReturnValue(s, node));

            // Handled after the return value is bound, since these arguments stand for values the
            // call writes back.
            foreach (var argument in node.ArgumentList.Arguments.Where(n => n.RefOrOutKeyword.Kind() != SyntaxKind.None)) {
                BindOutOrRefArgument(argument);
            }
        }
        /// <summary>
        /// Does nothing before VS14. It also binds nothing while any SideEffectCausingValue held by
        /// the binder is still unevaluated. An out argument is bound to its evaluated value plus
        /// the symbol's first declaration location, or null if it has none. A ref argument is bound
        /// to both its pre-execution value, looked up by the expression text, and its value after
        /// the call.
        /// </summary>
        protected virtual void BindOutOrRefArgument(ArgumentSyntax node)
        {
            if ( Services.VisualStudioServices.PreVS14) {
                return;
            }

            if (_binder.GetBoundValues().OfType<SideEffectCausingValue>().All(ev => ev.IsEvaluated)) {
                var symbol = _semanticModel.GetSymbolInfo(node.Expression).Symbol;
                if (symbol == null) {
                    // A ref or out argument whose expression has no resolvable symbol stops the
                    // visit with an exception instead of being skipped.
                    throw new System.InvalidOperationException("Failed to get symbol of argument expression - FEVV BindOutOrRefArgument");
                }

                if (node.RefOrOutKeyword.IsKind(SyntaxKind.OutKeyword)) {
                    _binder.BindOutArgument(node, GetInvocationReturnValue(symbol, node.Expression), symbol.Locations.FirstOrDefault());
                } else if(node.RefOrOutKeyword.IsKind(SyntaxKind.RefKeyword)) {
                    _binder.Bind(node, _binder.GetPreExecutionValue(node.Expression.ToString()), GetInvocationReturnValue(symbol, node.Expression));
                }
            }
        }
    }
}
