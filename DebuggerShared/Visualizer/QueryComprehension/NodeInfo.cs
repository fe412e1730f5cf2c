/*
 * Immutable record of a syntax node with an optional keyword token, an optional token to evaluate,
 * a text span and a visibility flag. Every constructor except the bool-only one chains to the full
 * one.
 */
using System;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;

namespace DebuggerShared.Visualizer.QueryComprehension
{
    public class NodeInfo
    {
        public NodeInfo(SyntaxNode node) : this(null, node, null) { }
        public NodeInfo(SyntaxNode node, SyntaxToken? memberToEvaluate) : this(null, node, memberToEvaluate) { }
        /// <summary>
        /// Span defaults to node.Span, which is read before chaining, so node must not be null in
        /// these overloads.
        /// </summary>
        public NodeInfo(SyntaxToken? keyword, SyntaxNode node) : this(keyword, node, null, node.Span) { }
        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, SyntaxToken? memberToEvaluate) : this(keyword, node, memberToEvaluate, node.Span) { }
        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, TextSpan span) : this(keyword, node, null, span) { }
        public NodeInfo(SyntaxToken? keyword, SyntaxNode node, SyntaxToken? memberToEvaluate, TextSpan span, bool showIt = true)
        {
            Keyword = keyword;
            Node = node;
            MemberToEvaluate = memberToEvaluate;
            Span = span;
            ShowIt = showIt;
        }
        /// <summary>
        /// Keyword and MemberToEvaluate stay null, Node stays null and Span is default(TextSpan),
        /// an empty span at position zero.
        /// </summary>
        public NodeInfo(bool showIt)
        {
            this.ShowIt = showIt;
        }

        public SyntaxToken? Keyword { get; }
        public SyntaxToken? MemberToEvaluate { get; }
        public SyntaxNode Node { get; }
        public TextSpan Span { get; }
        public bool ShowIt { get; }
    }
}
