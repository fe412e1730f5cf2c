/*
 * Syntax rewriter contract: it decides whether a node needs rewriting, visits it, maps results
 * back to the original nodes, and exposes generated nodes that are ignored.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Extension_Methods.Helpers.Simplify
{
    public interface IPreFevvRewriter
    {
        SyntaxNode GetOriginalNode(SyntaxNode node);

        SyntaxNode Visit(SyntaxNode node);

        bool RewriteIsNeeded(SyntaxNode node);

        IEnumerable<SyntaxNode> IgnoredSyntaxRewritingGeneratedNodes { get; }
    }
}
