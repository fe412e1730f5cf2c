using DebuggerShared.Extension_Methods.Helpers;
using Microsoft.CodeAnalysis;
using DebuggerShared.Roslyn;

namespace Microsoft.CodeAnalysis.Shared.Extensions
{
    /// <summary>
    /// Maps a Roslyn symbol to the Glyph icon that represents it. Alias, array and pointer symbols
    /// recurse to the symbol they stand for, so an array of a struct shows the struct's icon.
    /// Events, non-enum fields, named types, non-operator methods and properties first pick the
    /// public variant of their icon and then shift it by the declared accessibility. All other
    /// symbols return at once. Symbol kinds or type kinds with no icon raise an ArgumentException.
    /// </summary>
    public static class SymbolExtensions
    {
        public static Glyph GetGlyph(this ISymbol symbol)
        {
            // Holds the public variant until the accessibility switch below adjusts it; only cases
            // that break out of the switch reach that step.
            Glyph glyph;

            switch (symbol.Kind)
            {
                case SymbolKind.Alias:
                    return GetGlyph(((IAliasSymbol)symbol).Target);

                case SymbolKind.Assembly:
                    return Glyph.Assembly;

                case SymbolKind.ArrayType:
                    return GetGlyph(((IArrayTypeSymbol)symbol).ElementType);

                case SymbolKind.DynamicType:
                    // Returned directly, so dynamic always shows as a public class.
                    return Glyph.ClassPublic;

                case SymbolKind.Event:
                    glyph = Glyph.EventPublic;
                    break;

                case SymbolKind.Field:
                    // Enum members return before the accessibility step, so they keep one icon
                    // whatever their access. The null-conditional covers fields with no containing
                    // type.
                    if (symbol.ContainingType?.TypeKind == TypeKind.Enum)
                    {
                        return Glyph.EnumMember;
                    }
                    else
                    {
                        glyph = ((IFieldSymbol)symbol).IsConst ? Glyph.ConstantPublic : Glyph.FieldPublic;
                    }
                    break;
                case SymbolKind.Label:
                    return Glyph.Label;

                case SymbolKind.Local:
                    return Glyph.Local;

                case SymbolKind.NamedType:
                case SymbolKind.ErrorType:
                    // Ordinary and error named types both branch on TypeKind; a TypeKind of Error
                    // gets the Error icon with no accessibility shift.
                    switch (((INamedTypeSymbol)symbol).TypeKind)
                    {
                        case TypeKind.Class:
                            glyph = Glyph.ClassPublic;
                            break;
                        case TypeKind.Delegate:
                            glyph = Glyph.DelegatePublic;
                            break;
                        case TypeKind.Enum:
                            glyph = Glyph.EnumPublic;
                            break;
                        case TypeKind.Interface:
                            glyph = Glyph.InterfacePublic;
                            break;
                        case TypeKind.Module:
                            glyph = Glyph.ModulePublic;
                            break;
                        case TypeKind.Struct:
                            glyph = Glyph.StructurePublic;
                            break;
                        case TypeKind.Error:
                            return Glyph.Error;
                        default:
                            throw new System.ArgumentException("The symbol does not have an icon", "symbol");
                    }
                    break;

                case SymbolKind.Method:
                    var methodSymbol = (IMethodSymbol)symbol;
                    // Operators and conversions share one icon that ignores accessibility.
                    // Extension methods, declared or in reduced form, get the extension icon and
                    // still take the accessibility shift.
                    if (methodSymbol.MethodKind == MethodKind.UserDefinedOperator || methodSymbol.MethodKind == MethodKind.Conversion)
                    {
                        return Glyph.Operator;
                    }
                    else if (methodSymbol.IsExtensionMethod || methodSymbol.MethodKind == MethodKind.ReducedExtension)
                    {
                        glyph = Glyph.ExtensionMethodPublic;
                    }
                    else
                    {
                        glyph = Glyph.MethodPublic;
                    }

                    break;

                case SymbolKind.Namespace:
                    return Glyph.Namespace;

                case SymbolKind.NetModule:
                    return Glyph.Assembly;

                case SymbolKind.Parameter:
                    // Parameters for which IsValueParameter holds show the Keyword icon; all
                    // others show Parameter.
                    if (symbol.IsValueParameter())
                    {
                        return Glyph.Keyword;
                    }

                    return Glyph.Parameter;

                case SymbolKind.PointerType:
                    return GetGlyph(((IPointerTypeSymbol)symbol).PointedAtType);

                case SymbolKind.Property:
                    // A WithEvents property is shown with the field icon, then shifted by
                    // accessibility like any field.
                    if (((IPropertySymbol)symbol).IsWithEvents)
                    {
                        glyph = Glyph.FieldPublic;
                    }
                    else
                    {
                        glyph = Glyph.PropertyPublic;
                    }

                    break;

                case SymbolKind.RangeVariable:
                    return Glyph.RangeVariable;

                case SymbolKind.TypeParameter:
                    return Glyph.TypeParameter;

                default:
                    throw new System.ArgumentException("The symbol does not have an icon", "symbol");
            }

            // Adds the distance between the public and private, internal or protected class icons
            // to the chosen public icon, which relies on every Glyph group ordering its variants
            // as the class group does. Example: a private const field starts as ConstantPublic and
            // ends as ConstantPrivate. Public and every other accessibility leave the icon
            // unchanged.
            switch (symbol.DeclaredAccessibility)
            {
                case Accessibility.Private:
                    glyph += Glyph.ClassPrivate - Glyph.ClassPublic;
                    break;

                case Accessibility.Internal:
                    glyph += Glyph.ClassInternal - Glyph.ClassPublic;
                    break;

                case Accessibility.ProtectedAndInternal:
                // All three protected forms, including private protected and protected internal,
                // map to the protected icon.
                case Accessibility.Protected:
                case Accessibility.ProtectedOrInternal:
                    glyph += Glyph.ClassProtected - Glyph.ClassPublic;
                    break;
            }

            return glyph;
        }

    }
}
