/*
 * Treats syntax tokens as equal when their value text matches, ignoring position, trivia and any
 * verbatim @ prefix.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.QueryComprehension {
	internal class RangeVariablesComparer : IEqualityComparer<SyntaxToken> {
		public bool Equals(SyntaxToken x, SyntaxToken y) => x.ValueText == y.ValueText;
		/// <summary>
		/// Hashes the same text that Equals compares, so equal tokens always share a hash.
		/// </summary>
		public int GetHashCode(SyntaxToken obj) => obj.ValueText.GetHashCode();
	}
}
