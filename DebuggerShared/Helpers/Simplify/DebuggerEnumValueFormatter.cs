/*
 * Turns an enum constant from Roslyn into display text. A named value gives its field name, flag
 * combinations become names joined by " | ", and anything else is shown as a cast such as (E)5.
 * All values are converted to ulong so that bit tests work the same for every underlying type.
 * Output is built in a shared StringBuilder that each FormatEnum call replaces, so one instance
 * must not format on two threads at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Shared.Extensions;

namespace DebuggerShared.Helpers.Simplify
{
    public class DebuggerEnumValueFormatter
    {
        /// <summary>
        /// Replaced at the start of every FormatEnum call, so no text carries over from earlier
        /// calls.
        /// </summary>
        private StringBuilder _sb = new StringBuilder();

        /// <summary>
        /// For a non-flags enum, preferNumericValueOrExpandedFlags prints the raw number. For a
        /// flags enum it instead makes a value equal to one field be split into smaller flags.
        /// </summary>
        public string FormatEnum(INamedTypeSymbol enumType, object constantValue, bool preferNumericValueOrExpandedFlags)
        {
            _sb = new StringBuilder();
            if (IsFlagsEnum(enumType))
            {
                AddFlagsEnumConstantValue(enumType, constantValue, preferNumericValueOrExpandedFlags);
            }
            else if (preferNumericValueOrExpandedFlags)
            {
                _sb.Append(constantValue); //For numeric base just show its value.

            }
            else
            {
                AddNonFlagsEnumConstantValue(enumType, constantValue);
            }

            return _sb.ToString();
        }


        /// <summary>
        /// Counts as a flags enum only if it has a parameterless attribute constructor on a type
        /// named FlagsAttribute in a namespace named System directly under the global namespace. A
        /// FlagsAttribute declared in any other namespace does not count.
        /// </summary>
        private static bool IsFlagsEnum(ITypeSymbol typeSymbol)
        {
            if (typeSymbol.TypeKind != TypeKind.Enum)
            {
                return false;
            }

            var isFlags = typeSymbol.GetAttributes().Any(attr =>
            {
                var ctor = attr.AttributeConstructor;
                if (ctor != null)
                {
                    var container = ctor.ContainingType;
                    if (!ctor.Parameters.Any() && container.Name == "FlagsAttribute")
                    {
                        var parent = container.ContainingSymbol;
                        if (parent.Kind == SymbolKind.Namespace && parent.Name == "System" && ((INamespaceSymbol)parent.ContainingSymbol).IsGlobalNamespace)
                        {
                            return true;
                        }
                    }
                }

                return false;
            });

            return isFlags;
        }

        private void AddFlagsEnumConstantValue(INamedTypeSymbol enumType, object constantValue, bool preferNumericValueOrExpandedFlags)
        {
            var enumFields = new List<EnumField>();
            GetSortedEnumFields(enumType, enumFields);

            var matches = new List<EnumField>();
            this.AddFlagsEnumConstantValue(enumType, constantValue, enumFields, matches, preferNumericValueOrExpandedFlags);
        }

        /// <summary>
        /// Fields whose bits are all still set in the remaining value are taken and their bits
        /// cleared. With A=1 and B=4, the value 5 takes A and B and leaves 0, giving "A | B" in
        /// some order. The value 7 leaves bit 2, which no field covers, so it falls through to the
        /// cast form.
        /// </summary>
        private void AddFlagsEnumConstantValue(INamedTypeSymbol enumType, object constantValue, List<EnumField> allFields, List<EnumField> usedFields, bool preferNumericValueOrExpandedFlags)
        {
            var specialType = enumType.EnumUnderlyingType.SpecialType;
            var originalValue = ConvertEnumUnderlyingTypeToUInt64(constantValue, specialType);

            var value = originalValue;
            if (value != 0)
            {
                foreach (var field in allFields)
                {
                    var fieldValue = field.Value;

                    // With expanded flags preferred, a field equal to the whole value is skipped.
                    // If All=5, the value 5 is then shown as its parts rather than as All.
                    if (preferNumericValueOrExpandedFlags && fieldValue == originalValue)
                    {
                        continue;
                    }

                    if (fieldValue != 0 && (value & fieldValue) == fieldValue)
                    {
                        usedFields.Add(field);
                        value &= ~fieldValue;

                        if (value == 0)
                        {
                            break;
                        }
                    }
                }
            }

            // Miscellaneous bits found. Display the value as explicitly cast.
            if (value != 0 || usedFields.Count == 0)
            {
                if (preferNumericValueOrExpandedFlags)
                {
                    _sb.Append(constantValue);
                }
                else
                {
                    // Only a zero value can match a field here, for example a None = 0 member.
                    // Non-zero values with leftover bits always get the cast form.
                    var match = originalValue == 0
                      ? EnumField.FindValue(allFields, 0)
                      : default(EnumField);

                    if (!match.IsDefault)
                    {
                        AppendEnum(match);
                    }
                    else
                    {
                        AppendExplicitlyCastedEnum(enumType, constantValue);
                    }
                }
            }
            else
            {
                // Append each field backwards since we got them in reverse order via bit flag checking above.
                for (var i = usedFields.Count - 1; i >= 0; i--)
                {
                    if (i != usedFields.Count - 1)
                    {
                        _sb.Append(" | ");
                    }

                    AppendEnum(usedFields[i]);
                }
            }
        }

        /// <summary>
        /// Only constant fields are collected, with values converted to ulong, and then sorted by
        /// EnumField.Comparer. The matching loop above depends on this order.
        /// </summary>
        private static void GetSortedEnumFields(INamedTypeSymbol enumType, List<EnumField> enumFields)
        {
            var specialType = enumType.EnumUnderlyingType.SpecialType;

            var members = enumType.GetMembers();
            foreach (var member in members)
            {
                if (member.Kind == SymbolKind.Field)
                {
                    var field = (IFieldSymbol)member;
                    if (field.HasConstantValue)
                    {
                        var enumField = new EnumField(field.Name, ConvertEnumUnderlyingTypeToUInt64(field.ConstantValue, specialType), field);

                        enumFields.Add(enumField);
                    }
                }
            }

            enumFields.Sort(EnumField.Comparer);
        }

        /// <summary>
        /// Needs an exact match of the whole value with one field. Otherwise the value is written
        /// as an explicit cast.
        /// </summary>
        private void AddNonFlagsEnumConstantValue(INamedTypeSymbol enumType, object constantValue)
        {
            var specialType = enumType.EnumUnderlyingType.SpecialType;
            var value = ConvertEnumUnderlyingTypeToUInt64(constantValue, specialType);

            var enumFields = new List<EnumField>();
            GetSortedEnumFields(enumType, enumFields);

            var match = EnumField.FindValue(enumFields, value);
            if (!match.IsDefault)
            {
                
                AppendEnum(match);
            }
            else
            {
                AppendExplicitlyCastedEnum(enumType, constantValue);
            }
        }

        private void AppendExplicitlyCastedEnum(INamedTypeSymbol enumType, object constantValue)
        {
            _sb.Append(string.Format("({0}){1}", enumType.Name, PrimitiveDebugProperty.ToCSharpLiteral(constantValue)));
        }

        private void AppendEnum(EnumField match)
        {
            var symbol = (IFieldSymbol)match.IdentityOpt;
            _sb.Append(symbol.ToDisplayString(SymbolDisplayFormats.NameFormat));
        }



        /// <summary>
        /// Signed values are sign-extended before reinterpretation, so (sbyte)-1 becomes
        /// 0xFFFFFFFFFFFFFFFF, and unchecked keeps this from throwing. Unsigned values are widened
        /// as they are. Any other underlying type throws.
        /// </summary>
        internal static ulong ConvertEnumUnderlyingTypeToUInt64(object value, SpecialType specialType)
        {
            switch (specialType)
            {
                case SpecialType.System_SByte:
                    return unchecked((ulong)(sbyte)value);

                case SpecialType.System_Int16:
                    return unchecked((ulong)(short)value);

                case SpecialType.System_Int32:
                    return unchecked((ulong)(int)value);

                case SpecialType.System_Int64:
                    return unchecked((ulong)(long)value);

                case SpecialType.System_Byte:
                    return (byte)value;

                case SpecialType.System_UInt16:
                    return (ushort)value;

                case SpecialType.System_UInt32:
                    return (uint)value;

                case SpecialType.System_UInt64:
                    return (ulong)value;

                default:
                    throw new Exception();
            }
        }
    }
}
