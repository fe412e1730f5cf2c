using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.ForEach
{
    public partial class SkipToIterationController
    {
        /// <summary>
        /// Running forward to an item needs a viewed loop not yet past that item, with neither a goto nor a
        /// yield return in it: the exit-path breakpoints cover returns and breaks only.
        /// </summary>
        public bool CanSkipToIteration(ForeachStatementData fe, int iterationToSkipTo)
        {
            return fe != null && fe.CurrentIteration < iterationToSkipTo &&
                   !fe.ForeachStatement.DescendantNodes().Any(n => n is GotoStatementSyntax || n.IsKind(SyntaxKind.YieldReturnStatement));
        }
    }
}
