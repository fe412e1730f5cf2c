/*
 * Matches a debugger stack frame to Roslyn symbols by name, containing type and, for methods,
 * signature. The containing type's metadata name has the nested-type separator '+' turned into '.'
 * before it is compared with the frame's type string. MatchMethodSymbolsToFrame keeps candidates
 * that pass both the name and type check and the parameter-type check, and returns one only if it
 * is unambiguous.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Roslyn;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Shared.Extensions;

namespace DebuggerShared.Extension_Methods
{
    public static class StackFrameExtensions
    {
        /// <summary>
        /// Besides name and type, requires equal parameter count and generic arity, but does not
        /// compare parameter types.
        /// </summary>
        public static bool StackFrameMatchesSymbol(this AbstractStackFrame frame, IMethodSymbol symbol)
        {
            if (symbol != null && 
                frame.MethodOrPropertyName.Equals(symbol.Name) &&
                symbol.ContainingType.GetFullyQualifiedMetadataName().Replace('+','.').Equals(frame.MethodType))
            {
                if (symbol.Parameters.Length == frame.ParametersTypes.Count())
                {
                    return symbol.TypeParameters.Count() == frame.TypeArgumentsOfMethodCount;
                }
            }
            return false;
        }

        /// <summary>
        /// Compares only name and containing type, so any overload or non-method member with that
        /// name matches.
        /// </summary>
        public static bool StackFrameMatchesSymbol(this AbstractStackFrame frame, ISymbol symbol)
        {
            if (symbol != null &&
                frame.MethodOrPropertyName.Equals(symbol.Name) &&
                symbol.ContainingType.GetFullyQualifiedMetadataName().Replace('+', '.').Equals(frame.MethodType))
            {
                    return true;
            }
            return false;
        }

        public static bool AreSameParameters(this AbstractStackFrame frame, IMethodSymbol method)
        {
            // Cheap count checks come first, so SequenceEqual only runs on lists of the same
            // length.
            if (method.Parameters.Length != frame.ParametersTypes.Count()
                || method.TypeParameters.Count() != frame.TypeArgumentsOfMethodCount)
            {
                return false;
            }
            var left = frame.ParametersTypes;
            // OriginalDefinition gives declared names, so a List<int> parameter yields "List`1",
            // matching unconstructed frame type names.
            var right = method.OriginalDefinition.Parameters.Select(GetParameterTypeName);
            return left.SequenceEqual(right);
        }

        private static string GetParameterTypeName(IParameterSymbol p)
        {
            if (p.Type.IsArrayType())
            {
                // A string[] parameter yields "String[]".
                return ((IArrayTypeSymbol)p.Type).ElementType.OriginalDefinition.MetadataName + "[]";
            }
            return p.Type.OriginalDefinition.MetadataName;
        }

        private static bool IsMatchingOverload(AbstractStackFrame frame, ISymbol symbol)
        {
            // Non-method symbols always pass; methods must match parameters.
            return !(symbol is IMethodSymbol method) || AreSameParameters(frame, method);
        }

        public static IMethodSymbol MatchMethodSymbolsToFrame(this AbstractStackFrame frame, IEnumerable<IMethodSymbol> methods)
        {
            var matchingMethods = (from m in methods
                where StackFrameMatchesSymbol(frame, m)                
                where AreSameParameters(frame, m)
                select m).ToList();
            // Zero or several matches both give null.
            return matchingMethods.Count != 1 ? null : matchingMethods.First();
        }
    }
}
