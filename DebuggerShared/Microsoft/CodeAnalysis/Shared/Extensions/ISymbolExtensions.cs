using System.Collections.Generic;
using System.Linq;

namespace Microsoft.CodeAnalysis.Shared.Extensions
{
    /// <summary>
    /// Symbol questions the breakpoint helpers, the quick actions and the code editor's IntelliSense ask.
    /// </summary>
    public static class ISymbolExtensions
    {
        /// <summary>
        /// Type names as the debugger's function breakpoints write them: namespaces and containing types
        /// joined by dots, no global:: and no keyword aliases.
        /// </summary>
        private static readonly SymbolDisplayFormat VSClassLibraryFormat = new SymbolDisplayFormat(
            globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameAndContainingTypesAndNamespaces,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters);

        public static INamedTypeSymbol GetContainingTypeOrThis(this ISymbol symbol)
        {
            return symbol as INamedTypeSymbol ?? symbol?.ContainingType;
        }

        public static string ToDisplayStringInVSClassLibraryFormat(this ITypeSymbol type)
        {
            return type.ToDisplayString(VSClassLibraryFormat);
        }

        /// <summary>
        /// How far a symbol can be seen from outside: its own accessibility narrowed by every containing
        /// type's (private, or a parameter of a private method, is private).
        /// </summary>
        public static Utilities.SymbolVisibility GetResultantVisibility(this ISymbol symbol)
        {
            switch (symbol.Kind)
            {
                case SymbolKind.Alias:
                case SymbolKind.TypeParameter:
                case SymbolKind.Local:
                    return Utilities.SymbolVisibility.Private;
                case SymbolKind.Parameter:
                    return GetResultantVisibility(symbol.ContainingSymbol);
            }

            var visibility = Utilities.SymbolVisibility.Public;
            for (var current = symbol; current != null && current.Kind != SymbolKind.Namespace; current = current.ContainingSymbol)
            {
                switch (current.DeclaredAccessibility)
                {
                    case Accessibility.NotApplicable:
                    case Accessibility.Private:
                        return Utilities.SymbolVisibility.Private;
                    case Accessibility.Internal:
                    case Accessibility.ProtectedAndInternal:
                        visibility = visibility < Utilities.SymbolVisibility.Internal ? Utilities.SymbolVisibility.Internal : visibility;
                        break;
                    case Accessibility.Protected:
                    case Accessibility.ProtectedOrInternal:
                        visibility = visibility < Utilities.SymbolVisibility.Protected ? Utilities.SymbolVisibility.Protected : visibility;
                        break;
                }
            }
            return visibility;
        }

        public static bool IsConstructor(this IMethodSymbol method)
        {
            return method.MethodKind == MethodKind.Constructor || method.MethodKind == MethodKind.StaticConstructor;
        }

        /// <summary>The type parameters in scope of a symbol: its own, then those of every containing type.</summary>
        public static IEnumerable<ITypeParameterSymbol> GetAvailableTypeParameters(this ISymbol symbol)
        {
            for (var current = symbol; current != null; current = current.ContainingType)
            {
                var own = (current as IMethodSymbol)?.TypeParameters ?? (current as INamedTypeSymbol)?.TypeParameters;
                if (own == null)
                    continue;
                foreach (var typeParameter in own.Value)
                    yield return typeParameter;
            }
        }

        /// <summary>Whether an extension method can be called on a value of <paramref name="type"/>.</summary>
        public static bool IsExtensionMethodCandidateFor(this IMethodSymbol method, ITypeSymbol type)
        {
            return method.IsExtensionMethod && method.ReduceExtensionMethod(type) != null;
        }

        public static bool IsPropertyAccessor(this ISymbol symbol)
        {
            var kind = (symbol as IMethodSymbol)?.MethodKind;
            return kind == MethodKind.PropertyGet || kind == MethodKind.PropertySet;
        }

        public static bool IsEventAccessor(this ISymbol symbol)
        {
            var kind = (symbol as IMethodSymbol)?.MethodKind;
            return kind == MethodKind.EventAdd || kind == MethodKind.EventRemove || kind == MethodKind.EventRaise;
        }

        public static bool IsExplicitImplementation(this ISymbol symbol)
        {
            return (symbol as IMethodSymbol)?.ExplicitInterfaceImplementations.Any() == true
                   || (symbol as IPropertySymbol)?.ExplicitInterfaceImplementations.Any() == true
                   || (symbol as IEventSymbol)?.ExplicitInterfaceImplementations.Any() == true;
        }
    }
}
