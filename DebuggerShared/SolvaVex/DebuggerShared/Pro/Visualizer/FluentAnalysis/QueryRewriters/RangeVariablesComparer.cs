/*
 * Compares Roslyn syntax tokens by their value text only, so range variables with the same name at
 * different positions count as equal.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters {
    internal class RangeVariablesComparer : IEqualityComparer<SyntaxToken> {
        public bool Equals(SyntaxToken x, SyntaxToken y) {
            return x.ValueText == y.ValueText;
        }

        public int GetHashCode(SyntaxToken obj) {
            return obj.ValueText.GetHashCode();
        }
    }
}
