/*
 * Adjusts the shared simplify sanitizer so C# 7 out-variable declarations are judged by their
 * syntax kind rather than hidden outright.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace SolvaVex.VisualStudio15.Simplify
{
    class SimplifySanitizerVS15 : SimplifySanitizer
    {
        protected override bool IsNotWorthShowingDataOver(ExpressionWithValue ev)
        {
            var res = base.IsNotWorthShowingDataOver(ev);
            // Only an assignment target that is a declaration expression gets re-judged; every
            // other result stays as the base decided.
            if (res && IsTargetOfAssignment(ev.Expression) && ev.Expression is DeclarationExpressionSyntax)
            {
                // out var dec and declaration[index]
                res = IsSyntaxKindThatNotWorthToShowing(ev.Expression);
            }

            return res;
        }
    }
}
