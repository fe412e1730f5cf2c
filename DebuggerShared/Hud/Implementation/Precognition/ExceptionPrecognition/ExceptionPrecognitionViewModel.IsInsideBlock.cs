using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    internal partial class ExceptionPrecognitionViewModel
    {
        /// <summary>
        /// Skipping moves the next statement past this one, so the statement must sit in a block.
        /// </summary>
        internal static bool IsInsideBlock(SyntaxNode node)
        {
            return node.AncestorsAndSelf().OfType<StatementSyntax>().FirstOrDefault()?.Parent is BlockSyntax;
        }
    }
}
