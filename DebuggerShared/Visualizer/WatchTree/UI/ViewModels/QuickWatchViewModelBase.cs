/*
 * Holds a quick watch window's state: captions, buttons, the expression text and the values the
 * watch tree shows. Reevaluate runs the expression through the evaluator, replaces the shown
 * values with the single result and moves the expression to the top of the recent list. Subclasses
 * choose the recent list, the context and may override evaluation.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.UI.ViewModels
{
    /// <summary>
    /// What a quick watch window shows: an expression the user can edit, the values it evaluates to (shown in the
    /// watch tree) and the window's buttons. Evaluating an expression puts it first in the recent expressions.
    /// </summary>
    public abstract class QuickWatchViewModelBase : ObservableObject
    {
        private readonly IExpressionEvaluator _expressionEvaluator;
        private string _expressionText;
        private IEnumerable<IDataValue> _valuesToShow = Enumerable.Empty<IDataValue>();

        protected QuickWatchViewModelBase(IExpressionEvaluator expressionEvaluator)
        {
            _expressionEvaluator = expressionEvaluator;
            Buttons = new List<ButtonViewModel>();
            // The default clear command does nothing; the setter lets a subclass supply one, which
            // QuickWatchWindow runs on close.
            ClearDataCommand = new RelayCommand(o => { });
        }

        public string WindowTitle { get; set; }

        public string ComboCaption { get; set; }

        public string WatchControlCaption { get; set; }

        public bool AllowEditing { get; set; }

        public bool AutoExpandRootNode { get; set; }

        public MemberReferenceObjectPath MemberToEmphasize { get; set; }

        public List<ButtonViewModel> Buttons { get; set; }

        public ICommand ClearDataCommand { get; set; }

        public string ExpressionText
        {
            get { return _expressionText; }
            set { Set(ref _expressionText, value); }
        }

        public IEnumerable<IDataValue> ValuesToShow
        {
            get { return _valuesToShow; }
            protected set { Set(ref _valuesToShow, value); }
        }

        public abstract ObservableCollection<CodeEditorComboBoxItemViewModel> RecentExpressions { get; }

        public virtual bool ShowOnlyTypesInCompletionWindow => false;

        public virtual SolvaVexContext ContextType => SolvaVexContext.Quickwatch;

        public virtual bool ShowTypeColumn => false;

        /// <summary>
        /// Evaluates the expression and shows the result.
        /// </summary>
        public void Reevaluate(string expressionText)
        {
            // Null, empty or whitespace input leaves the text, values and recent list unchanged.
            if (string.IsNullOrWhiteSpace(expressionText))
            {
                return;
            }

            ExpressionText = expressionText;
            // Replaces any earlier values, including several compared ones, with the one result.
            ValuesToShow = new[] { EvaluateExpression(expressionText) };

            // An existing entry with the same name is removed first, so the list holds each
            // expression once with the newest at index 0.
            var recent = RecentExpressions.FirstOrDefault(e => e.Name == expressionText);
            if (recent != null)
            {
                RecentExpressions.Remove(recent);
            }

            RecentExpressions.Insert(0, new CodeEditorComboBoxItemViewModel { Name = expressionText });
        }

        protected virtual IDataValue EvaluateExpression(string expressionText)
        {
            return _expressionEvaluator.EvaluateExpression(expressionText, true);
        }
    }
}
