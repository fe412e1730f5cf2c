/*
 * Gets the text a debugger feature should act on from the active code window: the highlighted text
 * if there is any, otherwise the expression at the start of the selection, found through Roslyn.
 * GetTextUnderCaret falls back to FindExpressionUnderCaret, which maps the selection start to a
 * position in the file's syntax tree and hands it to GetExpressionText; GetSelection never falls
 * back. A selection of only whitespace counts as no selection.
 */
using System;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using Microsoft.VisualStudio.TextManager.Interop;
using DebuggerShared.ContextActions;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using TextSpan = Microsoft.CodeAnalysis.Text.TextSpan;

namespace DebuggerShared.Visualizer.Controller
{
    public static class ExpressionUnderCaretObtainHelper
    {
        /// <summary>
        /// Returns the text selected (highlighted) in the code window, or an empty string if nothing is selected.
        /// </summary>
        public static string GetSelection()
        {
            var activeView = VisualStudioServices.VsTextManager.GetActiveCodeView();
            var selection = activeView.GetSelection();
            var textUnderCaret = activeView.GetBuffer().GetText(selection.Start, selection.End);
            if (string.IsNullOrWhiteSpace(textUnderCaret)) return string.Empty;

            return textUnderCaret;
        }

        /// <summary>
        /// Returns the text selected (highlighted) in the code window.
        /// If while debugging no text is selected, find the pointing expression to watch.
        /// </summary>
        public static string GetTextUnderCaret(IRoslynServices roslyn)
        {
            var activeView = VisualStudioServices.VsTextManager.GetActiveCodeView();
            DebuggerRegion selection = activeView.GetSelection();
            var textUnderCaret = activeView.GetBuffer().GetText(selection.Start, selection.End);
            if (string.IsNullOrWhiteSpace(textUnderCaret))
                return FindExpressionUnderCaret(roslyn, activeView, selection);

            return textUnderCaret;
        }

        private static string FindExpressionUnderCaret(IRoslynServices roslyn, IVsTextView activeView, DebuggerRegion selection)
        {
            // Only the syntax tree of the semantic model is used; the selection start, a line and
            // column pair, becomes a character offset in that tree.
            var fullPath = activeView.GetFullPath();
            var semanticModel = roslyn.GetSemanticModel(fullPath);
            var syntaxTree = semanticModel.SyntaxTree;
            var position = syntaxTree.GetPosition(selection.Start);
            var expression = CompleteExpressionFinder.GetCompleteExpressionAt(syntaxTree, position);
            return GetExpressionText(syntaxTree, position, expression);
        }

        public static TextSpan FindConditionalAccessTextSpan(SyntaxNode expression, ConditionalAccessExpressionSyntax conditionalAccessExpresion)
        {
            // Covers the text from the start of the conditional access to the end of the
            // expression: a start of 10 and an end of 25 give a span at 10 of length 15. The
            // expression must not end before the conditional access starts, or the length is
            // negative and the TextSpan constructor throws.
            var length = expression.Span.End - conditionalAccessExpresion.Span.Start;
            return new TextSpan(conditionalAccessExpresion.Span.Start, length);
        }

        public static string GetExpressionText(SyntaxTree syntaxTree, int position, ExpressionSyntax expression)
        {
            // Declared names win over the passed expression: if the node found at the position is
            // the declarator count = 5 of int count = 5, the result is count; a parameter works
            // the same way.
            var node = syntaxTree.GetRoot().FindNodeWithoutTrivia(new TextSpan(position, 0), false);
            var declaratorExpression = node as VariableDeclaratorSyntax;
            if (declaratorExpression != null)
            {
                return declaratorExpression.Identifier.ToString();
            }

            var parameter = node as ParameterSyntax;
            if (parameter != null)
            {
                return parameter.Identifier.ToString();
            }

            if (expression != null)
            {
                return expression.AugmentToString();
            }

            return string.Empty;
        }
    }
}
