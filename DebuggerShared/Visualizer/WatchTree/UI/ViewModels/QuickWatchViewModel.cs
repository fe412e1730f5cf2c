/*
 * Builds a quick watch over values already evaluated, titled "Compare" with the compare context
 * when more than one value is given and "Quick Watch" otherwise, with the root node expanded
 * automatically.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.UI.ViewModels
{
    /// <summary>
    /// A quick watch of values already at hand, shown side by side when there are several (a comparison).
    /// </summary>
    public class QuickWatchViewModel : QuickWatchViewModelBase
    {
        /// <summary>
        /// Static, so every quick watch of this kind shares one recent-expressions list.
        /// </summary>
        private static readonly ObservableCollection<CodeEditorComboBoxItemViewModel> _recentExpressions = new ObservableCollection<CodeEditorComboBoxItemViewModel>();
        private readonly bool _isComparison;

        public QuickWatchViewModel(string expressionText, IExpressionEvaluator expressionEvaluator, IEnumerable<IDataValue> values)
            : base(expressionEvaluator)
        {
            var valuesToShow = values.ToList();
            // The values are materialised once, so the count and ValuesToShow see the same items.
            _isComparison = valuesToShow.Count > 1;
            ExpressionText = expressionText;
            ValuesToShow = valuesToShow;
            WindowTitle = _isComparison ? "Compare" : "Quick Watch";
            ComboCaption = "_Expression";
            WatchControlCaption = "_Value";
            AutoExpandRootNode = true;
        }

        public override ObservableCollection<CodeEditorComboBoxItemViewModel> RecentExpressions => _recentExpressions;

        public override SolvaVexContext ContextType => _isComparison ? SolvaVexContext.Compare : SolvaVexContext.Quickwatch;
    }
}
