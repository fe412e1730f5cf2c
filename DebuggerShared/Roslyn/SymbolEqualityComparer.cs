/*
 * Exposes Roslyn's SymbolEquivalenceComparer as an IEqualityComparer<ISymbol>. It reads the
 * comparer's public static Instance field by reflection from the Workspaces assembly on first
 * access and caches the result.
 */
using System.Collections.Generic;
using System.Reflection;
using Microsoft.CodeAnalysis;
using ReflectionMagic;

namespace DebuggerShared.Roslyn
{
    class SymbolEqualityComparer
    {
        private static IEqualityComparer<ISymbol> _instance;

        public static IEqualityComparer<ISymbol> Comparer
        {
            get
            {
                if (_instance == null)
                {
                    // If the type or the field is not found, the reflection call returns null and
                    // the chained call throws.
                    _instance =
                        (IEqualityComparer<ISymbol>) typeof (Workspace).Assembly.GetType("Microsoft.CodeAnalysis.Shared.Utilities.SymbolEquivalenceComparer").GetField("Instance", BindingFlags.Static | BindingFlags.Public).GetValue(null);
                }
                return _instance;
            }
        }
    }
}
