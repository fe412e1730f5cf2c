using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    /// <summary>
    /// Collects the nodes of a subtree in visiting order, leaving out argument lists and what they
    /// hold, so the names found are those of the member chain itself.
    /// </summary>
    public class VisitorWithoutArgumentList : CSharpSyntaxWalker
    {
        public VisitorWithoutArgumentList() : base(SyntaxWalkerDepth.Node)
        {
        }

        public List<SyntaxNode> VisitedWithoutArgumentListNodes { get; } = new List<SyntaxNode>();

        public override void Visit(SyntaxNode node)
        {
            if (node is BaseArgumentListSyntax)
            {
                return;
            }
            VisitedWithoutArgumentListNodes.Add(node);
            base.Visit(node);
        }
    }
}
