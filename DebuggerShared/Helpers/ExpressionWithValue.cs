/*
 * Pairs a Roslyn syntax node with an optional debugger value and turns that value into display
 * text or into name/value pairs for presentation. Create builds a bare identifier node,
 * DisplayText relies on ValueToText, and ToString puts the text before the expression.
 */
using System.Text.RegularExpressions;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using ProfilingServerShared;

namespace DebuggerShared.Helpers
{
	using Extension_Methods;
	public class ExpressionWithValue
	{
		public ExpressionWithValue( SyntaxNode expression, IDataValue value )
		{
			Expression = expression;
			Value = value;
		}

		public static ExpressionWithValue Create( string identifier , IDataValue value = null )
		{
			return new ExpressionWithValue( SyntaxFactory.IdentifierName( identifier ), value );
		}

		public SyntaxNode Expression { get; private set; }

		[CanBeNull]
		public IDataValue Value { get; private set; }

		public override string ToString()
		{
			return $"{DisplayText()} \t\t\t {Expression}";
		}

		public virtual string DisplayText()
		{
			return ValueToText( Value );
		}

		protected static string ValueToText( IDataValue value )
		{
			if(value == null)
			{
				return "?";
			}
			var text = value.PrettyPrint( false );
			// Strips one outer pair of braces, so "{Count = 3}" becomes "Count = 3"; text that
			// lacks either brace is returned unchanged.
			var m = Regex.Match( text , @"^{(.*)}$" );
			if(m.Success)
			{
				text = m.Groups[1].Value;
			}
			return text;
		}

		public NameValuePair[] GetNameValuePairs()
		{
			if(Value == null)
			{
				return null;
			}
			return StarredValuesObtainer.GetValuesToPresent( Value , false , "" , true , null , false );
		}
	}
}
