/*
 * Filters captured expression values down to those worth displaying. It drops thrown-exception and
 * blank values, expressions under literal returns, literal initializers or ancestors accepted by
 * IsPrimitiveAssigment, very short identifiers in member accesses, simple-assignment targets, and
 * kinds rejected by IsSyntaxKindThatNotWorthToShowing.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Helpers;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    partial class SimplifySanitizer
    {
        public IList<ExpressionWithValue> GetSanitizedExpressionValues(IEnumerable<ExpressionWithValue> expressionWithValues)
        {
            // Keeps the input order and returns a new list; an empty input gives an empty list.
            return expressionWithValues.Where(
                 ev => !IsNotWorthShowingDataOver(ev))
                    .ToList();
        }

        protected bool IsTargetOfAssignment(SyntaxNode syntaxNode)
        {
            var assignmentExpressionSyntax = syntaxNode.Parent as AssignmentExpressionSyntax;
            // Only plain `=` counts: in `x = y` the x is a target and is dropped, while in `x +=
            // y` it is kept.
            if (assignmentExpressionSyntax != null && assignmentExpressionSyntax.IsKind(SyntaxKind.SimpleAssignmentExpression))
            {
                if (assignmentExpressionSyntax.Left == syntaxNode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        ///     Filter out too small expressions on the left side of a member access.
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        protected bool IsTooShortAndLeftSideOfMemberAccess(SyntaxNode expression)
        {
            // Span excludes trivia, so `db` in `db.Save()` (2 characters) is filtered while `ctx`
            // (3 characters) is kept; the parent check accepts either side of the dot.
            return expression.Span.Length < 3 && expression.IsKind(SyntaxKind.IdentifierName) &&
                   expression.Parent.IsKind(SyntaxKind.SimpleMemberAccessExpression);
        }

        protected bool IsPrimitiveReturn(SyntaxNode syntaxNode)
        {
            var returnStatementSyntax = syntaxNode as ReturnStatementSyntax;
            // Only a bare literal counts: `return 0;` matches, but `return -1;` does not, because
            // -1 is a unary minus expression.
            return returnStatementSyntax != null && returnStatementSyntax.Expression is LiteralExpressionSyntax;
        }

        protected bool IsPrimitiveVariableInitializer(SyntaxNode syntaxNode)
        {
            var variableDeclarationSyntax = syntaxNode as VariableDeclaratorSyntax;
            // Matches declarators such as `i = 0`; a declarator with no initializer or with a
            // computed value does not match.
            return variableDeclarationSyntax != null && variableDeclarationSyntax.Initializer != null &&
                   variableDeclarationSyntax.Initializer.Value is LiteralExpressionSyntax;
        }

        protected virtual bool IsNotWorthShowingDataOver(ExpressionWithValue ev)
        {
            // The ancestor checks start at the expression itself and climb out of trivia, so
            // anything nested in a matching return or declarator is dropped; the method is
            // virtual, so derived classes can change the filter.
            return ev.Value.RepresentsThrownException ||
                   ev.Value is BlankDataValue ||
                   (ev.Expression.AncestorsAndSelf(true).Any(IsPrimitiveReturn)) ||
                   (ev.Expression.AncestorsAndSelf(true).Any(IsPrimitiveAssigment)) ||
                   (ev.Expression.AncestorsAndSelf(true).Any(IsPrimitiveVariableInitializer)) ||
                   IsTooShortAndLeftSideOfMemberAccess(ev.Expression) || IsTargetOfAssignment(ev.Expression) ||
                   IsSyntaxKindThatNotWorthToShowing(ev.Expression);
        }
    }
}
