using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Helpers.Simplify
{
    internal abstract partial class FindExpressionValuesVisitor
    {
        /// <summary>
        /// User-defined operators and string concatenation first, as for compound assignments;
        /// then as, is, equality and the short-circuiting operators each get their own handling
        /// and every other operator is computed from both operands.
        /// </summary>
        public override void VisitBinaryExpression(BinaryExpressionSyntax node)
        {
            if (TryHandleOverloadedOperator(node) || TryHandleWithStringConcat(node))
            {
                return;
            }
            switch (node.Kind())
            {
                case SyntaxKind.AsExpression:
                    HandleAsExpression(node);
                    break;
                case SyntaxKind.IsExpression:
                    HandleIsExpression(node);
                    break;
                case SyntaxKind.EqualsExpression:
                case SyntaxKind.NotEqualsExpression:
                    HandleEqualsOrNotEquals(node);
                    break;
                case SyntaxKind.CoalesceExpression:
                case SyntaxKind.LogicalAndExpression:
                case SyntaxKind.LogicalOrExpression:
                    HandleShortCircuitingBinaryExpression(node);
                    break;
                default:
                    HandleRegularBinaryExpression(node);
                    break;
            }
        }

        /// <summary>
        /// Handles a + or += whose result is a string; false leaves the node to the caller.
        /// </summary>
        private bool TryHandleWithStringConcat(ExpressionSyntax node)
        {
            if (!_stringConcatAnalyzer.IsStringConcatenation(node, out var isCallToStringConcat, out var operands))
            {
                return false;
            }
            HandleStringConcat(node, isCallToStringConcat, operands);
            return true;
        }
    }
}
