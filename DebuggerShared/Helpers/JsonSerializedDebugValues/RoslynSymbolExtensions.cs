using System.Collections.Immutable;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Roslyn
{
    public static class RoslynSymbolExtensions
    {
        /// <summary>
        /// The type arguments of a constructed generic type; none for any other type.
        /// </summary>
        public static ImmutableArray<ITypeSymbol> GetTypeArguments(this ITypeSymbol type)
        {
            return type is INamedTypeSymbol namedType ? namedType.TypeArguments : ImmutableArray<ITypeSymbol>.Empty;
        }

        public static bool IsKind(this ISymbol symbol, SymbolKind kind)
        {
            return symbol != null && symbol.Kind == kind;
        }
    }
}
