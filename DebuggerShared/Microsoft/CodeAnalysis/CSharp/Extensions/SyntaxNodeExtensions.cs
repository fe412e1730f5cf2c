/*
 * Extension methods answering layout and structure questions about Roslyn syntax nodes: whether a
 * node begins a line or spans several lines, which null-conditional access encloses it, and which
 * span of a query clause to highlight. Each method stands alone, reading only the node, its
 * ancestors and its trivia.
 */
using System.Linq;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Roslyn;

namespace Microsoft.CodeAnalysis.CSharp.Extensions
{
    public static class SyntaxNodeExtensions
    {
        public static bool IsAtBeginningOfLine(this SyntaxNode node)
        {
            // The node's own start and its leading trivia are checked for column zero.
            return node.GetLocation().GetLineSpan().StartLinePosition.Character == 0
                || node.GetLeadingTrivia().Any(l => l.GetLocation().GetLineSpan().StartLinePosition.Character == 0);
        }

        public static ConditionalAccessExpressionSyntax GetParentConditionalAccessExpression(this SyntaxNode node) {
            // Walks outward and returns the nearest conditional access whose operator token ends
            // at or before this node, so the node lies in its accessed part: for b in a?.b it
            // qualifies, while a, lying before the operator, is skipped and the search goes on.
            for (var parent = node.Parent; parent != null; parent = parent.Parent) {
                if (parent.IsKind(SyntaxKind.ConditionalAccessExpression)) {
                    var conditionalAccessParent = (ConditionalAccessExpressionSyntax) parent;
                    if (conditionalAccessParent.OperatorToken.Span.End <= node.SpanStart) {
                        return conditionalAccessParent;
                    }
                }
            }
            // No qualifying ancestor up to the root.
            return null;
        }

        public static bool SpansMultipleLines(this SyntaxNode node) {
            return !IsOnSingleLine(node);
        }

        public static bool IsOnSingleLine(this SyntaxNode node) {
            return node.GetStartLocation().Line == node.GetEndLocation().Line;
        }

        /// <summary>
        /// This is used to get the piece of the statement that the user is pointing at
        /// not all expressions are currently supported yet.
        /// </summary>
        /// <param name="node">The node that we want to check and isolate</param>
        public static TextSpan GetSpanForExpression(this SyntaxNode node) {
            // Each offset skips the clause keyword and following space; a where clause "where x >
            // 1" starting at 100 yields 106 to its end, covering "x > 1".
            return new SwitchOnType<SyntaxNode, TextSpan>(node)
                .Case<FromClauseSyntax>(n => TextSpan.FromBounds(node.SpanStart + 5, node.Span.End))
                .Case<WhereClauseSyntax>(n => TextSpan.FromBounds(node.SpanStart + 6, node.Span.End))
                .Case<SelectClauseSyntax>(n => TextSpan.FromBounds(node.SpanStart + 7, node.Span.End))
                .Case<LetClauseSyntax>(n => TextSpan.FromBounds(node.SpanStart + 4, node.Span.End))
                .Case<OrderByClauseSyntax>(n => TextSpan.FromBounds(node.SpanStart + 8, node.Span.End))
                .Case<JoinClauseSyntax>(n => TextSpan.FromBounds(node.SpanStart + 5, node.Span.End))
                .Case<GroupClauseSyntax>(n => TextSpan.FromBounds(node.SpanStart + 6, node.Span.End))
                .Default(_ => node.Span);
        }
    }
}
