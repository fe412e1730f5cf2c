/*
 * Formats a Roslyn type symbol as a debugger-style type name, writing each type argument of a
 * constructed generic type as a bracketed pair of its own formatted name and its assembly name.
 */
using System.Linq;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Visualizer.DumpHeapVisualizer
{
    public class WinDbgHelper
    {
        public static string ToWinDbgTypeName(ITypeSymbol type)
        {
            var arrayType = type as IArrayTypeSymbol;
            if (arrayType != null)
            {
                return string.Format("{0}[{1}]", ToWinDbgTypeName(arrayType.ElementType), new string(',', arrayType.Rank - 1));
            }

            var namedTypeSymbol = type as INamedTypeSymbol;
            // Unbound generics and non-generic types fall through to the plain metadata name.
            if (namedTypeSymbol != null && namedTypeSymbol.TypeArguments.Any() && !type.IsUnboundGenericType())
            {
                return string.Format("{0}[{1}]", namedTypeSymbol.GetFullyQualifiedMetadataName(),
                                     GetTypeArgumentNames(namedTypeSymbol.TypeArguments));
            }

            return type.GetFullyQualifiedMetadataName();
        }

        private static string GetTypeArgumentNames(System.Collections.Immutable.ImmutableArray<ITypeSymbol> typeArguments)
        {
            // Recursive: each argument is formatted by ToWinDbgTypeName, so nested generics nest
            // brackets. Two arguments give {name}[[{arg1}, {asm1}], [{arg2}, {asm2}]].
            return typeArguments.Select(type => string.Format("[{0}, {1}]", ToWinDbgTypeName(type), GetModuleName(type))).ToDelimitedString(", ");
        }

        private static string GetModuleName(ITypeSymbol type)
        {
            var arrayType = type as IArrayTypeSymbol;
            if (arrayType != null)
            {
                return GetModuleName(arrayType.ElementType);
            }

            return type.ContainingAssembly.Name;
        }
    }
}
