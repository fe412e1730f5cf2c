/*
 * Two syntax predicates for the sanitizer. One matches assignments whose right side is a literal.
 * The other matches literal kinds and a fixed set of kinds.
 */
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    partial class SimplifySanitizer
    {
        protected bool IsPrimitiveAssigment(SyntaxNode syntaxNode)
        {
            var assignmentExpressionSyntax = syntaxNode as AssignmentExpressionSyntax;
            // Compound assignments such as s += "a" match too. A parenthesized literal, as in x =
            // (5), does not, and neither does -1, which is a unary minus over a literal.
            return assignmentExpressionSyntax != null && assignmentExpressionSyntax.Right is LiteralExpressionSyntax;
        }

        /// <summary>
        /// Nodes whose value reads off the code itself (literals, this, base, typeof, default) or
        /// has no value to show (lambdas and anonymous methods).
        /// </summary>
        protected bool IsSyntaxKindThatNotWorthToShowing(SyntaxNode expression)
        {
            // Each test looks at this node's own kind only, so an expression that merely contains
            // a literal or lambda does not match.
            return expression.IsKindOf(RoslynConsts.Literals)
                   || expression.IsKind(SyntaxKind.ThisExpression)
                   || expression.IsKind(SyntaxKind.BaseExpression)
                   || expression.IsKind(SyntaxKind.TypeOfExpression)
                   || expression.IsKind(SyntaxKind.DefaultExpression)
                   || expression.IsKind(SyntaxKind.SimpleLambdaExpression)
                   || expression.IsKind(SyntaxKind.ParenthesizedLambdaExpression)
                   || expression.IsKind(SyntaxKind.AnonymousMethodExpression);
        }
    }
}
