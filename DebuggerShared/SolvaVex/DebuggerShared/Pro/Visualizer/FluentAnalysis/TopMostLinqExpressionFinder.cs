/*
 * Picks the outermost LINQ syntax under a node: a query expression if one qualifies, otherwise the
 * fluent invocations found by NotSourceFluentExpressionsFinder. IsTopmostQueryComprehensionSyntax
 * is the filter applied to every candidate node in that search.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis
{
    public class TopMostLinqExpressionFinder
    {
        public IEnumerable<SyntaxNode> FindTopMostLinqExpressions([NotNull] SyntaxNode node, [NotNull] SemanticModel semanticModel)
        {
            // Pre-order traversal puts outer nodes first, so the first match is the outermost; a
            // matched parenthesized node is returned with its parentheses.
            var topMostDirectLinq = node.DescendantNodesAndSelf().FirstOrDefault(node1 => IsTopmostQueryComprehensionSyntax(node1));
            if (topMostDirectLinq != null)
                return new[] { topMostDirectLinq };

            // Reached only when no query expression qualifies.
            var fluentInvocationsFinder = new NotSourceFluentExpressionsFinder();
            return fluentInvocationsFinder.FindTopMostFluentInvocations(node, semanticModel);
        }

        public bool IsTopmostQueryComprehensionSyntax(SyntaxNode node)
        {
            // Unwraps nested parentheses until a non-parenthesized expression is found.
            if (node is ParenthesizedExpressionSyntax)
                return IsTopmostQueryComprehensionSyntax(((ParenthesizedExpressionSyntax) node).Expression);

            if (!(node is QueryExpressionSyntax))
                return false;

            // A query inside any enclosing lambda is rejected.
            if (node.Ancestors().TakeWhile(syntaxNode => !syntaxNode.IsEquivalentTo(node)).OfType<LambdaExpressionSyntax>().Any())
                return false;

            var invocationExpressionSyntax = node.Ancestors().TakeWhile(syntaxNode => !syntaxNode.IsEquivalentTo(node)).OfType<InvocationExpressionSyntax>().FirstOrDefault();
            var argumentListSyntax = node.Ancestors().TakeWhile(syntaxNode => !syntaxNode.IsEquivalentTo(node)).OfType<ArgumentListSyntax>().FirstOrDefault();
            // For (from x in xs select x).Count(), an invocation encloses the query but no
            // argument list does, so it is rejected.
            if (invocationExpressionSyntax != null)
            {
                if (argumentListSyntax == null)
                    return false;
                if (!invocationExpressionSyntax.Span.Contains(argumentListSyntax.Span))
                    return false;
            }

            return true;
        }
    }
}
