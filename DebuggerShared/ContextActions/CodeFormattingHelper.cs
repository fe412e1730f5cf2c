/*
 * Strips all comments and collapses spacing in a C# statement by reparsing it, so that texts
 * differing only in formatting come out identical.
 */
using System;
using System.Linq.Expressions;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;

namespace DebuggerShared.ContextActions
{
	public static class CodeFormattingHelper
	{
		public static string GetWhitespaceNormalizedCode(string code)
		{
			try
			{
				// Text starting with "$" is returned untouched, without parsing.
				if (code.StartsWith("$"))
					return code;

				var statementSyntax = SyntaxFactory.ParseStatement(code);
				// Every trivia node is replaced with empty trivia before NormalizeWhitespace
				// re-inserts canonical spacing, so "a  +b // x" becomes "a + b". Any exception
				// falls through and returns the input unchanged.
				return code = statementSyntax.ReplaceTrivia(statementSyntax.DescendantTrivia(), (t1, t2) => default(SyntaxTrivia)).NormalizeWhitespace().ToString();
			}
			catch (Exception)
			{
			}
			return code;
		}
	}
}
