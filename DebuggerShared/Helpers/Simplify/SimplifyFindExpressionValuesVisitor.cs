/*
 * Binds runtime values to syntax nodes for the "Simplify" feature, on top of the shared async
 * visitor. For a switch statement, only the governing expression is bound, to the value it had
 * before execution. For a variable declarator, after the base visit, the value after execution is
 * bound to both the initializer and the declarator. Initializers that are conditional access
 * expressions or LINQ calls returning IEnumerable are skipped. Derived classes can change what
 * gets bound through BindDeclaratorValue.
 */
using System.Threading;
using ProfilingServerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using EnvDTE90a;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Helpers.Simplify
{
    internal class SimplifyFindExpressionValuesVisitor : AsyncFindExpressionValuesVisitor
    {
        public SimplifyFindExpressionValuesVisitor(CancellationToken cancellationToken, SemanticModel semanticModel, Debugger4 debugger, ExpressionValueBinder binder, IInvocationResultObtainer invocationResultObtainer, SideEffectAnalyzer sideEffectAnalyzer)
            : base(cancellationToken, semanticModel, debugger, binder, invocationResultObtainer, sideEffectAnalyzer)
        {
        }

        protected override string FeatureName => "Simplify";

        /// <summary>
        /// The base visit is not called, so nodes inside the switch sections are not visited by
        /// this override.
        /// </summary>
        public override void VisitSwitchStatement(SwitchStatementSyntax node)
        {
            // The lookup key is the expression's full text, including trivia, from ToFullString.
            var val = _binder.GetPreExecutionValue(node.Expression.ToFullString());

            _binder.Bind(node.Expression, val);
        }

        public override void VisitVariableDeclarator(VariableDeclaratorSyntax node)
        {
            base.VisitVariableDeclarator(node);

            if (node.Initializer == null ||
                node.Initializer.Value is ConditionalAccessExpressionSyntax) return; //Bug in roslyn. cannot get symbol for C#6 conditional access expression.
            var method = _semanticModel.GetSymbolInfo(node.Initializer.Value).Symbol as IMethodSymbol;
            if (method != null && method.IsLinqMethodsThatReturnIEnumerable()) return; //Fixes the linq bug that actually executes the expression twice.

            // The value is read after the statement ran, so for "var x = a + b;" the computed
            // value of x is bound.
            IDataValue value = _binder.GetPostExecutionValue(node);
            BindDeclaratorValue(node, value);
        }

        /// <summary>
        /// Binding one value to both nodes lets the right-hand side and the variable name show the
        /// same result.
        /// </summary>
        protected virtual void BindDeclaratorValue(VariableDeclaratorSyntax node, IDataValue value)
        {
            _binder.Bind(node.Initializer.Value, value);
            _binder.Bind(node, value);
        }
    }
}
