/*
 * Shows the results of the currently selected fluent part as three watch trees (source, projection
 * and destination), with connection collections between them, breadcrumbs, item counts, scalar
 * text and a bottom warning. Selection and pin changes from the shared IFluentPartState go into
 * FillValuesToShowBasedOnSelectedPart. That method clears connections and rebuilds breadcrumbs. It
 * then picks an OperationResultsBaseState subclass from the operator's representation and hands
 * showing, selection and clearing to that state, which is constructed with this instance. Two
 * DisposableBooleanFlag fields guard re-entry: _listenToChanges for node-selection handling, and
 * _clearingDataFlag for tree setters while data is cleared. Entering design or run mode in the
 * debugger clears the view and hides it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using DebuggerShared.Commands.FluentAnalysis;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer.WatchTree.Model;
using JetBrains.Annotations;
using GALTEZA;
using ProfilingServerShared;
using CreationPolicy = System.ComponentModel.Composition.CreationPolicy;
using EventArgs = System.EventArgs;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    using WatchTree = global::DebuggerShared.Visualizer.WatchTree.Model.WatchTree;

    /// <summary>
    /// MEF exports a single shared instance per container, so every importer sees the same
    /// selection, trees and connection collections.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionResultsViewModel : ObservableObject
    {
        /// <summary>
        /// This raw flag is only half of Active; the Active getter also requires the results viewer
        /// to report itself visible.
        /// </summary>
        private bool _active;
        private string _scalarResults;
        private string _warningOnBottom;
        private IDataValue[] _valuesToShowInSourceWatchControl;
        private IDataValue[] _valuesToShowInProjectionWatchControl;
        private IDataValue[] _valuesToShowInDestinationWatchControl;
        /// <summary>
        /// The three tree fields are read directly by OnStarsChanged, so any of them may be null
        /// there.
        /// </summary>
        private WatchTree _sourceTreeViewModel;
        private WatchTree _projectionTreeViewModel;
        private WatchTree _destinationTreeViewModel;
        private FluentExpressionResultDisplayType _resultDisplayType;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        private readonly SelectPartCommand _fluentPartCommand;
        /// <summary>
        /// The dispatcher is resolved only on first use through VisibilityChanger, for example the
        /// first time Active is read.
        /// </summary>
        private readonly Lazy<IFluentPartResultsViewerDispatcher> _lazyFluentPartResultsViewerDispatcher;
        private readonly IFlowExecutionService _flowExecutionService;
        /// <summary>
        /// Replaced in SetOperationResultViewModel each time a part is shown; most commands and
        /// handlers forward to whatever state is current.
        /// </summary>
        private OperationResultsBaseState _operationResultsCurrentState;
        /// <summary>
        /// A null count means no tree, no root or no children, and it gives an empty items message;
        /// the Selected* counts are reset to null by ClearAllConnection.
        /// </summary>
        private int? _sourceTreeItemsCount;
        private int? _selectedSourceTreeItemsCount;
        private int? _projectionTreeItemsCount;
        private int? _selectedProjectionTreeItemsCount;
        private int? _destinationTreeItemsCount;
        private int? _selectedDestinationTreeItemsCount;
        /// <summary>
        /// The command fields start null and are created once, on first read of their properties.
        /// </summary>
        private ICommand _sourceNodeSelectedCommand;
        private ICommand _projectioNodeSelectedCommand;
        private ICommand _destinationNodeSelectedCommand;
        private ICommand _updateAfterSourceTreeSearchEndedCommand;
        private ICommand _updateAfterProjectionTreeSearchEndedCommand;
        private ICommand _updateAfterDestinationTreeSearchEndedCommand;
        /// <summary>
        /// Readonly and rebuilt in place by SetBreadCrumbs, so bindings keep the same collection
        /// instance.
        /// </summary>
        private readonly ObservableCollection<FluentBreadcrumbViewModel> _breadcrumbsCollection = new ObservableCollection<FluentBreadcrumbViewModel>();
        /// <summary>
        /// Unlike the breadcrumbs, these can be replaced through internal setters;
        /// ClearAllConnection empties whichever instance is current.
        /// </summary>
        private ObservableCollection<WatchTreeNodesConnection> _sourceToProjectionConnections = new ObservableCollection<WatchTreeNodesConnection>();
        private ObservableCollection<WatchTreeNodesConnection> _sourceToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>();
        private ObservableCollection<WatchTreeNodesConnection> _projectionToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>();
        /// <summary>
        /// Starts true; handlers return early when it reads false, and the node-selection commands
        /// do their work inside a ToggleIfDefault scope on it.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges = true;
        /// <summary>
        /// Starts false; ClearData holds a ToggleIfDefault scope on it, and the tree setters skip
        /// SetSelectionDifferedExecution while it reads true.
        /// </summary>
        private readonly DisposableBooleanFlag _clearingDataFlag = false;
        
        public IFluentPartState FluentPartState => _fluentPartState;
        /// <summary>
        /// FluentPartChanging is raised before a new part's results are built, and
        /// FluentPartChanged after, with the navigation type and the display type before and after
        /// the change.
        /// </summary>
        public event EventHandler FluentPartChanging;
        public event EventHandler<FluentPartChangedEventArgs> FluentPartChanged;
        
        /// <summary>
        /// All wiring is inside one try block; an exception is only logged without UI, which leaves
        /// the instance wired up to the point of failure.
        /// </summary>
        [ImportingConstructor]
        public FluentExpressionResultsViewModel(IFluentExpressionOrchestrator fluentOrchestrator, IFluentPartState fluentPartState, SelectPartCommand fluentPartCommand, Lazy<IFluentPartResultsViewerDispatcher> lazyFluentPartResultsViewerDispatcher, IFlowExecutionService flowExecutionService, [ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers)
        {
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;
                _fluentPartCommand = fluentPartCommand;
                _lazyFluentPartResultsViewerDispatcher = lazyFluentPartResultsViewerDispatcher;
                _flowExecutionService = flowExecutionService;

                // Each observer's StarsChanged is forwarded to the trees other than the one that
                // raised it.
                foreach (var starsChangedObserverListener in starsChangedObservers)
                {
                    starsChangedObserverListener.StarsChanged += OnStarsChanged;
                }
                
                // Must come before ClearAndHideToolwindow, which calls ClearData on the current
                // state and so needs a non-null one.
                OperationResultsCurrentState = new NoResultsState(this);

                ClearAndHideToolwindow();

                // From here on, selection changes move the LocationChanged subscription and
                // refresh the results while Active.
                _fluentPartState.SelectedPartChanged += OnSelectedPartChanged;
                RegisterToPinnedPartChanged();

                // Leaving a break state, whether by stopping debugging or resuming, empties the
                // display.
                VisualStudioEvents.PreviewDebuggerEnterDesignMode += (a, b) => ClearAndHideToolwindow();
                VisualStudioEvents.DebuggerEnterRunMode += (a, b) => ClearAndHideToolwindow();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }
        
        /// <summary>
        /// A pin change is replayed as a selection change whose old and new part are both the
        /// current selection. This refreshes the view while Active, because
        /// IsMultiOperationsWithPinned depends on the pinned part. With old equal to new, the
        /// navigation type stays Selection and SetOperationResultsSelectedIndex takes its
        /// consumed-selection branch with null navigation info.
        /// </summary>
        private void RegisterToPinnedPartChanged()
        {
            _fluentPartState.PinnedPartChanged += (s, e) =>
            {
                OnSelectedPartChanged(this, new DebuggerShared.Hud.Implementation.FluentAnalysis.FluentPartChangedEventArgs(SelectedPart, SelectedPart));
            };
        }
        
        /// <summary>
        /// Clears the pinned part in the shared part state.
        /// </summary>
        internal void ClearPinnedItem()
        {
            _fluentPartState.PinnedPart = null;
        }
        
        /// <summary>
        /// The array can hold null trees, so the null-conditional call skips them. The tree named
        /// in e.OriginatingTree is compared by reference and left out, so at most two trees are
        /// updated.
        /// </summary>
        private void OnStarsChanged(object sender, StarsChangedEventArgs e)
        {
            var treeViewModels = new[]
            {
                _sourceTreeViewModel,
                _destinationTreeViewModel,
                _projectionTreeViewModel
            };

            foreach (var tree in treeViewModels)
            {
                if (tree != e.OriginatingTree)
                {
                    tree?.UpdateToReflectStarsChanged(e.Expression, e.NewStarStatus);
                }
            }
        }

        /// <summary>
        /// Sets the display type to Empty before clearing through the current state. Unlike
        /// ClearData, it does not hold _clearingDataFlag.
        /// </summary>
        private void ClearAndHideToolwindow()
        {
            ResultDisplayType = FluentExpressionResultDisplayType.Empty;
            OperationResultsCurrentState.ClearData();
        }
        
        /// <summary>
        /// The handler is removed from the old part before it is added to the new one. When the pin
        /// replay passes the same part twice, this leaves exactly one subscription.
        /// </summary>
        private void OnSelectedPartChanged(object sender, DebuggerShared.Hud.Implementation.FluentAnalysis.FluentPartChangedEventArgs e)
        {
            var oldPart = e.OldValue;
            if (oldPart != null)
            {
                oldPart.LocationChanged -= OnSelectedPartLocationChanged;
            }

            var newPart = e.NewValue;
            if (newPart != null)
            {
                newPart.LocationChanged += OnSelectedPartLocationChanged;
            }

            // While inactive, only the subscriptions move; the results are rebuilt when Active is
            // next set to true.
            if (Active)
            {
				FillValuesToShowBasedOnSelectedPart(e.OldValue, e.NewValue);
            }
        }
        
        /// <summary>
        /// Location changes are ignored while node handling is suppressed, while inactive, or with
        /// no selection; otherwise the current state recomputes its selection from the selected
        /// part.
        /// </summary>
        private void OnSelectedPartLocationChanged(object sender, EventArgs e)
        {
            if (!_listenToChanges) return;
            if (!Active) return;
            if (SelectedPart == null) return;

            OperationResultsCurrentState.UpdateSelectionBySelectedPart();
        }

        /// <summary>
        /// Reads true only when the flag is set and the results viewer is visible, so it can read
        /// false right after being set to true.
        /// </summary>
        public bool Active
        {
            get
            {
                return _active && VisibilityChanger.IsVisible;
            }
            
            set
            {
                // Clearing or filling runs before _active changes and before the property-changed
                // notification, so code called from here still sees the previous Active value.
                if (!value)
                {
                    ClearData();
                }
                else
                {
					FillValuesToShowBasedOnSelectedPart();
				}
                
                Set(ref _active, value, () => Active);

                // Hiding depends on the stored flag rather than on the getter, which also checks
                // visibility.
                if (!_active)
                {
                    VisibilityChanger.HideResult();
                }
            }
        }
        
        public ObservableCollection<FluentBreadcrumbViewModel> BreadcrumbsCollection => _breadcrumbsCollection;

        /// <summary>
        /// Each read asks the part state to get or create the analyzer for the selected part.
        /// </summary>
        public FlowGraphAnalyzer GraphAnalyzer => _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();
        
        public IFluentExpressionOrchestrator FluentOrchestrator => _fluentOrchestrator;
        
        public IFlowExecutionService FlowExecutionService => _flowExecutionService;

        private IFluentPartState PartsState => _fluentPartState;

        /// <summary>
        /// The constructor assigns NoResultsState before anything else, and every branch of
        /// SetOperationResultViewModel assigns a new state, so it is not null after construction.
        /// </summary>
        [NotNull]
        public OperationResultsBaseState OperationResultsCurrentState
        {
            get => _operationResultsCurrentState;
            private set => Set(ref _operationResultsCurrentState, value, () => OperationResultsCurrentState);
        }

        /// <summary>
        /// Read live from the part state, not cached, so it reflects the selection at the moment of
        /// the call.
        /// </summary>
        public FluentPart SelectedPart => _fluentPartState.SelectedPart;

        public FluentExpressionResultDisplayType ResultDisplayType
        {
            get => _resultDisplayType;
            set => Set(ref _resultDisplayType, value, () => ResultDisplayType);
        }
        
        public DisposableBooleanFlag ListenToChanges => _listenToChanges;
        
        public IDataValue[] ValuesToShowInSourceWatchControl
        {
            get => _valuesToShowInSourceWatchControl;
            set => Set(ref _valuesToShowInSourceWatchControl, value, () => ValuesToShowInSourceWatchControl);
        }

        public IDataValue[] ValuesToShowInProjectionWatchControl
        {
            get => _valuesToShowInProjectionWatchControl;
            set => Set(ref _valuesToShowInProjectionWatchControl, value, () => ValuesToShowInProjectionWatchControl);
        }

        public IDataValue[] ValuesToShowInDestinationWatchControl
        {
            get => _valuesToShowInDestinationWatchControl;
            set => Set(ref _valuesToShowInDestinationWatchControl, value, () => ValuesToShowInDestinationWatchControl);
        }

        /// <summary>
        /// Stores the tree, then recomputes its top-level item count; a root with 3 children gives
        /// 3 and the message "Items". Unless data is being cleared, the current state is then told
        /// to set its deferred selection.
        /// </summary>
        public WatchTree SourceTreeViewModel
        {
            get => _sourceTreeViewModel;
            set
            {
                Set(ref _sourceTreeViewModel, value, () => SourceTreeViewModel);

                SourceTreeItemsCount = GetTreeItemsCount(SourceTreeViewModel);

                if (!_clearingDataFlag)
                {
                    OperationResultsCurrentState.SetSelectionDifferedExecution();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as SourceTreeViewModel for the projection tree and its count.
        /// </summary>
        public WatchTree ProjectionTreeViewModel
        {
            get => _projectionTreeViewModel;
            set
            {
                Set(ref _projectionTreeViewModel, value, () => ProjectionTreeViewModel);

                ProjectionTreeItemsCount = GetTreeItemsCount(ProjectionTreeViewModel);

                if (!_clearingDataFlag)
                {
                    OperationResultsCurrentState.SetSelectionDifferedExecution();
                }
            }
        }

        /// <summary>
        /// Follows the same steps as SourceTreeViewModel for the destination tree and its count.
        /// </summary>
        public WatchTree DestinationTreeViewModel
        {
            get => _destinationTreeViewModel;
            set
            {
                Set(ref _destinationTreeViewModel, value, () => DestinationTreeViewModel);

                DestinationTreeItemsCount = GetTreeItemsCount(DestinationTreeViewModel);

                if (!_clearingDataFlag)
                {
                    OperationResultsCurrentState.SetSelectionDifferedExecution();
                }
            }
        }

        public ObservableCollection<WatchTreeNodesConnection> SourceToProjectionConnections
        {
            get => _sourceToProjectionConnections;
            internal set => Set(ref _sourceToProjectionConnections, value, nameof(SourceToProjectionConnections));
        }

        public ObservableCollection<WatchTreeNodesConnection> ProjectionToDestinationConnections
        {
            get => _projectionToDestinationConnections;
            internal set => Set(ref _projectionToDestinationConnections, value, nameof(ProjectionToDestinationConnections));
        }

        public ObservableCollection<WatchTreeNodesConnection> SourceToDestinationConnections
        {
            get => _sourceToDestinationConnections;
            internal set => Set(ref _sourceToDestinationConnections, value, nameof(SourceToDestinationConnections));
        }

        /// <summary>
        /// The matching items message is re-announced only when Set reports that the count changed.
        /// </summary>
        public int? SourceTreeItemsCount
        {
            get => _sourceTreeItemsCount;
            private set
            {
                if (Set(ref _sourceTreeItemsCount, value, nameof(SourceTreeItemsCount)))
                {
                    // ReSharper disable once ExplicitCallerInfoArgument
                    RaisePropertyChanged(() => SourceItemsMessage);
                }
            }
        }

        /// <summary>
        /// Derived from the count, not stored; see GetItemsString.
        /// </summary>
        public string SourceItemsMessage
        {
            get
            {
                return GetItemsString(_sourceTreeItemsCount);
            }
        }

        /// <summary>
        /// Set internally and reset to null by ClearAllConnection each time the selection or part
        /// changes.
        /// </summary>
        public int? SelectedSourceTreeItemsCount
        {
            get => _selectedSourceTreeItemsCount;
            internal set => Set(ref _selectedSourceTreeItemsCount, value, nameof(SelectedSourceTreeItemsCount));
        }

        public int? ProjectionTreeItemsCount
        {
            get => _projectionTreeItemsCount;
            private set
            {
                if (Set(ref _projectionTreeItemsCount, value, nameof(ProjectionTreeItemsCount)))
                {
                    // ReSharper disable once ExplicitCallerInfoArgument
                    RaisePropertyChanged(() => ProjectionItemsMessage);
                }
            }
        }
        
        public string ProjectionItemsMessage
        {
            get
            {
                return GetItemsString(_projectionTreeItemsCount);
            }
        }

        public int? SelectedProjectionTreeItemsCount
        {
            get => _selectedProjectionTreeItemsCount;
            internal set => Set(ref _selectedProjectionTreeItemsCount, value, nameof(SelectedProjectionTreeItemsCount));
        }

        public int? DestinationTreeItemsCount
        {
            get => _destinationTreeItemsCount;
            private set
            {
                if (Set(ref _destinationTreeItemsCount, value, nameof(DestinationTreeItemsCount)))
                {
                    // ReSharper disable once ExplicitCallerInfoArgument
                    RaisePropertyChanged(() => DestinationItemsMessage);
                }
            }
        }

        public string DestinationItemsMessage
        {
            get
            {
                return GetItemsString(_destinationTreeItemsCount);
            }
        }

        public int? SelectedDestinationTreeItemsCount
        {
            get => _selectedDestinationTreeItemsCount;
            internal set => Set(ref _selectedDestinationTreeItemsCount, value, nameof(SelectedDestinationTreeItemsCount));
        }

        public string ScalarResults
        {
            get => _scalarResults;
            set => Set(ref _scalarResults, value, () => ScalarResults);
        }

        /// <summary>
        /// Resolving the Lazy here lets the dispatcher be created only when visibility is first
        /// needed.
        /// </summary>
        private IFluentPartResultsViewerDispatcher VisibilityChanger => _lazyFluentPartResultsViewerDispatcher.Value;

        /// <summary>
        /// ClearAllConnection resets this to null.
        /// </summary>
        public string WarningOnBottom
        {
            get => _warningOnBottom;
            set => Set(ref _warningOnBottom, value, () => WarningOnBottom);
        }
        
        /// <summary>
        /// Ignored while inactive or while another node selection is in progress. Inside the
        /// ToggleIfDefault scope, connections are cleared before the state handles the selected
        /// node, so the state starts from empty connection collections.
        /// </summary>
        public ICommand SourceNodeSelectedCommand
        {
            get
            {
                if (_sourceNodeSelectedCommand == null)
                {
                    _sourceNodeSelectedCommand = new RelayCommand(param =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;

                        using (_listenToChanges.ToggleIfDefault())
                        {
                            ClearAllConnection();
                            OperationResultsCurrentState.OnSourceNodeSelected(param);
                        }
                    });
                }

                return _sourceNodeSelectedCommand;
            }
        }
        
        /// <summary>
        /// Follows the same steps as SourceNodeSelectedCommand, forwarding the node to
        /// OnProjectedNodeSelected.
        /// </summary>
        public ICommand ProjectioNodeSelectedCommand
        {
            get
            {
                if (_projectioNodeSelectedCommand == null)
                {
                    _projectioNodeSelectedCommand = new RelayCommand(param =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;

                        using (_listenToChanges.ToggleIfDefault())
                        {
                            ClearAllConnection();
                            OperationResultsCurrentState.OnProjectedNodeSelected(param);
                        }
                    });
                }

                return _projectioNodeSelectedCommand;
            }
        }
        
        /// <summary>
        /// Follows the same steps as SourceNodeSelectedCommand, forwarding the node to
        /// OnDestinationNodeSelected.
        /// </summary>
        public ICommand DestinationNodeSelectedCommand
        {
            get
            {
                if (_destinationNodeSelectedCommand == null)
                {
                    _destinationNodeSelectedCommand = new RelayCommand(param =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;

                        using (_listenToChanges.ToggleIfDefault())
                        {
                            ClearAllConnection();
                            OperationResultsCurrentState.OnDestinationNodeSelected(param);
                        }
                    });
                }

                return _destinationNodeSelectedCommand;
            }
        }
        
        /// <summary>
        /// Also skipped while the orchestrator is updating the selected part. This command takes no
        /// ToggleIfDefault scope, so it does not block other handlers while it runs.
        /// </summary>
        public ICommand UpdateAfterSourceTreeSearchEndedCommand
        {
            get
            {
                if (_updateAfterSourceTreeSearchEndedCommand == null)
                {
                    _updateAfterSourceTreeSearchEndedCommand = new RelayCommand(param =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        if (FluentOrchestrator.UpdatingSelectedPart) return;

                        ClearAllConnection();

                        OperationResultsCurrentState.UpdateAfterSourceTreeSearchEnded();
                    });
                }

                return _updateAfterSourceTreeSearchEndedCommand;
            }
        }
        
        /// <summary>
        /// Follows the same steps as the source search-ended command, calling
        /// UpdateAfterProjectionTreeSearchEnded.
        /// </summary>
        public ICommand UpdateAfterProjectionTreeSearchEndedCommand
        {
            get
            {
                if (_updateAfterProjectionTreeSearchEndedCommand == null)
                {
                    _updateAfterProjectionTreeSearchEndedCommand = new RelayCommand(param =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        if (FluentOrchestrator.UpdatingSelectedPart) return;

                        ClearAllConnection();

                        OperationResultsCurrentState.UpdateAfterProjectionTreeSearchEnded();
                    });
                }

                return _updateAfterProjectionTreeSearchEndedCommand;
            }
        }
        
        /// <summary>
        /// Follows the same guards as the source search-ended command, calling
        /// UpdateAfterDestinationTreeSearchEnded.
        /// </summary>
        public ICommand UpdateAfterDestinationTreeSearchEndedCommand
        {
            get
            {
                if (_updateAfterDestinationTreeSearchEndedCommand == null)
                {
                    _updateAfterDestinationTreeSearchEndedCommand = new RelayCommand(param =>
                    {
                        if (!Active) return;
                        if (!_listenToChanges) return;
                        if (FluentOrchestrator.UpdatingSelectedPart) return;

                        OperationResultsCurrentState.UpdateAfterDestinationTreeSearchEnded();
                    });
                }

                return _updateAfterDestinationTreeSearchEndedCommand;
            }
        }
        
        /// <summary>
        /// Used when Active is set to true. With no selected part, the view model deactivates
        /// itself. FluentPartChanging is raised only if something was shown, that is, the display
        /// type was not Empty. The display type is captured before the state is replaced, so
        /// FluentPartChanged carries both the old and the new value.
        /// </summary>
        private void FillValuesToShowBasedOnSelectedPart()
        {
            var part = PartsState.SelectedPart;

            if (part == null)
            {
                Active = false;
                return;
            }
            
            var previousResultWindowType = ResultDisplayType;
            
            if (ResultDisplayType != FluentExpressionResultDisplayType.Empty)
            {
                FireFluentPartChanging();
            }

            ClearAllConnection();

            SetBreadCrumbs();
            
            SetOperationResultViewModel(part);

            OperationResultsCurrentState.ShowResults();

            SetSelection(part);
            
            FireFluentPartChanged(new FluentPartChangedEventArgs(FluentResultNavigationType.Selection, ResultDisplayType, previousResultWindowType));
        }

        /// <summary>
        /// Hands initial selection of the given part to the current state.
        /// </summary>
        private void SetSelection(FluentPart fluentPart)
        {
            OperationResultsCurrentState.SetSelection(fluentPart);
        }

        /// <summary>
        /// Unlike the parameterless overload, this one always raises FluentPartChanging, and it
        /// reads the part from PartsState rather than from newValue. Going from operation 2 to 3
        /// gives MoveNext, and the produced navigation info is taken from the old state before
        /// SetOperationResultViewModel replaces it. Going from 4 to 3 gives MovePrevious with null
        /// info, and any other change gives Selection.
        /// </summary>
        private void FillValuesToShowBasedOnSelectedPart(FluentPart oldValue, FluentPart newValue)
        {
            var part = PartsState.SelectedPart;

            if (part == null)
            {
                Active = false;
                return;
            }
            
            var previousResultWindowType = ResultDisplayType;

            FireFluentPartChanging();
            
            ClearAllConnection();

            SetBreadCrumbs();
            
            var navigationType = FluentResultNavigationType.Selection;
            NavigationVisualizationInfo navigationVisualizationInfo = null;
            if (oldValue != null && IsNextStep(oldValue, part))
            {
                navigationType = FluentResultNavigationType.MoveNext;
                navigationVisualizationInfo = OperationResultsCurrentState.GetProducedNavigationInfo();
            }
            else if (oldValue != null && IsPreviousStep(oldValue, part))
            {
                navigationType = FluentResultNavigationType.MovePrevious;
            }
            
            SetOperationResultViewModel(part);

            OperationResultsCurrentState.ShowResults();
            
            SetOperationResultsSelectedIndex(oldValue, part, navigationVisualizationInfo);
            
            FireFluentPartChanged(new FluentPartChangedEventArgs(navigationType, ResultDisplayType, previousResultWindowType));
        }

        /// <summary>
        /// Builds one breadcrumb per selected invocation part; only parts equal to the last one are
        /// marked selected. An empty list leaves the collection empty.
        /// </summary>
        private void SetBreadCrumbs()
        {
            _breadcrumbsCollection.Clear();
            var lastPart = _fluentPartState.SelectedInvocationParts.LastOrDefault();
            _breadcrumbsCollection.AddRange(_fluentPartState.SelectedInvocationParts.Select(p =>
            {
                var currentFluentPartIsSelected = lastPart != null && lastPart.Equals(p);
                return new FluentBreadcrumbViewModel(p, _fluentOrchestrator, _fluentPartCommand, currentFluentPartIsSelected);
            }));
        }
        
        /// <summary>
        /// Uses the analyzer for the given part. A missing operator representation counts as NoInfo
        /// and falls through to NoResultsState.
        /// </summary>
        private void SetOperationResultViewModel(FluentPart selectedPart)
        {
            FlowGraphAnalyzer flowGraphAnalyzer = _fluentPartState.GetOrCeateSpecificLinqGraphAnalyzer(selectedPart);

            var extensionRepresentationType = flowGraphAnalyzer.GetOperatorRepresentation(selectedPart.OperationIndex)?.Representation ?? ExtensionRepresentationType.NoInfo;

            // The branch order matters. An empty analyzer wins first. Then a pin on a different
            // operation wins whatever the representation, giving a state built with both operation
            // indexes. Only after that is the representation mapped to a state.
            if (flowGraphAnalyzer.IsEmpty)
            {
                OperationResultsCurrentState = new NoResultsState(this);
            }
            else if (IsMultiOperationsWithPinned())
            {
                OperationResultsCurrentState = new MultipleOperationsResultsState(this, selectedPart.OperationIndex, _fluentPartState.PinnedPart.OperationIndex);
            }
            else if (extensionRepresentationType == ExtensionRepresentationType.ConsumeOnly)
            {
                OperationResultsCurrentState = new ConsumedResultsState(this);
            }
            else if (extensionRepresentationType == ExtensionRepresentationType.ConsumeProduce ||
                     extensionRepresentationType == ExtensionRepresentationType.ConsumeWithScalarProduction)
            {
                OperationResultsCurrentState = new ConsumedProducedResultsState(this);
            }
            else if (extensionRepresentationType == ExtensionRepresentationType.ConsumeProduceWithOrder)
            {
                OperationResultsCurrentState = new ConsumedProducedWithOrderState(this);
            }
            else if (extensionRepresentationType == ExtensionRepresentationType.ConsumeProduceProjection)
            {
                OperationResultsCurrentState = new ConsumedProjectionProducedResultState(this);
            }
            else
            {
                OperationResultsCurrentState = new NoResultsState(this);
            }
        }

        /// <summary>
        /// A pin on the same operation as the selection counts as no pin, so the single-operation
        /// states are used. It compares against SelectedPart, not the part passed to
        /// SetOperationResultViewModel.
        /// </summary>
        private bool IsMultiOperationsWithPinned()
        {
            return _fluentPartState.PinnedPart != null && _fluentPartState.PinnedPart.OperationIndex != SelectedPart.OperationIndex;
        }

        /// <summary>
        /// A next step, or the same part as during the pin replay, carries the selection forward
        /// into the consumed tree. A previous step carries it back into the produced tree. Any
        /// other jump sets no selection here.
        /// </summary>
        private void SetOperationResultsSelectedIndex(FluentPart oldValue, FluentPart selectedPart, NavigationVisualizationInfo navigationVisualizationInfo)
        {
            if (oldValue == null || selectedPart == null) return;
            
            if (IsNextStep(oldValue, selectedPart) || oldValue == selectedPart)
            {
                SetConsumedSelectionBasedOnPreviousProduced(navigationVisualizationInfo, selectedPart);
            }
            else if (IsPreviousStep(oldValue, selectedPart))
            {
                SetProducedSelectionBasedOnPreviousConsumed(navigationVisualizationInfo, selectedPart);
            }
        }

        /// <summary>
        /// For example, 2 to 3 is a next step, 2 to 1 a previous step, and 2 to 4 neither.
        /// </summary>
        private bool IsNextStep(FluentPart oldValue, FluentPart selectedPart)
        {
            return oldValue.OperationIndex + 1 == selectedPart.OperationIndex;
        }

        private bool IsPreviousStep(FluentPart oldValue, FluentPart selectedPart)
        {
            return oldValue.OperationIndex - 1 == selectedPart.OperationIndex;
        }

        /// <summary>
        /// Nothing is set when the new part has no source index.
        /// </summary>
        private void SetConsumedSelectionBasedOnPreviousProduced(NavigationVisualizationInfo consumeInfo, FluentPart newFluentPart)
        {
            if (newFluentPart.SourceIndex != null)
            {
                OperationResultsCurrentState.SetConsumedSelection(newFluentPart.SourceIndex.Value, consumeInfo);
            }
        }

        /// <summary>
        /// Nothing is set when the new part has no destination index; producedInfo is null on every
        /// path that reaches this method.
        /// </summary>
        private void SetProducedSelectionBasedOnPreviousConsumed(NavigationVisualizationInfo producedInfo, FluentPart newFluentPart)
        {
            if (newFluentPart.DestinationIndex != null)
            {
                OperationResultsCurrentState.SetProducedSelection(newFluentPart.DestinationIndex.Value, producedInfo);
            }
        }
        
		/// <summary>
		/// Counts only the root's direct children, not nested nodes; a missing tree, root or child
		/// list gives null.
		/// </summary>
		private int? GetTreeItemsCount(WatchTree watchTree)
		{
			if (watchTree == null || watchTree.Root == null || watchTree.Root.Children == null)
			{
				return null;
			}

			return watchTree.Root.Children.Count;
		}
        
        /// <summary>
        /// Holding _clearingDataFlag means tree setters called while clearing do not ask the state
        /// for a deferred selection.
        /// </summary>
        private void ClearData()
        {
            using (_clearingDataFlag.ToggleIfDefault())
            {
                OperationResultsCurrentState?.ClearData();
            }
        }

        /// <summary>
        /// Resets the selection counts, empties the three connection collections in place and
        /// removes the warning; called before any new selection or part is applied.
        /// </summary>
        private void ClearAllConnection()
        {
            SelectedSourceTreeItemsCount = null;
            SelectedProjectionTreeItemsCount = null;
            SelectedDestinationTreeItemsCount = null;
            SourceToProjectionConnections.Clear();
            ProjectionToDestinationConnections.Clear();
            SourceToDestinationConnections.Clear();
            WarningOnBottom = null;
        }
        
        private void FireFluentPartChanging()
        {
            FluentPartChanging?.Invoke(this, EventArgs.Empty);
        }

        private void FireFluentPartChanged(FluentPartChangedEventArgs e)
        {
            FluentPartChanged?.Invoke(this, e);
        }
        
        /// <summary>
        /// Null gives an empty string, 1 gives "Item", and any other value, 0 included, gives
        /// "Items".
        /// </summary>
        private static string GetItemsString(int? numberOfItems)
        {
            if (!numberOfItems.HasValue) return string.Empty;

            return numberOfItems == 1 ? "Item" : "Items";
        }
    }
}
