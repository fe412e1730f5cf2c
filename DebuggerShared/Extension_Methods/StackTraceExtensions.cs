/*
 * Picks the one symbol a stack frame refers to. A candidate must share the frame's member name and
 * containing type, and, if it is a method, its parameter count, type-argument count and ordered
 * parameter type names. No match or several matches give null.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Shared.Extensions;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Extension_Methods.Helpers;

namespace DebuggerShared.Extension_Methods
{
	public static class StackTraceExtensions
	{
		public static bool StackFrameMatchesSymbol(this StackTraceElement frame, ISymbol symbol)
		{
			// Nested types carry '+' in metadata names, so it becomes '.' before comparing with
			// the frame's type; a null symbol never matches.
			return symbol != null
				   && frame.MethodOrPropertyName.Equals(symbol.Name)
				   && symbol.ContainingType.GetFullyQualifiedMetadataName().Replace('+', '.').Equals(frame.MethodType);
		}

		public static bool AreSameParameters(this StackTraceElement frame, IMethodSymbol method)
		{
			// check that number of args match, do not continue otherwise
			if (method.Parameters.Length != frame.ParametersTypes.Count()
				|| method.TypeParameters.Count() != frame.TypeArgumentsOfMethodCount)
			{
				return false;
			}

			var frameParameters = frame.ParametersTypes;
			// Types are compared in order, so an overload with the same types swapped fails.
			var methodParameters = method.OriginalDefinition.Parameters.Select(GetParameterTypeName);
			// check that argument types match
			return frameParameters.SequenceEqual(methodParameters);
		}

		/// <summary>
		/// Uses definition metadata names, so int[] gives "Int32[]" and List&lt;T&gt; gives
		/// "List`1".
		/// </summary>
		private static string GetParameterTypeName(IParameterSymbol p) 
			=> p.Type.IsArrayType() ? ((IArrayTypeSymbol)p.Type).ElementType.OriginalDefinition.MetadataName + "[]"
									: p.Type.OriginalDefinition.MetadataName;

        public static IList<ISymbol> MatchSymbolsToFrame(this AbstractStackFrame frame, IEnumerable<ISymbol> symbols)
		{
			return symbols.Where(symbol
													=> frame.StackFrameMatchesSymbol(symbol) &&
													   IsMatchingOverload(frame, symbol)).ToList();
		}

		static bool IsMatchingOverload(AbstractStackFrame frame, ISymbol symbol)
        {
			if (!(symbol is IMethodSymbol methodSymbol))
			{
				// Properties and other non-methods have no overloads, so the name and type check
				// alone decides.
				return true;
			}
			return frame.AreSameParameters(methodSymbol);
		}
    }
}
