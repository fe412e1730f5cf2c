/*
 * Finds the whole expression at a caret position in a C# syntax tree and registers a bold,
 * underlined editor format for the context classification. The finder starts from the node under
 * the caret, climbs to the nearest expression, and then widens it: a member name becomes its
 * member access, and a callee becomes its call.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.Roslyn;

namespace DebuggerShared.ContextActions
{
	public static class CompleteExpressionFinder
	{
		public static ExpressionSyntax GetCompleteExpression(SyntaxNode node)
		{
			if (node == null)
				return null;

			// Takes the nearest expression at or above the node; returns null if the node is not
			// inside any expression.
			var expressionAtPosition = node.AncestorsAndSelf().OfType<ExpressionSyntax>().FirstOrDefault();

			if (expressionAtPosition == null)
				return null;

			var memberAccessExpressionSyntax = expressionAtPosition.Parent as MemberAccessExpressionSyntax;
			// Widening happens only for the right-hand name, so in "foo.Bar()" the caret on Bar
			// gives foo.Bar and then the call foo.Bar(). The caret on foo stays on foo, because
			// foo is the member access's Expression, not its Name.
			if ((expressionAtPosition is IdentifierNameSyntax) && (memberAccessExpressionSyntax != null) && (expressionAtPosition == memberAccessExpressionSyntax.Name))
			{
				expressionAtPosition = memberAccessExpressionSyntax;
			}

			var callExpressionSyntax = expressionAtPosition.Parent as InvocationExpressionSyntax;
			// The call is returned only when the expression is its target, not one of its
			// arguments.
			if ((callExpressionSyntax != null) && (expressionAtPosition == callExpressionSyntax.Expression))
			{
				return callExpressionSyntax;
			}

			return expressionAtPosition;
		}


		[CanBeNull]
		public static ExpressionSyntax GetCompleteExpressionAt(SyntaxTree syntaxTree, int position)
		{
			var rootNode = syntaxTree.GetRoot();
			var nodeUnderCaret = rootNode.FindNodeWithoutTrivia(new TextSpan(position, 0));
			// If the node found is a conditional access such as a?.b, the lookup is retried one
			// character to the right.
			if (nodeUnderCaret is ConditionalAccessExpressionSyntax)
				nodeUnderCaret = rootNode.FindNodeWithoutTrivia(new TextSpan(position + 1, 0));
			return GetCompleteExpression(nodeUnderCaret);
		}
	}

	/// <summary>
	///     Defines a bold, underlined editor format for the context classification type.
	/// </summary>
	[Export(typeof(EditorFormatDefinition))]
	[Name(Name)]
	[ClassificationType(ClassificationTypeNames = Name)]
	[UserVisible(true)]
	[Order(After = Priority.High)]
	internal sealed class ContextFormatDefinition : ClassificationFormatDefinition
	{
		/// <summary>
		/// Used both as the export name and as the classification type this format applies to, so
		/// the two must stay equal.
		/// </summary>
		public const string Name = "SolvaVexContextFormatDefinition2";

		public ContextFormatDefinition()
		{
			DisplayName = "Context";
			TextDecorations = System.Windows.TextDecorations.Underline;
			IsBold = true;
		}
	}
}
