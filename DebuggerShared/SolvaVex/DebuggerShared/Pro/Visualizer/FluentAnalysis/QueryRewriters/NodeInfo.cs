/*
 * Holds what is known about one syntax node: the node and a text span, optional keyword and
 * member-to-evaluate tokens, and a ShowIt flag. Constructors without a span take node.Span, so
 * node must not be null there, and they set ShowIt to true. Only Node and Span can change
 * afterwards, which the mapping code uses to re-point an entry at the original tree.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters
{
    public class NodeInfo
    {
        public const string NodeInfoUniqueAnnotationKind = "NodeInfoUniqueAnnotationKind";

        public SyntaxToken? Keyword { get; }
        public SyntaxToken? MemberToEvaluate { get; }

        public SyntaxNode Node { get; private set; }
        public TextSpan Span { get; private set; }

        public bool ShowIt { get; }

        public NodeInfo(SyntaxNode node) : this(null, node, null) { }
        public NodeInfo(SyntaxNode node, SyntaxToken? memberToEvaluate) : this(null, node, memberToEvaluate) { }
        public NodeInfo(SyntaxToken? keyword, SyntaxNode node) : this(keyword, node, null, node.Span, true) { }
        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, SyntaxToken? memberToEvaluate) : this(keyword, node, memberToEvaluate, node.Span, true) { }
        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, TextSpan span) : this(keyword, node, null, span, true) { }
        /// <summary>
        /// Copies all five values from the given NodeInfo.
        /// </summary>
        public NodeInfo(NodeInfo nodeInfo) : this(nodeInfo.Keyword, nodeInfo.Node, nodeInfo.MemberToEvaluate, nodeInfo.Span, nodeInfo.ShowIt) { }

        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, SyntaxToken? memberToEvaluate, TextSpan span, bool showIt = true)
        {
            Keyword = keyword;
            Node = node;
            MemberToEvaluate = memberToEvaluate;
            Span = span;
            ShowIt = showIt;
        }

        /// <summary>
        /// Leaves Node null, the tokens null and Span at its default value.
        /// </summary>
        public NodeInfo(bool showIt)
        {
            ShowIt = showIt;
        }

        public void ResetNode(SyntaxNode node)
        {
            Node = node;
        }

        public void ResetSpan(TextSpan span)
        {
            Span = span;
        }
    }
}
