/*
 * Presents one part of a fluent query in the interline display, mirroring the state of a
 * FluentPart and of the shared IFluentPartState. Property changes raised by the part are moved
 * onto the dispatcher and re-raised under this view model's own property names. Active-state
 * changes from the shared state update LinqFeatureActive and the tooltip. The three commands
 * forward to injected commands. Dispose raises Disposing, which ends every part subscription
 * through TakeUntil, and then detaches the active-state handler.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Windows.Input;
using DebuggerShared.Commands;
using DebuggerShared.Commands.FluentAnalysis;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.InterLine;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.Infrastructure.Common.Events;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// Also answers the interline layout questions (visibility, enablement, expansion mode) with
    /// fixed values.
    /// </summary>
    internal class FluentExpressionPartViewModel : ObservableObject, IInterlineViewModel, IInterlineExpansionModeDecider
    {
        public const string NotAvailable = "?";
        public const string DestinationIndexNotAvailable = "-";
        public const string TimeoutMessage = "Evaluate LINQ query.";
        public const string PressToEvaluateMessage = "Click to evaluate LINQ query.";
        public const string NoResultsMessage = "No results.";
        public const string ErrorMessage = "Error has occurred. {0}";

        private readonly FluentPart _fluentPart;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        /// <summary>
        /// Converted from bool and read as a bool by each command, which does nothing when it reads
        /// false.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges =true;
        private readonly SelectPartCommand _selectPartCommand;
        private readonly ShowNextPartAnnotationCommand _showNextPartAnnotationCommand;
        private readonly ShowPreviousPartAnnotationCommand _showPreviousPartAnnotationCommand;
        private readonly OpenFluentFlowPartContextData _openFluentFlowPartContextData;
        /// <summary>
        /// Kept only so Dispose can detach the active-state handler.
        /// </summary>
        private readonly IDisposable _listenToStateChanged;
        
        private bool _linqFeatureActive;
        private bool _showToolTipMessge;
        private string _toolTipMessge;
        /// <summary>
        /// Holds the selected node's index inside the operator lambda, or null when no node is
        /// selected.
        /// </summary>
        private int? _selectedIndex;
        /// <summary>
        /// Holds the destination count of the selected invocation part that the selected node
        /// belongs to, or null when that cannot be found.
        /// </summary>
        private int? _numberOfItemsInSelection;
        private ICommand _showFluentFlowCommand;
        private ICommand _selectNextIndexCommand;
        private ICommand _selectPreviousIndexCommand;

        public FluentExpressionPartViewModel(
            FluentPart fluentPart, 
            IFluentExpressionOrchestrator fluentOrchestrator, 
            IFluentPartState fluentPartState,
            SelectPartCommand selectPartCommand,
            ShowNextPartAnnotationCommand showNextPartAnnotationCommand,
            ShowPreviousPartAnnotationCommand showPreviousPartAnnotationCommand)
        {
            _fluentPart = fluentPart;
            _fluentOrchestrator = fluentOrchestrator;
            _fluentPartState = fluentPartState;
            _openFluentFlowPartContextData = new OpenFluentFlowPartContextData(fluentPart);
            _selectPartCommand = selectPartCommand;
            _showNextPartAnnotationCommand = showNextPartAnnotationCommand;
            _showPreviousPartAnnotationCommand = showPreviousPartAnnotationCommand;

            // The second lambda removes the handler from ActiveStateChanged; the returned object
            // serves both as the subscribed handler and as the IDisposable kept for Dispose.
            var weakHandler = this.CreateWeakHandler(
                    FluentPartStateOnActiveStateChanged, 
                    h => { _fluentPartState.ActiveStateChanged -= h; });
            _fluentPartState.ActiveStateChanged += weakHandler;
            _listenToStateChanged = weakHandler;

            // Seeded here because ActiveStateChanged only reports later changes.
            LinqFeatureActive = _fluentPartState.Active;

            // UpdateToolTip must run after LinqFeatureActive is seeded, because it reads that
            // property to decide whether to show the tooltip.
            RegisterToFluentPartChanges();
            UpdateToolTip();
        }

        private void RegisterToFluentPartChanges()
        {
            // Each Subscribe below attaches its own PropertyChanged handler; TakeUntil completes
            // the sequence when Disposing fires, which removes that handler from the part.
            var fluentPartChanges = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler,
                    System.ComponentModel.PropertyChangedEventArgs>(h => _fluentPart.PropertyChanged += h,
                    h => _fluentPart.PropertyChanged -= h)
                .TakeUntil(Observable.FromEventPattern(h => Disposing += h, h => Disposing -= h));

            // An empty property name is the usual signal that every property changed, so this
            // branch refreshes everything that depends on the part.
            fluentPartChanges
                .Where(patern => patern.EventArgs.PropertyName == string.Empty)
                .ObserveOnDispatcher()
                .Subscribe(
                    pattern =>
                    {
                        RaisePropertyChanged(nameof(DestinationCount));
                        RaisePropertyChanged(nameof(IsEnabled));
                        RaisePropertyChanged(nameof(DestinationIndex));
                        RaisePropertyChanged(nameof(DestinationIndexToDisplay));
                        RaisePropertyChanged(nameof(DisplayExtendedText));
                        RaisePropertyChanged(nameof(SelectedIndexThrowException));
                        RaisePropertyChanged(nameof(Reachability));
                        RaisePropertyChanged(nameof(IsSelected));
                        // Recomputed last so the selection values reflect the part after the
                        // notifications above.
                        UpdateSelectedIndexAndNumberOfItemsInSelection();
                        UpdateToolTip();
                    },
                    ErrorNotificationLogger.LogException);

            // Needs to go through dispatcher because editor Intelisense bugs if this is not done on UI thread.
            fluentPartChanges.Where(patern => patern.EventArgs.PropertyName == nameof(FluentPart.DestinationCount))
                .ObserveOnDispatcher()
                .Subscribe(pattern =>
                    {
                        // A new destination count changes IsEnabled's notification, the
                        // extended-text decision and possibly the count stored for the selection.
                        RaisePropertyChanged(nameof(DestinationCount));
                        RaisePropertyChanged(nameof(IsEnabled));
                        RaisePropertyChanged(nameof(DisplayExtendedText));
                        UpdateSelectedIndexAndNumberOfItemsInSelection();
                    },
                    ErrorNotificationLogger.LogException);

            // Needs to go through dispatcher because editor Intelisense bugs if this is not done on UI thread.
            fluentPartChanges.Where(patern => patern.EventArgs.PropertyName == nameof(FluentPart.DestinationIndex))
                .ObserveOnDispatcher()
                .Subscribe(pattern =>
                    {
                        // DestinationIndexToDisplay is derived from DestinationIndex, so both are
                        // raised together.
                        RaisePropertyChanged(nameof(DestinationIndex));
                        RaisePropertyChanged(nameof(DestinationIndexToDisplay));
                        RaisePropertyChanged(nameof(DisplayExtendedText));
                        UpdateSelectedIndexAndNumberOfItemsInSelection();
                    },
                    ErrorNotificationLogger.LogException);

            // Needs to go through dispatcher because editor Intelisense bugs if this is not done on UI thread.
            fluentPartChanges.Where(patern => patern.EventArgs.PropertyName == nameof(FluentPart.SelectedNodeIdentifier))
                .ObserveOnDispatcher()
                .Subscribe(pattern =>
                     UpdateSelectedIndexAndNumberOfItemsInSelection(),
                     ErrorNotificationLogger.LogException);

            // Needs to go through dispatcher because editor Intelisense bugs if this is not done on UI thread.
            fluentPartChanges.Where(patern => patern.EventArgs.PropertyName == nameof(FluentPart.SelectedIndexThrowException))
                .ObserveOnDispatcher()
                .Subscribe(pattern => RaisePropertyChanged(nameof(SelectedIndexThrowException)),
                    ErrorNotificationLogger.LogException);

            // Needs to go through dispatcher because editor Intelisense bugs if this is not done on UI thread.
            fluentPartChanges.Where(patern => patern.EventArgs.PropertyName == nameof(FluentPart.Reachability))
                .ObserveOnDispatcher()
                .Subscribe(pattern => RaisePropertyChanged(nameof(Reachability)),
                    ErrorNotificationLogger.LogException);

            // Needs to go through dispatcher because editor Intelisense bugs if this is not done on UI thread.
            fluentPartChanges.Where(patern => patern.EventArgs.PropertyName == nameof(FluentPart.IsSelected))
                .ObserveOnDispatcher()
                .Subscribe(pattern =>
                    {
                        // Selection affects the extended-text decision, so it is raised along with
                        // IsSelected and Reachability.
                        RaisePropertyChanged(nameof(DisplayExtendedText));
                        RaisePropertyChanged(nameof(IsSelected));
                        RaisePropertyChanged(nameof(Reachability));
                    },
                    ErrorNotificationLogger.LogException);

            // Only the tooltip depends on the evaluation result.
            fluentPartChanges.Where(patern => patern.EventArgs.PropertyName == nameof(FluentPart.Evaluation))
                .ObserveOnDispatcher()
                .Subscribe(pattern => UpdateToolTip(),
                    ErrorNotificationLogger.LogException);
        }

        /// <summary>
        /// Example: an identifier with OperatorIndex 2 and IndexInOperatorLambda 0, with a selected
        /// invocation part whose OperationIndex is 2 and DestinationCount is 5, gives SelectedIndex
        /// 0 and NumberOfItemsInSelection 5.
        /// </summary>
        private void UpdateSelectedIndexAndNumberOfItemsInSelection()
        {
            // The null-conditional chain yields null when either the part or its selected node
            // identifier is null.
            SelectedIndex = _fluentPart?.SelectedNodeIdentifier?.IndexInOperatorLambda;

            // With no selected node there is no selection to count, so the count is cleared too.
            if (SelectedIndex == null)
            {
                NumberOfItemsInSelection = null;
                return;
            }

            // Matches the selected invocation part by comparing its OperationIndex with the
            // identifier's OperatorIndex; when none matches, the count below becomes null.
            FluentPart selectedPart = _fluentPartState.SelectedInvocationParts.FirstOrDefault(p => p.OperationIndex == _fluentPart.SelectedNodeIdentifier.OperatorIndex);

            NumberOfItemsInSelection = selectedPart?.DestinationCount;
        }

        public FluentPart FluentPart => _fluentPart;

        public int? DestinationCount => _fluentPart.DestinationCount;

        public bool SelectedIndexThrowException => _fluentPart.SelectedIndexThrowException;

        /// <summary>
        /// Extended text is shown only when the shared state has a selected part, this part has at
        /// least one destination item and the feature is active.
        /// </summary>
        public bool DisplayExtendedText
        {
            get
            {
                if (_fluentPartState.SelectedPart == null) return false;
                // A count of null or 0 means there is nothing to show.
                if (DestinationCount == null || DestinationCount == 0) return false;

                return _fluentPartState.Active;
            }
        }

        public bool IsSelected => _fluentPart.IsSelected;

        /// <summary>
        /// Assigned only through UpdateSelectedIndexAndNumberOfItemsInSelection in this class.
        /// </summary>
        public int? SelectedIndex
        {
            get { return _selectedIndex; }
            set { Set(ref _selectedIndex, value, () => SelectedIndex); }
        }

        public int? NumberOfItemsInSelection
        {
            get { return _numberOfItemsInSelection; }
            set { Set(ref _numberOfItemsInSelection, value, () => NumberOfItemsInSelection); }
        }

        // Used for command context
        public int OperationIndex => _fluentPart.OperationIndex;

        public int? DestinationIndex => _fluentPart.DestinationIndex;

        /// <summary>
        /// Converts the zero-based index to one-based for display; for example 0 becomes 1, and
        /// null stays null because the addition is lifted over int?.
        /// </summary>
        public int? DestinationIndexToDisplay => _fluentPart.DestinationIndex + 1;

        public FluentPartReachability Reachability => _fluentPart.Reachability;

        public bool IsEnabled => true;

        public bool IsVisible => true;

        public bool ShouldExpandWidthBasedOnItemsBelowIt => true;

        /// <summary>
        /// Lets the interline layout decide expansion the same way as the view does.
        /// </summary>
        public ExpantionMode ExpantionMode
            => ExpantionMode.AsNeededSameAsView;

        /// <summary>
        /// Copied from the shared state's Active flag at construction and on each
        /// ActiveStateChanged.
        /// </summary>
        public bool LinqFeatureActive
        {
            get { return _linqFeatureActive; }
            set { Set(ref _linqFeatureActive, value, () => LinqFeatureActive); }
        }

        public bool ShowToolTipMessge
        {
            get { return _showToolTipMessge; }
            set { Set(ref _showToolTipMessge, value, () => ShowToolTipMessge); }
        }

        public string ToolTipMessge
        {
            get { return _toolTipMessge; }
            set { Set(ref _toolTipMessge, value, () => ToolTipMessge); }
        }

        public OpenFluentFlowPartContextData CommandContext => _openFluentFlowPartContextData;

        /// <summary>
        /// Created on first access and cached; CanExecute defers entirely to the injected select
        /// command.
        /// </summary>
        public ICommand SelectCommand => _showFluentFlowCommand ??
            (_showFluentFlowCommand = new RelayCommand(param =>
            {
                if (!_listenToChanges) return;
                _selectPartCommand.Execute(param);
            }, param => _selectPartCommand.CanExecute(param)));

        /// <summary>
        /// Besides the injected command's own check, navigating to the next annotation requires
        /// this part to be selected.
        /// </summary>
        public ICommand NextIndexCommand => _selectNextIndexCommand ??
          (_selectNextIndexCommand = new RelayCommand(param =>
          {
              if (!_listenToChanges) return;
              _showNextPartAnnotationCommand.Execute(param);
          }, param => IsSelected && _showNextPartAnnotationCommand.CanExecute(param)));

        /// <summary>
        /// Same pattern as NextIndexCommand, forwarding to the previous-annotation command.
        /// </summary>
        public ICommand PreviousIndexCommand => _selectPreviousIndexCommand ??
         (_selectPreviousIndexCommand = new RelayCommand(param =>
         {
             if (!_listenToChanges) return;
             _showPreviousPartAnnotationCommand.Execute(param);
         }, param => IsSelected && _showPreviousPartAnnotationCommand.CanExecute(param)));


        #region [ Event Handlers ]

        /// <summary>
        /// Raised by the shared state; refreshes the flag first because UpdateToolTip reads it.
        /// </summary>
        private void FluentPartStateOnActiveStateChanged(object sender, EventArgs eventArgs)
        {
            LinqFeatureActive = _fluentPartState.Active;
            UpdateToolTip();
        }

        public event EventHandler Disposing;

        /// <summary>
        /// Disposing is raised first so the TakeUntil-bound part subscriptions end before the
        /// active-state handler is detached.
        /// </summary>
        public void Dispose()
        {
            Disposing?.Invoke(this, EventArgs.Empty);
            _listenToStateChanged?.Dispose();
        }
        #endregion

        #region [ Private Methods ]

        /// <summary>
        /// When the feature is inactive the tooltip is shown, and its text is the press-to-evaluate
        /// message for a Calculated or TimeOut evaluation, or for an Error evaluation that carries
        /// a non-blank message; any other evaluation leaves the text null while ShowToolTipMessge
        /// stays true.
        /// </summary>
        private void UpdateToolTip()
        {
            // An active feature or a missing part hides the tooltip and clears its text.
            if (LinqFeatureActive || _fluentPart == null)
            {
                ShowToolTipMessge = false;
                ToolTipMessge = null;
                return;
            }

            ShowToolTipMessge = true;
            // Both branches of the destination-count check assign the same message, so a count of
            // 0 gives the same text as any other count.
            if (_fluentPart.Evaluation.EvaluationType == FluentPartEvaluationType.Calculated)
            {
                if (DestinationCount == 0)
                {
                    ToolTipMessge = PressToEvaluateMessage;
                }
                else
                {
                    ToolTipMessge = PressToEvaluateMessage;
                }
            }
            else if (_fluentPart.Evaluation.EvaluationType == FluentPartEvaluationType.TimeOut)
            {
                ToolTipMessge = PressToEvaluateMessage;
            }
            else if (_fluentPart.Evaluation.EvaluationType == FluentPartEvaluationType.Error &&
                     !string.IsNullOrWhiteSpace(_fluentPart.Evaluation.Message))
            {
                ToolTipMessge = PressToEvaluateMessage;
            }
            else
            {
                ToolTipMessge = null;
            }
        }

        #endregion
    }
}
