/*
 * Compares syntax nodes by structure: two nodes are equal when Roslyn's
 * SyntaxFactory.AreEquivalent says so, and the hash combines the node's kind with the kind of each
 * descendant token. The single shared instance is exposed through Instance.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    class SyntaxComparer : IEqualityComparer<SyntaxNode>
    {
        private SyntaxComparer()
        {

        }

        public static readonly SyntaxComparer Instance = new SyntaxComparer();
        public bool Equals(SyntaxNode x, SyntaxNode y)
        {
            return SyntaxFactory.AreEquivalent(x, y);
        }

        public int GetHashCode(SyntaxNode obj)
        {
            // Example: a node of kind k with tokens t1 and t2 hashes to (k*31+t1)*31+t2, wrapping
            // on overflow. Only kinds are hashed, so nodes that differ just in identifier text
            // share a hash but still compare unequal.
            int hash = obj.RawKind;
            foreach (var token in obj.DescendantTokens())
                hash = unchecked(hash * 31 + token.RawKind);
            return hash;
        }
    }
}
