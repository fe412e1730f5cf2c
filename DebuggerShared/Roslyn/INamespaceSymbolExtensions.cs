/*
 * Compares namespaces by walking their containing-namespace chains.
 */
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public static class INamespaceSymbolExtensions
    {
        public static bool IsDescendantOrSame(this INamespaceSymbol @this, INamespaceSymbol ancestorCandidate)
        {
            while (@this != null && !@this.IsGlobalNamespace)
            {
                if (object.Equals(@this, ancestorCandidate))
                    return true;
                @this = @this.ContainingNamespace;
            }
            return false;
        }

        /// <summary>
        /// Nulls give false and two global namespaces give true; otherwise both must share a
        /// containing namespace, so A.B and A.C are siblings.
        /// </summary>
        public static bool IsSiblingOf(this INamespaceSymbol @this, INamespaceSymbol anotherNamespace)
        {
            if ((@this != null && anotherNamespace == null) || (@this == null))
                return false;
            if (@this.IsGlobalNamespace && anotherNamespace.IsGlobalNamespace)
                return true;
            if (@this.IsGlobalNamespace && !anotherNamespace.IsGlobalNamespace ||
                !@this.IsGlobalNamespace && anotherNamespace.IsGlobalNamespace)
                return false;
            return object.Equals(@this.ContainingNamespace, anotherNamespace.ContainingNamespace);
        }
    }
}
