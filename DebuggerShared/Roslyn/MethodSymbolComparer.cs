/*
 * Compares method symbols by display string, so distinct symbol instances with the same signature
 * count as equal.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;

namespace DebuggerShared.Roslyn
{
	public class MethodSymbolComparer : IEqualityComparer<IMethodSymbol>
	{
		public bool Equals(IMethodSymbol x, IMethodSymbol y)
		{
			// Reduced extension methods are unwrapped to their defining static method before
			// comparing.
			x = x.ReducedFrom ?? x;
			y = y.ReducedFrom ?? y;

			return x.ToDisplayString() == y.ToDisplayString();
		}

		public int GetHashCode(IMethodSymbol obj)
		{
			// Normalizes exactly as Equals does, so equal symbols hash alike.
			obj = obj.ReducedFrom ?? obj;
			return obj.ToDisplayString().GetHashCode();
		}
	}
}
