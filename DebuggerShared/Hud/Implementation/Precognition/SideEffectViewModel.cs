/*
 * View model for a side-effect-causing expression during precognitive simplification. It shows "?"
 * until the value has been evaluated. It exposes a command to evaluate the side effect once and
 * one to unmark the expression as pure. It builds the evaluate-now menu items from the current
 * expression and value.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.Precognition.Commands;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using JetBrains.Annotations;

namespace DebuggerShared.Hud.Implementation.Precognition
{
	internal class SideEffectViewModel : SimplifyExpressionViewModel
    {
        private readonly EvaluateNowMenuFactory _evaluateNowMenuFactory;
        public override ExpressionViewModelType ViewModelType => ExpressionViewModelType.SideEffect;
        public ICommand EvaluateSideEffectOnceCommand { get; set; }
        public UnmarkAsPureContextCommand UnmarkAsPureCommand { get; set; }
        /// <summary>
        /// The split button shows either while the value is still unevaluated, or once it is
        /// evaluated and the unmark-as-pure command can run on this expression.
        /// </summary>
        public bool ShouldShowSplitButton => ShouldOfferOptionToStopAlwaysEvaluation || !Value.IsEvaluated;
        public bool ShouldOfferOptionToStopAlwaysEvaluation => Value.IsEvaluated && UnmarkAsPureCommand.CanExecute(ExpressionTextAndValue);
        /// <summary>
        /// A direct cast, so a value of any other type throws InvalidCastException rather than
        /// yielding null.
        /// </summary>
        public SideEffectCausingValue Value => (SideEffectCausingValue) ExpressionTextAndValue.Value;

        [UsedImplicitly]
        public ObservableCollection<MenuItemViewModel> EvaluateNowMenuItems
        {
            // A new collection is built on every read. Any exception from the menu factory is
            // logged and an empty collection is returned, so the menu simply has no items.
            get
            {
                try
                {
                    return new ObservableCollection<MenuItemViewModel>(_evaluateNowMenuFactory.GetMenuItems(ExpressionTextAndValue));
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogException(e);
                    return new ObservableCollection<MenuItemViewModel>();
                }
            }
        }

        public SideEffectViewModel(IEnumerable<IStarsChangedObserver> starsChangedObservers, ICommand evaluateSideEffectOnceCommand, 
            UnmarkAsPureContextCommand unmarkAsPureCommand, EvaluateNowMenuFactory evaluateNowMenuFactory,
			CompleteExpressionViewModel completeExpressionViewModel)
			: base(starsChangedObservers, completeExpressionViewModel, true)
		{
			EvaluateSideEffectOnceCommand = evaluateSideEffectOnceCommand;
            UnmarkAsPureCommand = unmarkAsPureCommand;
            _evaluateNowMenuFactory = evaluateNowMenuFactory;
        }

        protected override DebuggerShared.Visualizer.Factory.SolvaVexContext GetContext()
        {
            return DebuggerShared.Visualizer.Factory.SolvaVexContext.PrecognitiveSimplify;
        }

        protected override string GetDisplayText(ExpressionWithValue ev)
        {
            // The display text is "?" in every case, whether or not the value has been evaluated.
            return "?";
        }

        protected override string GetExpressionText(ExpressionWithValue ev)
        {
            // The expression text is the syntax node's own ToString output.
            return ev.Expression.ToString();
        }

        protected override string GetValueText()
        {
            // Before evaluation the value text is "?", since running the side effect is deferred.
            // After evaluation the base class's text is used.
            if (!Value.IsEvaluated)
            {
                return "?";
            }
            return base.GetValueText();
        }
    }
}
