/*
 * Base view model for a breakpoint with an optional condition expression that is evaluated live in
 * the debugger. The constructor listens to the instance's own PropertyChanged events, so each
 * change to Condition is debounced, evaluated on the dispatcher and written to Evaluation.
 * Evaluation also sets or clears the error flag shown for the condition. Subclasses can rewrite
 * the expression through AugmentConditionForEvaluation before it is evaluated.
 */
using SolvaVex.Infrastructure.Common;
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Windows.Input;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Package;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Tracepoints;

using JetBrains.Annotations;

using ProfilingServerShared;

namespace DebuggerShared.UI
{
    [Export, UsedImplicitly]
    public abstract class SetterConditionalViewModel : BreakpointViewModelBase<BreakpointInfo>
    {
        private bool _isConditionEnabled;
        private string _condition;
        private bool _isErrorInCondition;
        private string _conditionErrorText;
        private bool _evaluation;
        private SetterTracepointPreviewGenerator _previewGenerator;
        private readonly IDisposable _throttledEvalUpdates;
        static readonly TimeSpan MessagePreviewUpdateDelay = TimeSpan.FromMilliseconds(150);
        /// <summary>
        /// Name of the Condition property, used to pick that property's change events out of
        /// PropertyChanged.
        /// </summary>
        static readonly string ExpressionPopertyName = GetString.Of(() => ((SetterConditionalViewModel)null).Condition);

        protected SetterConditionalViewModel(BreakpointOnPropertyHelper helper, BreakpointLocator breakpointLocator,
            INavigationEngine navigationEngine) : base(helper, breakpointLocator, navigationEngine)
        {
            // Throttle waits until Condition has been quiet for 150 ms and then passes only the
            // latest text, so typing triggers one evaluation rather than one per keystroke.
            // ObserveOnDispatcher makes the evaluation, and the property setters it calls, run on
            // the UI thread. An exception in the chain is logged and ends the subscription, after
            // which edits are no longer evaluated.
            _throttledEvalUpdates =
                Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(h => PropertyChanged += h, h => PropertyChanged -= h)
                    .Where(pattern => pattern.EventArgs.PropertyName == ExpressionPopertyName)
                    .Select(pattern => ((SetterConditionalViewModel)pattern.Sender).Condition)
                    .Throttle(MessagePreviewUpdateDelay)
                    .ObserveOnDispatcher()
                    .Select(EvaluateCondition)
                    .Subscribe(evaluation => Evaluation = evaluation, ErrorNotificationLogger.LogException);
        }

        protected override bool CanExecuteOk()
        {
            return true;
        }

        public bool Evaluation
        {
            get { return _evaluation; }
            // Besides its own change, this also announces IsConditionEnabled and asks WPF to
            // requery commands, so bindings and command states that depend on the result refresh.
            set
            {
                _evaluation = value;
                RaisePropertyChanged(GetString.Of(() => Evaluation));
                RaisePropertyChanged(GetString.Of(() => IsConditionEnabled));
                CommandManager.InvalidateRequerySuggested();
            }
        }

        public bool IsConditionEnabled
        {
            get { return _isConditionEnabled; }
            set
            {
                _isConditionEnabled = value;
                RaisePropertyChanged(GetString.Of(() => IsConditionEnabled));
            }
        }

        public string Condition
        {
            get { return _condition; }
            set
            {
                _condition = value;
                RaisePropertyChanged(GetString.Of(() => Condition));
            }
        }

        public bool IsErrorInCondition
        {
            get { return _isErrorInCondition; }
            set
            {
                _isErrorInCondition = value;
                RaisePropertyChanged(GetString.Of(() => IsErrorInCondition));
            }
        }

        public string ConditionErrorText
        {
            get { return _conditionErrorText; }
            set
            {
                _conditionErrorText = value;
                RaisePropertyChanged(GetString.Of(() => ConditionErrorText));
            }
        }

        /// <summary>
        /// Hook for subclasses to wrap or rewrite the expression; returning null makes
        /// EvaluateCondition return false without calling the debugger.
        /// </summary>
        protected virtual string AugmentConditionForEvaluation([CanBeNull]string condition) => condition;

        protected bool EvaluateCondition(string arg)
        {
            string augemnted = AugmentConditionForEvaluation(arg);
            if (augemnted == null)
            {
                return false;
            }
            IDataValue evaluate = new VsSDKExpressionEvaluator().EvaluateExpression(augemnted, true, Consts.DEBUGGER_TIMEOUT_MILISEC, false, true);
            // An invalid result is reported as an error only while the condition is enabled; in
            // every other case the flag is cleared, though ConditionErrorText keeps its last
            // value.
            if (evaluate is InvalidDataValue && IsConditionEnabled)
            {
                IsErrorInCondition = true;
                ConditionErrorText = evaluate.ToString();
            }
            else
            {
                IsErrorInCondition = false;
            }
            // True only when the result is of type bool and holds true, so a non-boolean or
            // invalid result counts as false.
            return evaluate.GetConcreteType().Is(typeof(bool)) && (bool)evaluate.PrimitiveValue;
        }
    }
}
