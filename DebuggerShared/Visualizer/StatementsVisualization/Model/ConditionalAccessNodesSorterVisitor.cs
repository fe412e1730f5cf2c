/*
 * Records every node of a walked syntax tree in VisitedNodes, reordering null-conditional access
 * so the part after `?.` is listed before its receiver. Children of a conditional access wait in
 * _pendingChildToVisit, and their subtrees are walked only when the next sibling arrives or the
 * outermost receiver is reached.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    public class ConditionalAccessNodesSorterVisitor : CSharpSyntaxWalker
    {
        private SyntaxNode _pendingChildToVisit;
        readonly List<SyntaxNode> _visitedNodes=new List<SyntaxNode>();

        public List<SyntaxNode> VisitedNodes
        {
            get { return _visitedNodes; }
        }

        /// <summary>
        /// Node depth keeps tokens and trivia out of the walk, so only nodes are recorded.
        /// </summary>
        public ConditionalAccessNodesSorterVisitor():base(SyntaxWalkerDepth.Node)
        {
            
        }
        public override void Visit(SyntaxNode node)
        {
            _visitedNodes.Add(node);
            var conditionalAccessExpressionSyntax = node as ConditionalAccessExpressionSyntax;
            if (conditionalAccessExpressionSyntax==null)
            {
                //NB: First Child Is VisitedFirst
                var parentExpression = (node.Parent as ConditionalAccessExpressionSyntax);
                if (parentExpression!=null)
                {
                    if (_pendingChildToVisit!=null)
                    {
                        base.Visit(_pendingChildToVisit);
                    }

                    _pendingChildToVisit = node;
                    // The receiver of the outermost conditional access is walked at once; a nested
                    // receiver, whose grandparent is also a conditional access, stays pending
                    // until the next sibling arrives.
                    if (parentExpression.Expression == node&&!node.Parent.Parent.IsKind(SyntaxKind.ConditionalAccessExpression))
                    {
                        base.Visit(_pendingChildToVisit);
                    }
                }
                else
                {
                    _pendingChildToVisit = null;
                    base.Visit(node);
                }
            }
            else
            {
                // WhenNotNull goes first: for `a?.b` the list gets the conditional access, then
                // `.b`, then `a`, and only after that the subtree of `.b`.
                Visit(conditionalAccessExpressionSyntax.WhenNotNull);
                Visit(conditionalAccessExpressionSyntax.Expression);
            }
        }

        /// <summary>
        /// Only the governing expression and the case labels are walked; statements inside the
        /// sections are never recorded.
        /// </summary>
        public override void VisitSwitchStatement(SwitchStatementSyntax node)
        {
            Visit(node.Expression);
            foreach (var section in node.Sections)
            {
                foreach (var label in section.Labels)
                {
                    Visit(label);
                }
                
            }
        }
    }
}
