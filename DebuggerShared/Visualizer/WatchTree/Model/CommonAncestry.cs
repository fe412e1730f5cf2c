/*
 * Finds what a set of Roslyn type symbols share: one common base class and the interfaces every
 * type implements. The base class is folded pairwise over the types. The fold falls back to object
 * for empty input, for a null type, or for a shared ancestor that is in the base CLR special-type
 * set. The interfaces are the intersection of every type's full interface set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class CommonAncestry
    {
        public static ITypeSymbol GetCommonBaseClass(IEnumerable<ITypeSymbol> typesToCheck)
        {
            // Object is returned before Aggregate runs when no non-null type is present, because
            // Aggregate throws on an empty sequence.
            if (typesToCheck.WhereNotNull().IsEmpty())
            {
                return RoslynConsts.ObjectSymbol;
            }

            return typesToCheck.Aggregate(GetMostDerivedCommonBaseClass);
        }

        private static ITypeSymbol GetMostDerivedCommonBaseClass(ITypeSymbol a, ITypeSymbol b)
        {
            if (a == null || b == null) return RoslynConsts.ObjectSymbol;

            // Intersect keeps the order of a's hierarchy, so the pick is the shared entry that
            // comes earliest in a's list.
            var first = a.GetInheritanceHierarchy().Intersect(b.GetInheritanceHierarchy(), SymbolEqualityComparer.Comparer).FirstOrDefault() as ITypeSymbol;
            if (first != null && !RoslynConsts.BaseClrTypes.Contains(first.SpecialType))
                return first;

            return RoslynConsts.ObjectSymbol;
        }

        public static IEnumerable<INamedTypeSymbol> GetCommonInterfaces(IEnumerable<ITypeSymbol> typesToCheck)
        {
            if (typesToCheck.IsEmpty())
                return Enumerable.Empty<INamedTypeSymbol>();

            return typesToCheck.Select(t => (IEnumerable<INamedTypeSymbol>)t.AllInterfaces)
                .Aggregate((array, symbols) => array.Intersect(symbols, SymbolEqualityComparer.Comparer).Cast<INamedTypeSymbol>());
        }
    }
}
