using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Tells which invocations of a fluent expression the LINQ rewriters walk through: calls of LINQ operators
    /// (extension methods of System.Linq.Enumerable or System.Linq.Queryable) made on the expression's chain.
    /// </summary>
    internal class FluentExpressionSyntaxRewriterAssertion
    {
        private readonly InvocationExpressionSyntax _fluentExpressionSyntax;
        private readonly SemanticModel _semanticModel;

        public FluentExpressionSyntaxRewriterAssertion(InvocationExpressionSyntax fluentExpressionSyntax, SemanticModel semanticModel)
        {
            _fluentExpressionSyntax = fluentExpressionSyntax;
            _semanticModel = semanticModel;
        }

        public bool NodeShouldBeVisited(InvocationExpressionSyntax node)
        {
            if (node == null || !(node.Expression is MemberAccessExpressionSyntax) || !_fluentExpressionSyntax.Span.Contains(node.Span))
            {
                return false;
            }

            var method = _semanticModel.GetSymbolInfo(node).Symbol as IMethodSymbol;
            var containingType = method?.ReducedFrom?.ContainingType.ToDisplayString();
            return containingType == "System.Linq.Enumerable" || containingType == "System.Linq.Queryable";
        }
    }
}
