/*
 * Created once per container (CreationPolicy.Shared), it turns a request for a text view and a
 * debugger line and column into a data tip. The view's code is parsed through the Roslyn services,
 * the complete expression at that place is found, and its text is evaluated. The result goes to
 * the provider the factory returns. The call ends early when there is no position, no parsed tree
 * or no expression, or when the provider's window already shows a data tip over that expression's
 * span.
 */
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using Microsoft.VisualStudio.TextManager.Interop;
using DebuggerShared.ContextActions;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.DataTip_replacement;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;

namespace SafeDebuggerShared.Visualizer.DataTip_replacement {
	/// <summary>
	/// Opens the data tip of the expression at a position of a text view: the view's code is parsed, the
	/// complete expression there evaluated and handed to the data tip provider.
	/// </summary>
	[FeatureExport(typeof(IDataTipReplacer))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class DataTipReplacer : IDataTipReplacer {
		/// <summary>
		/// Passed as it stands to the provider's ShowDataTip with every data tip this class opens.
		/// </summary>
		const int AuraSize = 20;

		readonly IRoslynServices _roslyn;
		readonly IExpressionEvaluator _expressionEvaluator;
		readonly DataTipProviderFactory _dataTipProviderFactory;

		[ImportingConstructor]
		public DataTipReplacer(IRoslynServices roslyn, IExpressionEvaluator expressionEvaluator, DataTipProviderFactory dataTipProviderFactory) {
			try {
				_roslyn = roslyn;
				_expressionEvaluator = expressionEvaluator;
				_dataTipProviderFactory = dataTipProviderFactory;
			} catch (Exception e) {
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
			}
		}

		public void ShowDataTip(IVsTextView activeCodeView, DebuggerPosition? location) {
			// A null location skips parsing, and a null tree, either way, ends the call, so
			// location.Value below is read only when a location was given.
			var syntaxTree = location == null ? null : _roslyn.ParseCodeFromView(activeCodeView);
			if (syntaxTree == null) {
				return;
			}

			// GetPosition turns the debugger's one-based line and column into an offset in the
			// tree's text.
			var expression = CompleteExpressionFinder.GetCompleteExpressionAt(syntaxTree, syntaxTree.GetPosition(location.Value));
			var dataTipProvider = _dataTipProviderFactory.GetDataTipProvider();
			if (expression == null || (dataTipProvider.Window != null && dataTipProvider.Window.IsShowingDataTipOver(expression.Span))) {
				return;
			}

			// NormalizeWhitespace gives the expression canonical spacing (a  .  b becomes a.b),
			// and this one text is both evaluated and stored in the DataTipInfo.
			var text = expression.NormalizeWhitespace().ToString();
			var dataTipInfo = new DataTipInfo(SolvaVexContext.DataTip, syntaxTree, expression.Span, _expressionEvaluator.EvaluateExpression(text), text);
			dataTipProvider.ShowDataTip(dataTipInfo, AuraSize, () => true, null);
		}
	}
}
