/*
 * Compares syntax nodes by structural equivalence rather than by reference, and hashes on node
 * kind.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public class SyntaxNodeEqualityComparer : EqualityComparer<SyntaxNode>
    {
        public override bool Equals(SyntaxNode x, SyntaxNode y)
        {
            return x.IsEquivalentTo(y);
        }

        public override int GetHashCode(SyntaxNode obj)
        {
            if (obj == null)
                return 0;

            // Equivalent nodes share a kind, so two identical invocations from different trees
            // land in the same bucket.
            return obj.RawKind;
        }
    }
}
