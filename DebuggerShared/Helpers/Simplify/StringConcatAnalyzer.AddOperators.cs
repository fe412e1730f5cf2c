using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Helpers.Simplify
{
    internal sealed partial class StringConcatAnalyzer
    {
        /// <summary>
        /// a + b or a += b; whether the result is a string is checked by the caller.
        /// </summary>
        private static bool IsAdd(ExpressionSyntax e)
        {
            return e.IsKind(SyntaxKind.AddExpression) || e.IsKind(SyntaxKind.AddAssignmentExpression);
        }
    }
}
