/*
 * Extension methods that run a node through a fresh syntax visitor and return the nodes that
 * visitor collected. A new visitor is created on every call, so no collected state carries over
 * between nodes.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    public static class SimplifyVisitorExtenstions
    {
        /// <summary>
        /// Runs a ConditionalAccessNodesSorterVisitor over the node and returns its VisitedNodes.
        /// </summary>
        public static IEnumerable<SyntaxNode> VisitProperly(this SyntaxNode node)
        {
            var visitor = new ConditionalAccessNodesSorterVisitor();
            visitor.Visit(node);
            return visitor.VisitedNodes;
        }

        /// <summary>
        /// Runs a VisitorWithoutArgumentList over the node and returns its
        /// VisitedWithoutArgumentListNodes.
        /// </summary>
        public static IEnumerable<SyntaxNode> VisitWithoutArgumentListProperly(this SyntaxNode node)
        {
            var visitor = new VisitorWithoutArgumentList();
            visitor.Visit(node);
            return visitor.VisitedWithoutArgumentListNodes;
        }
    }
}
