/*
 * Turns a Roslyn symbol or a set of debugger attribute flags into a standard glyph group and glyph
 * item, then asks an IGlyphService for the matching image. The group picks the icon shape (field,
 * method, class and so on) and the item picks the accessibility overlay. Each public GetGlyph
 * overload pairs the private group and item helpers written for the same input type.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Language.Intellisense;

namespace DebuggerShared.Visualizer.Glyph
{
    public static class GlyphServiceExtensions
    {
        public static ImageSource GetGlyph(this IGlyphService @this, ISymbol symbol)
        {
            return @this.GetGlyph(GetGlyphGroup(symbol), GetGlyphItem(symbol));
        }

        public static ImageSource GetGlyph(this IGlyphService @this, enum_DBG_ATTRIB_FLAGS flags)
        {
            return @this.GetGlyph(GetGlyphGroup(flags), GetGlyphItem(flags));
        }

        /// <summary>
        /// Maps declared accessibility to an overlay: Friend (Roslyn gives it the same value as
        /// Internal) and both protected/internal combinations share the internal overlay, and any
        /// other value, such as NotApplicable, falls back to the public overlay.
        /// </summary>
        private static StandardGlyphItem GetGlyphItem(ISymbol member)
        {
            switch (member.DeclaredAccessibility)
            {
                case Accessibility.Private:
                    return StandardGlyphItem.GlyphItemPrivate;
                case Accessibility.Public:
                    return StandardGlyphItem.GlyphItemPublic;
                case Accessibility.Friend:
                case Accessibility.ProtectedOrInternal:
                case Accessibility.ProtectedAndInternal:
                    return StandardGlyphItem.GlyphItemInternal;
                case Accessibility.Protected:
                    return StandardGlyphItem.GlyphItemProtected;
                default:
                    return StandardGlyphItem.GlyphItemPublic;
            }
        }

        /// <summary>
        /// The narrower predicates for a kind (const fields, internal extension methods) are listed
        /// before the general case of the same kind. Symbols that none of the cases describe, such
        /// as locals and parameters, get the variable glyph through ValueOrDefault. Type parameters
        /// have no case of their own; they are grouped as a type or a struct by whether they are
        /// reference or value types.
        /// </summary>
        private static StandardGlyphGroup GetGlyphGroup(ISymbol member)
        {
            return member.Match().For<StandardGlyphGroup>()
                .Case<IEventSymbol>(Symbol.Is<IEventSymbol>()).Then(StandardGlyphGroup.GlyphGroupEvent)
                .Case<IFieldSymbol>(Symbol.Is<IFieldSymbol>(fs => fs.IsConst)).Then(StandardGlyphGroup.GlyphGroupConstant)
                .Case<IFieldSymbol>(Symbol.Is<IFieldSymbol>()).Then(StandardGlyphGroup.GlyphGroupField)
                .Case<IPropertySymbol>(Symbol.Is<IPropertySymbol>()).Then(StandardGlyphGroup.GlyphGroupProperty)
                .Case<IMethodSymbol>(Symbol.Is<IMethodSymbol>(ms => ms.IsExtensionMethod && (ms.DeclaredAccessibility == Accessibility.ProtectedAndInternal || ms.DeclaredAccessibility == Accessibility.ProtectedOrInternal || ms.DeclaredAccessibility == Accessibility.Internal))).Then(StandardGlyphGroup.GlyphExtensionMethodInternal)
                .Case<IMethodSymbol>(Symbol.Is<IMethodSymbol>(ms => ms.IsExtensionMethod)).Then(StandardGlyphGroup.GlyphExtensionMethod)
                .Case<IMethodSymbol>(Symbol.Is<IMethodSymbol>()).Then(StandardGlyphGroup.GlyphGroupMethod)
                .Case<ITypeSymbol>(Symbol.Is<ITypeSymbol>(ts => ts.TypeKind == TypeKind.Class)).Then(StandardGlyphGroup.GlyphGroupClass)
                .Case<ITypeSymbol>(Symbol.Is<ITypeSymbol>(ts => ts.TypeKind == TypeKind.Interface)).Then(StandardGlyphGroup.GlyphGroupInterface)
                .Case<ITypeSymbol>(Symbol.Is<ITypeSymbol>(ts => ts.TypeKind == TypeKind.Enum)).Then(StandardGlyphGroup.GlyphGroupEnum)
                .Case<ITypeSymbol>(Symbol.Is<ITypeSymbol>(ts => ts.TypeKind == TypeKind.Delegate)).Then(StandardGlyphGroup.GlyphGroupDelegate)
                .Case<ISymbol>(Symbol.Is<ITypeSymbol>(ts => ts.TypeKind == TypeKind.Class)
                         .Or<ITypeParameterSymbol>(tps => tps.IsReferenceType)).Then(StandardGlyphGroup.GlyphGroupType)
                .Case<ISymbol>(Symbol.Is<ITypeSymbol>(ts => ts.TypeKind == TypeKind.Struct)
                         .Or<ITypeParameterSymbol>(tps => tps.IsValueType)).Then(StandardGlyphGroup.GlyphGroupStruct)
                .Case<INamespaceSymbol>(Symbol.Is<INamespaceSymbol>()).Then(StandardGlyphGroup.GlyphGroupNamespace)
                .ValueOrDefault(StandardGlyphGroup.GlyphGroupVariable);
        }

        /// <summary>
        /// Flags are tested public, then protected, then private, so public wins when several
        /// access bits are set; for example PROTECTED | PRIVATE yields the protected overlay. A
        /// value with no access bit gets the public overlay.
        /// </summary>
        private static StandardGlyphItem GetGlyphItem(enum_DBG_ATTRIB_FLAGS dwAttrib)
        {
            if (dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_ACCESS_PUBLIC))
            {
                return StandardGlyphItem.GlyphItemPublic;
            }
            if (dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_ACCESS_PROTECTED))
            {
                return StandardGlyphItem.GlyphItemProtected;
            }
            if (dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_ACCESS_PRIVATE))
            {
                return StandardGlyphItem.GlyphItemPrivate;
            }

            return StandardGlyphItem.GlyphItemPublic;
        }

        /// <summary>
        /// The order of these tests decides the glyph when several kind bits are set: PROPERTY |
        /// DATA gives a property glyph, and DATA | METHOD gives a field glyph. When none of these
        /// bits is set, the variable glyph is returned.
        /// </summary>
        private static StandardGlyphGroup GetGlyphGroup(enum_DBG_ATTRIB_FLAGS dwAttrib)
        {
            if (dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_PROPERTY))
                return StandardGlyphGroup.GlyphGroupProperty;
            if (dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_DATA))
                return StandardGlyphGroup.GlyphGroupField;
            if (dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_CLASS))
                return StandardGlyphGroup.GlyphGroupClass;
            if (dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_METHOD))
                return StandardGlyphGroup.GlyphGroupMethod;
            if (dwAttrib.HasFlag(enum_DBG_ATTRIB_FLAGS.DBG_ATTRIB_EVENT))
                return StandardGlyphGroup.GlyphGroupEvent;

            return StandardGlyphGroup.GlyphGroupVariable;
        }
    }
}
