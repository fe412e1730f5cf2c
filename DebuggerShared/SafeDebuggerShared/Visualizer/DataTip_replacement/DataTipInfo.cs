/*
 * Holds one data tip's context, span in a syntax tree, evaluated debugger value and text. The
 * text-only constructor evaluates the expression in the debugger, with side effects and a timeout,
 * before delegating to the main constructor. The main constructor whitespace-normalizes both the
 * text and the value's display name.
 */
using static SolvaVex.Infrastructure.Common.Consts;
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using DebuggerShared.ContextActions;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;

namespace SafeDebuggerShared.Visualizer.DataTip_replacement {
	public class DataTipInfo {
		public SolvaVexContext Context { get; private set; }
		public TextSpan Span { get; private set; }
		public IDataValue Value { get; private set; }
		public string Text { get; private set; }
		readonly SyntaxTree _tree;

		public DataTipInfo(SolvaVexContext context, SyntaxTree tree, TextSpan span, string text)
			: this(context, tree, span, VisualStudioServices.DteDebugger.EvaluateWithSideEffects(text, DEBUGGER_TIMEOUT_MILISEC), text) {
		}

		public DataTipInfo(SolvaVexContext context, SyntaxTree tree, TextSpan span, IDataValue value, string text = null) {
			_tree = tree;
			Context = context;
			Span = span;
			Text = CodeFormattingHelper.GetWhitespaceNormalizedCode(text);
			Value = value.ChangeDisplayName(CodeFormattingHelper.GetWhitespaceNormalizedCode(value.DisplayName));
		}

		public DebuggerPosition GetColumnLinePosition() {
			// The start of Span is mapped through the tree to a zero-based line and column, then
			// converted to DebuggerPosition.
			return (DebuggerPosition)_tree.GetLocation(Span).GetLineSpan().StartLinePosition;
		}
	}
}
