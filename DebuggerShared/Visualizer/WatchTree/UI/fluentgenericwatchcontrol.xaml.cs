/*
 * A WPF tree-list control that shows debugger values as a tree with a grid of columns: a name
 * column, an optional type column, and one value column per compared item. Setting VariablesToShow
 * resolves a WatchTree view model, fills it, and assigns it to Model. The Model change callback
 * then detaches handlers from the previous model and attaches them to the new one, rebuilds the
 * compare columns, and hands the model to the tree and its search orchestrator to the search box.
 * From then on, model events (expand, collapse, select, filter, children changed, search complete
 * or cancelled) are turned into tree updates, routed events and search-box state. Some of these
 * events are marshalled to the UI dispatcher because the search worker thread can raise them. Each
 * added compare column uses a GridCellTemplateSelector that binds its cells to the node's value
 * with the matching column name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Aga.Controls.Tree;
using AutoSizingGridView;
using DebuggerShared.Commands.Watch;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using static DebuggerShared.Package.VisualizerShared;
using DebuggerShared.Search;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.CompareDiffWindow;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.Tracepoints;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.UI.AddSetterBreakpoints;
using SolvaVex.Infrastructure.Common.UI.Utils;
using DebuggerShared.UI;
using ICSharpCode.AvalonEdit.Rendering;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    using WatchTree = DebuggerShared.Visualizer.WatchTree.Model.WatchTree;

    /// <summary>
    /// Interaction logic for FluentGenericWatchControl.xaml
    /// </summary>
    public partial class FluentGenericWatchControl
    {
        /// <summary>
        /// Bindable flag with a default of false, registered with UI property metadata.
        /// </summary>
        public static readonly DependencyProperty DisablePinningProperty = DependencyProperty.Register($"DisablePinning", typeof(bool), typeof(FluentGenericWatchControl), new UIPropertyMetadata(false));


        public bool DisablePinning
        {
            get { return (bool) GetValue(DisablePinningProperty); }
            set { SetValue(DisablePinningProperty, value); }
        }


        /// <summary>
        /// Private routed event that bubbles from this control each time the model reports an
        /// expanded node; handlers subscribe through the public NodeWasExpanded accessor.
        /// </summary>
        private static readonly RoutedEvent NodeWasExpandedEvent = EventManager.RegisterRoutedEvent("NodeWasExpanded",  RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FluentGenericWatchControl));

        /// <summary>
        /// Tree node of the row that last received keyboard focus; cleared together with the tree's
        /// pending focus node when new variables are shown.
        /// </summary>
        private Aga.Controls.Tree.TreeNode _lastFocusedTreeNodeToRestoreFocusTo;
        /// <summary>
        /// Popup opened most recently by ShowPopup, kept so that ClosePopup can close it without
        /// searching the visual tree.
        /// </summary>
        private Popup _lastOpenedPopup;
        /// <summary>
        /// At most one row carries the last-hovered mark at a time, because mouse-enter clears the
        /// mark on this row before moving it to the new one.
        /// </summary>
        private Aga.Controls.Tree.TreeListItem _lastHoveredOverItem;
        /// <summary>
        /// Lazily created backing field for ShowTypeColumnCommand.
        /// </summary>
        private ICommand _showTypeColumnCommand;
        /// <summary>
        /// True while the row submenu is open; mouse-leave then keeps the hover mark, so the row
        /// stays marked while the menu is in use.
        /// </summary>
        private bool _isMagicWandOpen;

        /// <summary>
        /// Number of tree rows left after the last completed search; the default is 0.
        /// </summary>
        public static readonly DependencyProperty TotalSearchResultsProperty = DependencyProperty.Register(nameof(TotalSearchResults), typeof(int), typeof(FluentGenericWatchControl), new PropertyMetadata(0));

        /// <summary>
        /// Starts with an empty delegate, so CancelSearch can raise it without checking for null.
        /// </summary>
        public event EventHandler SearchCompleted = (sender, args) => { };
        /// <summary>
        /// Public delegate field, invoked only when a finished search leaves more than one row.
        /// </summary>
        public EventHandler OnSearchCompleteWithResult;
        /// <summary>
        /// Public delegate field, invoked first when the model's search orchestrator cancels a
        /// search.
        /// </summary>
        public EventHandler OnCancelSearch;

        /// <summary>
        /// The commands are assigned before InitializeComponent, and their properties raise no
        /// change notification.
        /// </summary>
        public FluentGenericWatchControl()
        {
            RefreshAllCustomExpressionsCommand = new RelayCommand(RefreshAllCustomExpression, a => true);
            SearchDeeperCommand = new RelayCommand(SearchDeeper, a => true);
            UnfilterWhileSearchingCommand = new RelayCommand(UnfilterWhileSearching, a => true);

            InitializeComponent();

            // Taken once at construction: true when any open application window is a tracepoint
            // message editor. The setter is private and nothing later in this class updates it.
            IsTracePointEditorWindowIsOpened = Application.Current.Windows.Cast<Window>().Any(w => w is TracepointMessageEditorWindow);
            // Counts only breakpoint editor windows whose DataContext is a conditional breakpoint
            // view model; like the tracepoint flag, it is read once at construction.
            IsConditionalBreakpointEditorWindowIsOpened = Application.Current.Windows.Cast<Window>().Any(w => w is BreakpointEditorWindow && w.DataContext is ConditionalBreakpointEditorViewModel);

            _Tree.SearchStarted += OnSearchStarted;
            // The default filter lets a null node pass; otherwise it casts the node straight to
            // WatchTreeNode and keeps it when it matches the collection filter.
            _Tree.DefaultFilter = node => node == null || ((WatchTreeNode)node).MatchesCollectionFilter;
        }

        /// <summary>
        /// Called by the search orchestrator when a search serializes values. Setting IsChecked
        /// from code raises no Click event, so this only unchecks the toggle and does not run
        /// FilterToggleButton_OnClick.
        /// </summary>
        private void OnSearchingWithSerialization()
        {
            if (FilterToggleButton.IsChecked == true)
            {
                FilterToggleButton.IsChecked = false;
            }
        }

        /// <summary>
        /// Accessor for the bubbling NodeWasExpanded routed event, which is raised from
        /// TreeModel_NodeExpanded.
        /// </summary>
        public event RoutedEventHandler NodeWasExpanded
        {
            add { AddHandler(NodeWasExpandedEvent, value); }
            remove { RemoveHandler(NodeWasExpandedEvent, value); }
        }

        /// <summary>
        /// Command handler that asks the model to expose the values of all custom expressions.
        /// </summary>
        private void RefreshAllCustomExpression(object obj)
        {
            Model.ExposeAllCustomExpressionsValues();
        }

        /// <summary>
        /// Does nothing when the toggle already has the requested state. Otherwise it sets the
        /// state and runs the click handler by hand, because a programmatic IsChecked change does
        /// not raise Click. For example, SetFilterToggle(false) on a checked toggle leaves filter
        /// mode.
        /// </summary>
        private void SetFilterToggle(bool value)
        {
            if (FilterToggleButton.IsChecked != value)
            {
                FilterToggleButton.IsChecked = value;
                FilterToggleButton_OnClick(this, null);
            }
        }

        /// <summary>
        /// When checked, the orchestrator enters filter mode before the tree switches to the
        /// standard watch filter. When unchecked, the tree first gets the collection-filter
        /// predicate back, and only then does the orchestrator leave filter mode.
        /// </summary>
        private void FilterToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (FilterToggleButton.IsChecked != null && FilterToggleButton.IsChecked.Value)
            {
                Model.SearchOrchestrator.EnterFilterMode();
                _Tree.ChangeFilter(WatchTreeNode.GetWatchTreeStandardFilterMethod());
                return;
            }

            // This predicate treats the node as a TreeNode and reads its Tag as the WatchTreeNode,
            // unlike the constructor's default filter, which casts the node itself.
            _Tree.ChangeFilter(node => node == null || ((WatchTreeNode) ((TreeNode) node).Tag).MatchesCollectionFilter);

            Model.SearchOrchestrator.LeaveFilterMode(false);

        }

        /// <summary>
        /// The tree's rows are reset before counting, so TotalSearchResults reflects the filtered
        /// rows. The result event fires only for a count of 2 or more; 0 or 1 rows raise nothing.
        /// </summary>
        private void OnSearchComplete(object sender, EventArgs eventArgs)
        {
            _Tree.Rows.OnReset();
            TotalSearchResults = _Tree.Rows.Count;
            if (TotalSearchResults > 1)
            {
                this.OnSearchCompleteWithResult?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Handler for the orchestrator's OnCancelSearch: it notifies the public delegate first,
        /// then raises SearchCompleted.
        /// </summary>
        private void CancelSearch(object sender, EventArgs eventArgs)
        {
            this.OnCancelSearch?.Invoke(this, EventArgs.Empty);
            SearchCompleted(this, EventArgs.Empty);
        }


        public int TotalSearchResults
        {
            get { return (int) GetValue(TotalSearchResultsProperty); }
            set { SetValue(TotalSearchResultsProperty, value); }
        }

        public event EventHandler GenericWatchControl_MenuOpened;
        public event EventHandler GenericWatchControl_MenuClosed;

        /// <summary>
        /// Bubbling routed event raised from TreeViewItem_Selected, with the selected item's event
        /// source as its source.
        /// </summary>
        public static readonly RoutedEvent ItemSelectedEvent = EventManager.RegisterRoutedEvent("ItemSelected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(FluentGenericWatchControl));

        public event RoutedEventHandler ItemSelected
        {
            add { AddHandler(ItemSelectedEvent, value); }
            remove { RemoveHandler(ItemSelectedEvent, value); }
        }

        #region Dependency Properties

        /// <summary>
        /// Bindable flag, false by default.
        /// </summary>
        public bool ToShowHeader
        {
            get { return (bool) GetValue(ToShowHeaderProperty); }
            set { SetValue(ToShowHeaderProperty, value); }
        }

        public static readonly DependencyProperty ToShowHeaderProperty = DependencyProperty.Register("ToShowHeader", typeof(bool), typeof(FluentGenericWatchControl),
            new PropertyMetadata(false));

        /// <summary>
        /// False whenever no model is assigned.
        /// </summary>
        public bool IsInSearchMode => Model != null && Model.IsInSearchMode;

        /// <summary>
        /// Only focus that lands on a tree row is remembered; focus on any other element leaves the
        /// stored node unchanged.
        /// </summary>
        private void TreeList_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus is Aga.Controls.Tree.TreeListItem)
            {
                _lastFocusedTreeNodeToRestoreFocusTo = ((Aga.Controls.Tree.TreeListItem) e.NewFocus).Node;
            }
        }

        /// <summary>
        /// Makes the inner tree focusable once this control gets focus.
        /// </summary>
        public void OnGotFocus(object sender, RoutedEventArgs e)
        {
            this._Tree.Focusable = true;
        }

        /// <summary>
        /// Drops both the tree's pending focus node and the remembered node, so a newly shown
        /// variable set does not try to focus a row from the previous tree.
        /// </summary>
        private void StopRestoringFocusAfterSearch()
        {
            _Tree.PendingKeyboardFocusNode = null;
            _lastFocusedTreeNodeToRestoreFocusTo = null;
        }

        /// <summary>
        /// Unchecks the "differences only" checkbox first, then ends any active search.
        /// </summary>
        public void CancelSearchAndDifferencesFilter()
        {
            chkShowDiffOnly.IsChecked = false;
            CancelSearch();
        }

        /// <summary>
        /// Ends a search only in search mode; outside it the search box is left untouched.
        /// </summary>
        private void CancelSearch()
        {
            if (!IsInSearchMode)
            {
                return;
            }

            txtSearchBox.QuitSearch(true);
        }

        /// <summary>
        /// Bindable flag registered with default UI property metadata.
        /// </summary>
        public bool HideSearchBox
        {
            get { return (bool)GetValue(HideSearchBoxProperty); }
            set { SetValue(HideSearchBoxProperty, value); }
        }
        public static readonly DependencyProperty HideSearchBoxProperty =
            DependencyProperty.Register("HideSearchBox", typeof(bool), typeof(FluentGenericWatchControl), new UIPropertyMetadata());

        /// <summary>
        /// A null new value is ignored, so clearing VariablesToShow keeps the current model on
        /// screen. The empty notice, focus restoring and any search on the old model are cleared
        /// before a new WatchTree is resolved. Its context and variables are set before it becomes
        /// Model, so OnModelChanged wires a populated model. Exceptions are logged and not
        /// rethrown, which leaves the previous model in place.
        /// </summary>
        private static void OnVariablesToShowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (e.NewValue == null)
                {
                    return;
                }

                var view = (FluentGenericWatchControl)d;
                view.HideEmptyElementsTextBlock();
                view.StopRestoringFocusAfterSearch();
                view.CancelSearch();
                var watchTreeModel = ViewModelLocator.ResolveViewModel<WatchTree>();
                watchTreeModel.Context = view.ContextType;
                // The incoming sequence is materialised into a list before it is handed to the
                // model.
                watchTreeModel.SetVariablesBeingPresented(((IEnumerable<IDataValue>)e.NewValue).ToList());
                view.Model = watchTreeModel;

                // Runs after the Model assignment, which has already given the tree its model
                // through OnModelChanged, so the root nodes exist to expand.
                if (view.AutoExpandRoot)
                {
                    view._Tree.ExpandRootNodes();
                }
            }
            catch (Exception exp)
            {
                ErrorNotificationLogger.LogException(exp);
            }
        }

        /// <summary>
        /// Setting this property triggers OnVariablesToShowChanged, which builds and assigns a new
        /// Model.
        /// </summary>
        public IEnumerable<IDataValue> VariablesToShow
        {
            get => (IEnumerable<IDataValue>)GetValue(VariablesToShowProperty);
            set => SetValue(VariablesToShowProperty, value);
        }

        // Using a DependencyProperty as the backing store for VariablesToShow.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty VariablesToShowProperty =
            DependencyProperty.Register("VariablesToShow", typeof(IEnumerable<IDataValue>), typeof(FluentGenericWatchControl), new PropertyMetadata(null,
                OnVariablesToShowChanged));

        /// <summary>
        /// Nothing happens when the new Model is null. For a non-null model, handlers on the
        /// previous model are detached before the same set is attached to the new one, so a
        /// replaced model stops driving this view.
        /// </summary>
        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (FluentGenericWatchControl)d;

            if (view.Model != null)
            {
                // The old value is only unhooked when it is a WatchTree; the handlers removed here
                // mirror the ones attached below.
                if (e.OldValue is WatchTree model)
                {
                    ((INotifyCollectionChanged)model.ItemsBeingCompared).CollectionChanged -= view.GenericWatchControl_ComparedObjectsCollectionChanged;
                    model.CollectionFilteringChanged -= view.TreeModel_CollectionFilteringChanged;
                    model.NodeExpanded -= view.TreeModel_NodeExpanded;
                    model.NodeCollapsed -= view.TreeModel_NodeCollapsed;
                    model.NodeSelected -= view.TreeModel_NodeSelected;
                    model.FilterChanged -= view.TreeModel_FilterChanged;
                    model.NodeHasChildrenChanged -= view.TreeModel_NodeHasChildrenChanged;
                    model.SearchOrchestrator.OnSearchComplete -= view.OnSearchComplete;
                    model.ClearSelection -= view.TreeModel_ClearSelection;
                    model.SearchOrchestrator.SearchingWithSerialization -= view.OnSearchingWithSerialization;
                    model.SearchOrchestrator.OnCancelSearch -= view.CancelSearch;
                }

                ((INotifyCollectionChanged)view.Model.ItemsBeingCompared).CollectionChanged += view.GenericWatchControl_ComparedObjectsCollectionChanged;
                view.Model.CollectionFilteringChanged += view.TreeModel_CollectionFilteringChanged;
                view.ResetComparedItems(view.Model.ItemsBeingCompared);
                view.AddComparedItems(view.Model.ItemsBeingCompared, view.Model.ItemsBeingCompared);

                // The tree gets the model before the search box is given the model's orchestrator
                // and root.
                view._Tree.Model = view.Model;

                view.txtSearchBox.IsEnabled = true;

                // Context and emphasised member are pushed into the model here. ContextType is
                // also kept in sync later by OnContextTypeChanged, while MemberToEmphasize is
                // copied only at this point.
                view.Model.Context = view.ContextType;
                view.Model.MemberToEmphasize = view.MemberToEmphasize;
                view.Model.NodeExpanded += view.TreeModel_NodeExpanded;
                view.Model.NodeCollapsed += view.TreeModel_NodeCollapsed;
                view.Model.NodeSelected += view.TreeModel_NodeSelected;
                view.Model.FilterChanged += view.TreeModel_FilterChanged;
                view.Model.NodeHasChildrenChanged += view.TreeModel_NodeHasChildrenChanged;
                view.Model.SearchOrchestrator.OnSearchComplete += view.OnSearchComplete;
                view.Model.SearchOrchestrator.SearchingWithSerialization += view.OnSearchingWithSerialization;
                view.Model.SearchOrchestrator.OnCancelSearch += view.CancelSearch;
                view.Model.ClearSelection += view.TreeModel_ClearSelection;
                // Starts the empty-notice storyboard; HideEmptyElementsTextBlock stops it when a
                // search starts or new variables arrive.
                view.ShowEmptyElementsTextBlock();
                // The search box is pointed at the new orchestrator, reset, and given the model
                // root for IntelliSense.
                view.txtSearchBox.SearchOrchestrator = view.Model.SearchOrchestrator;
                view.txtSearchBox.Reset();
                view.txtSearchBox.NodeForIntelliSense = view.Model.Root;
            }
        }

        /// <summary>
        /// Can be raised off the UI thread, in which case it re-runs itself synchronously on the
        /// dispatcher. The name column is remeasured only when the model shows a collection at its
        /// root and the collapsed node is at depth 1.
        /// </summary>
        private void TreeModel_NodeCollapsed(
            object sender, Aga.Controls.Tree.NodeEventArgs e)
        {
            if (!Dispatcher.CheckAccess())
            {
                // The search's worker thread collapses the filtered rows too (SearchOrchestrator.LeaveFilterMode).
                Dispatcher.Invoke(() => TreeModel_NodeCollapsed(sender, e));
                return;
            }

            var collapsedNode = (WatchTreeNode) e.Node;
            // ReSharper disable once SuspiciousTypeConversion.Global
            if (Model != null && Model.IsShowingCollectionAtRoot && collapsedNode != null && collapsedNode.Depth == 1)
            {
                // Recalc
                NameColumn.ResetMeasure();
            }
        }

        private void TreeModel_ClearSelection(
            object sender, EventArgs e)
        {
            this._Tree.ClearSelection();
        }

        private void TreeModel_NodeExpanded(object sender, Aga.Controls.Tree.NodeEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(NodeWasExpandedEvent));
        }

        /// <summary>
        /// Selects and scrolls to the row whose Tag is the model node. If that node has no row, for
        /// example under a collapsed parent or when filtered out, the selection is left unchanged.
        /// </summary>
        private void TreeModel_NodeSelected(object sender, Aga.Controls.Tree.NodeEventArgs e)
        {
            var row = _Tree.Rows.FirstOrDefault(r => r.Tag == e.Node);
            if (row != null)
            {
                _Tree.SelectedItem = row;
                _Tree.ScrollIntoView(row);
            }
        }

        /// <summary>
        /// Dispatcher.Invoke applies the filter synchronously: a worker thread waits until the tree
        /// has changed its filter, and on the UI thread the call runs inline.
        /// </summary>
        private void TreeModel_FilterChanged(object sender, Aga.Controls.Tree.FilterEventArgs e)
        {
            // The search's worker thread raises it too (SearchOrchestrator.Search leaves filter mode).
            Dispatcher.Invoke(() => _Tree.ChangeFilter(e.Filter));
        }

        /// <summary>
        /// Rebuilds the rows under a node whose has-children state changed in the model.
        /// </summary>
        private void TreeModel_NodeHasChildrenChanged(object sender, Aga.Controls.Tree.NodeEventArgs e)
        {
            _Tree.ReloadChildren(e.Node);
        }

        /// <summary>
        /// Assigning this property runs OnModelChanged, which performs all the event wiring.
        /// </summary>
        public static DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(WatchTree), typeof(FluentGenericWatchControl),
                new PropertyMetadata(null, OnModelChanged));

        public WatchTree Model
        {
            get => (WatchTree) GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        /// <summary>
        /// Read by OnComparedItemsChanged and ShowType; changing it alone neither adds nor removes
        /// the type column.
        /// </summary>
        public static DependencyProperty ShowTypeColumnProperty =
            DependencyProperty.Register(nameof(ShowTypeColumn), typeof(bool), typeof(FluentGenericWatchControl),
                new PropertyMetadata(false));

        public bool ShowTypeColumn
        {
            get => (bool)GetValue(ShowTypeColumnProperty);
            set => SetValue(ShowTypeColumnProperty, value);
        }

        /// <summary>
        /// Read only when VariablesToShow changes, so it needs to be set before the variables are
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty AutoExpandRootProperty =
            DependencyProperty.Register(nameof(AutoExpandRoot), typeof(bool), typeof(FluentGenericWatchControl),
                new PropertyMetadata(false));

        public bool AutoExpandRoot
        {
            get => (bool)GetValue(AutoExpandRootProperty);
            set => SetValue(AutoExpandRootProperty, value);
        }

        public RelayCommand RefreshAllCustomExpressionsCommand { get; private set; }
        public RelayCommand SearchDeeperCommand { get; private set; }
        public RelayCommand UnfilterWhileSearchingCommand { get; set; }

        #endregion

        /// <summary>
        /// Maps changes of the model's compared-items collection onto grid columns. Replace and
        /// Move actions pass through with no column change.
        /// </summary>
        private void GenericWatchControl_ComparedObjectsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    AddComparedItems((ICollection)sender, e.NewItems);
                    break;

                case NotifyCollectionChangedAction.Remove:
                    RemovedComparedItems((ICollection)sender, e.OldItems);
                    break;

                case NotifyCollectionChangedAction.Reset:
                    ResetComparedItems((ICollection)sender);
                    break;
            }
        }
        
        /// <summary>
        /// Removes every column except the type and name columns, then recomputes compare-mode
        /// visibility for the full collection.
        /// </summary>
        private void ResetComparedItems(ICollection allItemsCollection)
        {
            GridView.Columns.RemoveWhere(column => column != TypeColumn && column != NameColumn);
            OnComparedItemsChanged(allItemsCollection);
        }

        /// <summary>
        /// Each removed item's column is found by header text, read from
        /// GridViewColumnHeader.Content or from the header itself. With duplicate display names,
        /// the first matching column goes; with no match, First throws InvalidOperationException.
        /// </summary>
        private void RemovedComparedItems(ICollection allItemsCollection, IEnumerable removedItems)
        {
            foreach (IDataValue removedObject in removedItems)
            {
                var columnToRemove = GridView.Columns.First(c => (c.Header is GridViewColumnHeader header ? header.Content : c.Header) as string == removedObject.DisplayName);
                GridView.Columns.Remove(columnToRemove);
            }
            OnComparedItemsChanged(allItemsCollection);
        }

        /// <summary>
        /// Each added item gets a column headed by its display name, and its cell selector looks
        /// values up by that same name.
        /// </summary>
        private void AddComparedItems(ICollection allItemsCollection, IList addedItems)
        {
            foreach (IDataValue dataValue in addedItems)
            {
                var newColumn = new GridViewColumn
                {
                    Header = new GridViewColumnHeader
                    {
                        Content = dataValue.DisplayName
                    },
                    CellTemplateSelector = new GridCellTemplateSelector((DataTemplate)Resources["ValuePresentor"], dataValue.DisplayName)
                };

                // The added columns share half the width percentage between them; for example,
                // adding two items gives each 0.25.
                newColumn.SetPercentage(0.5/addedItems.Count);
                newColumn.SetLayoutAccuracy(ColumnLayoutAccuracy.AccAdd);
                
                GridView.Columns.Add(newColumn);
                GridView.ResetMeasure();
            }
            OnComparedItemsChanged(allItemsCollection);
        }

        /// <summary>
        /// Without a model, compare mode means more than one compared item; with a model, the model
        /// decides. The type column is always removed and then re-added only when it is enabled and
        /// not in compare mode, so it ends up as the last column.
        /// </summary>
        private void OnComparedItemsChanged(ICollection collection)
        {
            var isInCompareMode = Model == null ? collection.Count > 1 : Model.IsCompareMode;
            this.chkShowDiffOnly.Visibility = isInCompareMode ? Visibility.Visible : Visibility.Collapsed;
            GridView.Columns.Remove(TypeColumn);
            if (ShowTypeColumn && !isInCompareMode)
            {
                GridView.Columns.Add(TypeColumn);
            }
        }

        /// <summary>
        /// Hides the empty notice as soon as the tree reports a search start.
        /// </summary>
        private void OnSearchStarted(object sender, EventArgs e)
        {
            HideEmptyElementsTextBlock();
        }

        /// <summary>
        /// The ResourceDictionary indexer returns null for a missing key, so the pattern check also
        /// covers an absent storyboard. Stopping the storyboard first keeps it from bringing the
        /// text back after it is collapsed.
        /// </summary>
        private void HideEmptyElementsTextBlock()
        {
            if (Resources["ShowEmptyNotificationStoryboard"] is Storyboard storyboard)
            {
                storyboard.Stop();
            }

            EmptyElementsTextBlock.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Showing is left entirely to the storyboard; this method does not set Visibility itself.
        /// </summary>
        private void ShowEmptyElementsTextBlock()
        {
            if (Resources["ShowEmptyNotificationStoryboard"] is Storyboard storyboard)
            {
                storyboard.Begin();
            }
        }

        private void SearchDeeper(object obj)
        {
        }

        /// <summary>
        /// The command parameter must be a TreeNode; the tree toggles whether that node stays
        /// unfiltered during a search.
        /// </summary>
        private void UnfilterWhileSearching(object obj)
        {
            _Tree.ToggleUnfilterWhileSearching((TreeNode)obj);
        }

        /// <summary>
        /// Returns early when the model shows a collection at its root. Otherwise the search text
        /// is cleared and the tree drops its search and shows all rows.
        /// </summary>
        private void TreeModel_CollectionFilteringChanged(object sender, EventArgs e)
        {
            // This business happens on a root node filter, in which case we don't need to re-render it.
            if (this.Model.IsShowingCollectionAtRoot)
                return;

            // On a member filter in the middle of the tree, we will reset the diff-mode filter (and the search filter)
            // and reset the tree with everything.
            txtSearchBox.Text = String.Empty;
            _Tree.CancelSearchAndShowEverything();
        }

        /// <summary>
        /// The tooltip is suppressed when the presenter's content already fits in its window, or
        /// when the tooltip is an empty or null string. Non-string tooltips always count as worth
        /// showing.
        /// </summary>
        private void StarredValuesPresentor_OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var valuesPresentor = (FrameworkElement)sender;
            var isTootltipNeedToBeShowFully = true;

            isTootltipNeedToBeShowFully = IsValuePresenterContentFullyVisible(valuesPresentor);

            var isShowTooltip = valuesPresentor.ToolTip is string
                ? !string.IsNullOrEmpty(valuesPresentor.ToolTip as string)
                : true;

            if (!isShowTooltip || isTootltipNeedToBeShowFully)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Visibility is measured on the first HighlightTextBlock inside the presenter. Without
        /// one, the method returns unhandled and the tooltip opens normally.
        /// </summary>
        private void TextEditor_OnToolTipOpening(object sender, ToolTipEventArgs e)
        {
            var valuesPresentor = (FrameworkElement)sender;
            // Get in to the HighlightTextBlock and get the UIElement that is inside of it
            var stackPanel = valuesPresentor.FindFirstChild<HighlightTextBlock>();

            if (stackPanel == null)
                return;

            var isTootltipNeedToBeShowFully = IsValuePresenterContentFullyVisible(stackPanel);

            var isShowTooltip = valuesPresentor.ToolTip is string
                ? !string.IsNullOrEmpty(valuesPresentor.ToolTip as string)
                : true;

            if (!isShowTooltip || isTootltipNeedToBeShowFully)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// When no hosting window is found, the content counts as fully visible, so callers
        /// suppress the tooltip.
        /// </summary>
        private static bool IsValuePresenterContentFullyVisible(FrameworkElement valuesPresentor)
        {
            var window = TryFindWindowAsTopParent(valuesPresentor);
            if (window == null)
            {
                return true;
            }

            var visibilityTestingHelper = new VisibilityTestingHelper();
            return visibilityTestingHelper.IsFullyVisible(valuesPresentor, window);
        }

        /// <summary>
        /// Looks first for a modeless window of this platform, then for its dialog window, and
        /// finally for any Window.
        /// </summary>
        private static Window TryFindWindowAsTopParent(FrameworkElement valuesPresentor)
        {
            var solvaVexModelessWindow = valuesPresentor.TryFindTopParent<SolvaVexModelessWindow>();
            if (solvaVexModelessWindow != null)
            {
                return solvaVexModelessWindow;
            }

            var solvaVexDialogWindow = valuesPresentor.TryFindTopParent<SolvaVexDialogWindow>();
            if (solvaVexDialogWindow != null)
            {
                return solvaVexDialogWindow;
            }

            return valuesPresentor.TryFindTopParent<Window>();
        }

        /// <summary>
        /// Moves the last-hovered mark from the previous row to the row the mouse entered.
        /// </summary>
        private void TreeViewItem_OnMouseEnter(object sender, MouseEventArgs e)
        {
            if (_lastHoveredOverItem != null)
            {
                _lastHoveredOverItem.IsLastItemToBeHoveredOver = false;
            }
            _lastHoveredOverItem = (Aga.Controls.Tree.TreeListItem)sender;
            _lastHoveredOverItem.IsLastItemToBeHoveredOver = true;
        }

        /// <summary>
        /// Records that the submenu is open and forwards the opening through
        /// GenericWatchControl_MenuOpened with null event args.
        /// </summary>
        private void MenuItem_OnSubmenuOpened(object sender, EventArgs eventArgs)
        {
            _isMagicWandOpen = true;
            if (GenericWatchControl_MenuOpened != null)
                GenericWatchControl_MenuOpened(this,null);
        }

        /// <summary>
        /// Clears the submenu flag so hover tracking resumes, and forwards the closing through
        /// GenericWatchControl_MenuClosed.
        /// </summary>
        private void MenuItem_OnSubmenuClosed(object sender, EventArgs eventArgs)
        {
            _isMagicWandOpen = false;
            if (GenericWatchControl_MenuClosed != null)
                GenericWatchControl_MenuClosed(this, null);
        }

        /// <summary>
        /// Subscribes a handler that marks the menu's ContextMenuClosing event as handled, then
        /// forwards the opening to listeners.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.ContextMenu).ContextMenuClosing += cm_ContextMenuClosing;
            
            if (GenericWatchControl_MenuOpened != null)
                GenericWatchControl_MenuOpened(this, null);
        }
        
        void cm_ContextMenuClosing(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

        private void ContextMenu_Closed(object sender, RoutedEventArgs e)
        {
            if (GenericWatchControl_MenuClosed != null)
                GenericWatchControl_MenuClosed(this, null);
        }

        /// <summary>
        /// Focuses the row found at the tree's top-left corner, if there is one.
        /// </summary>
        public void PutFocusInsideTree()
        {
            var firstItem = GetFirstVisibleItemInTree();
            firstItem?.Focus();
        }

        /// <summary>
        /// Hit-tests the tree at 5,5 and walks up from the hit visual to its TreeListItem; the
        /// result is null when the hit is not inside a row.
        /// </summary>
        private Aga.Controls.Tree.TreeListItem GetFirstVisibleItemInTree()
        {
            return VisualTreeHelper.HitTest(_Tree, new Point(5, 5)).VisualHit.TryFindParent<Aga.Controls.Tree.TreeListItem>();
        }

        /// <summary>
        /// Pushes the tree's whole multi-selection into the model before raising ItemSelected.
        /// </summary>
        private void TreeViewItem_Selected(object sender, RoutedEventArgs e)
        {
            Model.SetSelectedNodes(_Tree.SelectedNodes);
            RaiseEvent(new RoutedEventArgs(ItemSelectedEvent, e.Source));
        }

        /// <summary>
        /// A double-click switches to edit mode only when the value has an ancestor Grid named
        /// MainGrid containing an editable TextBlockWithCodeEditingMode; otherwise it does nothing.
        /// </summary>
        private void StarredValuesPresentor_OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var parentGrid = VisualTreeHelpers.TryFindParent<Grid>(sender, grid => grid.Name == "MainGrid");

            if (parentGrid == null)
            {
                return;
            }

            var textBlockWithCodeEditingMode = parentGrid.FindFirstChild<TextBlockWithCodeEditingMode>();
            if (textBlockWithCodeEditingMode == null)
            {
                return;
            }

            if (textBlockWithCodeEditingMode.IsEditable)
            {
                textBlockWithCodeEditingMode.IsEditing = true;
            }
        }

        /// <summary>
        /// Each mouse-enter starts a separate 300 ms one-shot timer. Because ShowPopup rechecks
        /// IsMouseOver, leaving the button within 300 ms means no popup appears.
        /// </summary>
        private void RefreshButton_OnMouseEnter(object sender, MouseEventArgs e)
        {
            var popupTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal)
            {
                Interval = TimeSpan.FromMilliseconds(300)
            };
            popupTimer.Tick += (a,b) =>
            {
                ShowPopup(sender);
                popupTimer.Stop();
            };
            popupTimer.Start();
        }

        /// <summary>
        /// Requires the button's DataContext to be a NameValuePair and its parent StackPanel to
        /// hold exactly one Popup, since Single throws otherwise.
        /// </summary>
        private void ShowPopup(object sender)
        {
            var refreshButton = (FrameworkElement) sender;
            if (!refreshButton.IsMouseOver || !((NameValuePair) refreshButton.DataContext).ShowCustomExpressionRefreshPopUp)
            {
                return;
            }

            var parentStackPanel = (StackPanel)refreshButton.Parent;
            var popup = parentStackPanel.Children.OfType<Popup>().Single();
            // The popup is opened before any coordinates are read, because PointToScreen needs its
            // child connected to a presentation source.
            popup.IsOpen = true;
            var relativeTwoRefreshButton = refreshButton.PointToScreen(new Point(0, 0));
            var popupRefreshButton = ((FrameworkElement)popup.FindName("PopupRefreshButton"));
            var popupParentPoint = popup.Child.PointToScreen(new Point(0, 0));
            var popupChildPoint = popupRefreshButton.PointToScreen(new Point(0, 0));
            // Offsets the placement so the popup's own refresh button lands on the original
            // button. For example, a button at screen 100,200 with the inner button 8,4 from the
            // popup origin gives a rectangle at 92,196.
            popup.PlacementRectangle = new Rect
            {
                X = relativeTwoRefreshButton.X - (popupChildPoint.X - popupParentPoint.X),
                Y = relativeTwoRefreshButton.Y - (popupChildPoint.Y - popupParentPoint.Y)
            };
            _lastOpenedPopup = popup;
        }

        private void RefreshCustomExpPopup_OnMouseLeave(object sender, MouseEventArgs e)
        {
            ((Popup)sender).IsOpen = false;
        }

        /// <summary>
        /// Closes only the popup recorded by ShowPopup, and only while it is open.
        /// </summary>
        private void ClosePopup(object sender, RoutedEventArgs e)
        {
            if (_lastOpenedPopup != null && _lastOpenedPopup.IsOpen)
            {
                _lastOpenedPopup.IsOpen = false;
            }
        }

        /// <summary>
        /// Copies the selected rows whose Tag is a WatchTreeNode, together with ContextType; rows
        /// with other tags are skipped. The copy runs only when the command allows it.
        /// </summary>
        private void TreeCopyCommand(object sender, ExecutedRoutedEventArgs e)
        {
            WatchTreeNode[] selected = _Tree.SelectedNodes.Select(treeNode => treeNode.Tag).OfType<WatchTreeNode>().ToArray();
            var data = new WatchContextData(ContextType, selected);
            var copyCommand = new CopyWatchCommand();
            if (copyCommand.CanExecute(data))
            {
                copyCommand.Execute(data);
            }
        }

        /// <summary>
        /// Right-clicking a row that is not selected replaces the selection with that row, so the
        /// menu acts on it. Right-clicking an already selected row keeps any multi-selection.
        /// </summary>
        private void GenericWatchControl_OnPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Aga.Controls.Tree.TreeListItem item && !item.IsSelected)
            {
                _Tree.ClearSelection();
                item.IsSelected = true;
            }

            var source = sender as FrameworkElement;
            if (!(sender is FrameworkElement)) return;

            source.OpenContextMenuAndHandleMouseButtonEventArgs(e);
        }

        /// <summary>
        /// Ignored until a model exists; after that, each context change is copied into the model.
        /// </summary>
        private static void OnContextTypeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = d as FluentGenericWatchControl;
            if (view == null || view.Model == null)
                return;

            view.Model.Context = (SolvaVexContext)e.NewValue;
        }

        /// <summary>
        /// Defaults to the unknown context, and changes flow into the model through
        /// OnContextTypeChanged.
        /// </summary>
        public static readonly DependencyProperty ContextTypeProperty = DependencyProperty.Register(nameof(ContextType), typeof(SolvaVexContext), typeof(FluentGenericWatchControl), new PropertyMetadata(SolvaVexContext.UnknownContext, OnContextTypeChanged));

        public SolvaVexContext ContextType
        {
            get { return (SolvaVexContext)GetValue(ContextTypeProperty); }
            set { SetValue(ContextTypeProperty, value); }
        }

        /// <summary>
        /// Copied into the model only when Model is assigned; later changes are not pushed by this
        /// control.
        /// </summary>
        public static readonly DependencyProperty MemberToEmphasizeProperty = DependencyProperty.Register(nameof(MemberToEmphasize), typeof(MemberReferenceObjectPath), typeof(FluentGenericWatchControl), new PropertyMetadata(null));

        public MemberReferenceObjectPath MemberToEmphasize
        {
            get { return (MemberReferenceObjectPath)GetValue(MemberToEmphasizeProperty); }
            set { SetValue(MemberToEmphasizeProperty, value); }
        }

        /// <summary>
        /// When a code editor enters or leaves edit mode, the column that contains it is found and
        /// the grid is remeasured from that column onward.
        /// </summary>
        private void OnCodeEditorIsEditingChanged(object sender, RoutedPropertyChangedEventArgs<bool> e)
        {
            var dependencyObject = e.OriginalSource as DependencyObject;
            if (dependencyObject != null)
            {
                var column = FindColumnAncestor.TryFindColumnAncestor(dependencyObject);
                if (column != null)
                {
                    GridView.ResetMeasureFromColumnOn(column);
                }
            }
        }

        /// <summary>
        /// Created on first access; the command has no CanExecute predicate.
        /// </summary>
        public ICommand ShowTypeColumnCommand => _showTypeColumnCommand ?? (_showTypeColumnCommand = new RelayCommand(ShowType));

        public static readonly DependencyProperty IsTracePointEditorWindowIsOpenedProperty =
            DependencyProperty.Register("IsTracePointEditorWindowIsOpened", typeof(bool), typeof(FluentGenericWatchControl), new PropertyMetadata(false));

        public bool IsTracePointEditorWindowIsOpened
        {
            get { return (bool) GetValue(IsTracePointEditorWindowIsOpenedProperty); }
            private set { SetValue(IsTracePointEditorWindowIsOpenedProperty, value); }
        }

        public static readonly DependencyProperty IsConditionalBreakpointEditorWindowIsOpenedProperty =
            DependencyProperty.Register("IsConditionalBreakpointEditorWindowIsOpened", typeof(bool), typeof(FluentGenericWatchControl), new PropertyMetadata(false));

        public bool IsConditionalBreakpointEditorWindowIsOpened
        {
            get { return (bool) GetValue(IsConditionalBreakpointEditorWindowIsOpenedProperty); }
            private set { SetValue(IsConditionalBreakpointEditorWindowIsOpenedProperty, value); }
        }

        /// <summary>
        /// Any change to this text runs OnSearchTextChanged, which turns the filter toggle off and
        /// leaves filter mode if it was on.
        /// </summary>
        public static readonly DependencyProperty SearchTextBoxContentProperty =
            DependencyProperty.Register("SearchTextBoxContent", typeof(string), typeof(FluentGenericWatchControl), new PropertyMetadata(null, OnSearchTextChanged));

        public string SearchTextBoxContent
        {
            get { return (string) GetValue(SearchTextBoxContentProperty); }
            set { SetValue(SearchTextBoxContentProperty, value); }
        }

        /// <summary>
        /// Adds or removes the type column according to the current ShowTypeColumn value.
        /// </summary>
        private void ShowType(object obj)
        {
            if (ShowTypeColumn)
            {
                GridView.Columns.Add(TypeColumn);
            }
            else
            {
                GridView.Columns.Remove(TypeColumn);
            }
        }

        private static void OnSearchTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as FluentGenericWatchControl).SetFilterToggle(false);
        }

        /// <summary>
        /// Fills a compare-mode editor with its diff text. It exits quietly unless the editor sits
        /// in a tree row, has a NameValuePair DataContext and a WatchTreeNode tag, and the node has
        /// a difference entry for the same column name.
        /// </summary>
        private void TxtNonStarredValueInCompareMode_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (!(VisualTreeHelpers.TryFindTopParent<Aga.Controls.Tree.TreeListItem>(sender) is
                Aga.Controls.Tree.TreeListItem currentTreeItem))
            {
                return;
            }

            if (!(sender is FrameworkElement frameworkElement))
            {
                return;
            }

            if (!(frameworkElement.DataContext is NameValuePair nameValuePair))
            {
                return;
            }

            if (!(currentTreeItem.Node.Tag is WatchTreeNode watchTreeNode))
            {
                return;
            }

            var currDiffModel =
                watchTreeNode.Differences.FirstOrDefault(dmcn => dmcn.ColumnName.Equals(nameValuePair.ColumnName));
            if (currDiffModel == null)
            {
                return;
            }

            if (!(sender is ICSharpCode.AvalonEdit.TextEditor editor))
            {
                return;
            }
            
            // Loaded can fire again when the element re-enters the visual tree, so old
            // transformers and renderers are cleared to keep a single diff colorizer.
            editor.TextArea.TextView.LineTransformers.Clear();
            editor.TextArea.TextView.BackgroundRenderers.Clear();
            // Shows the first text entry of the difference, or an empty string when it has none.
            editor.Text = currDiffModel.Text.Count > 0 ? currDiffModel.Text[0].Text : string.Empty;

            editor.TextArea.TextView.LineTransformers.Add(new DiffColorizing(currDiffModel.Model, currDiffModel.IsLeft, ColorizingMode.Deep));
            editor.IsReadOnly = true;
        }

        /// <summary>
        /// Leaves the hover mark in place while the submenu is open, so the row it belongs to stays
        /// marked.
        /// </summary>
        private void TreeViewItem_OnMouseLeave(object sender, MouseEventArgs e)
        {
            if(!_isMagicWandOpen)
            {
                _lastHoveredOverItem.IsLastItemToBeHoveredOver = false;
                _lastHoveredOverItem = null;
            }
        }

        /// <summary>
        /// Copies only the vertical offset from the other control's first ScrollViewer in
        /// depth-first order; the horizontal offset is not synchronised.
        /// </summary>
        public void ImitateGenericWatchControl(FluentGenericWatchControl otherWatchControl)
        {
            var scrollViewerOfOtherControl = FindVisualChildren<ScrollViewer>(otherWatchControl._Tree).FirstOrDefault();
            var thisScrollViewer = FindVisualChildren<ScrollViewer>(this._Tree).FirstOrDefault();

            if (scrollViewerOfOtherControl == null || thisScrollViewer == null)
            {
                return;
            }

            thisScrollViewer.ScrollToVerticalOffset(scrollViewerOfOtherControl.VerticalOffset);
        }

        /// <summary>
        /// Lazy, depth-first, pre-order search: each matching child is yielded before its own
        /// descendants, and a null root yields nothing.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);
                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// True while either the left or the right Shift key is down.
        /// </summary>
        private bool IsShiftDown()
        {
            return InputManager.Current.PrimaryKeyboardDevice.IsKeyDown(Key.LeftShift) || InputManager.Current.PrimaryKeyboardDevice.IsKeyDown(Key.RightShift); 
        }

        /// <summary>
        /// Acts only after a search has completed. Enter goes to the next match when the model
        /// reports results, and the key stays unhandled. F3 goes to the next match and Shift+F3 to
        /// the previous one, both marking the key handled.
        /// </summary>
        private void GenericWatchControl_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            // search content was changed, and search was complete
            // we check if enter is pressed to go to the next result.
            if (this.Model != null && this.Model.SearchOrchestrator.IsSearchCompleted)
            {
                if (this.Model.TotalSearchResults > 0 && e.Key == Key.Return)
                {
                    this.Model.SearchOrchestrator.GoToNextSearchItem(this.txtSearchBox);
                }
                else if (e.Key == Key.F3)
                {
                    if (IsShiftDown())
                    {
                        this.Model.SearchOrchestrator.GoToPrevSearchItem(this.txtSearchBox);
                    }
                    else
                    {
                        this.Model.SearchOrchestrator.GoToNextSearchItem(this.txtSearchBox);
                    }

                    e.Handled = true;
                }
            }
        }
    }

    /// <summary>
    /// Builds value cells for one compare column, identified by the header text the column was
    /// created with.
    /// </summary>
    public class GridCellTemplateSelector : DataTemplateSelector
    {
        private readonly DataTemplate _valueTemplate;
        private readonly string _headerContent;

        /// <summary>
        /// Keeps the shared value template and the column's header text for use in every
        /// SelectTemplate call.
        /// </summary>
        public GridCellTemplateSelector(DataTemplate template, string headerContent)
        {
            this._headerContent = headerContent;
            _valueTemplate = template;
        }


        /// <summary>
        /// The column's cell shows the row node's value for this column: its value of the column's name.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Rows that are not tree nodes tagged with a WatchTreeNode get no template.
            var node = (item as TreeNode)?.Tag as WatchTreeNode;
            if (node == null)
            {
                return null;
            }

            var cell = new FrameworkElementFactory(typeof(ContentPresenter));
            // Binds to the node's value whose ColumnName equals this column's header. For example,
            // values named A and B with header B bind to Tag.Values[1]. With no match, FindIndex
            // returns -1 and Math.Max turns it into 0.
            cell.SetBinding(ContentPresenter.ContentProperty, new Binding($"Tag.Values[{Math.Max(0, Array.FindIndex(node.Values, v => v.ColumnName == _headerContent))}]"));
            cell.SetValue(ContentPresenter.ContentTemplateProperty, _valueTemplate);
            return new DataTemplate { VisualTree = cell };
        }


    }
}
