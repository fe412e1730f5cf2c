/*
 * Draws connector lines between rows of two watch-tree controls that sit side by side, using a
 * Canvas and an ItemsControl taken from this control's template. Changes to the trees, the
 * connection collection, Active, size, visibility and either tree's scrolling all raise one
 * internal event. A 100 ms throttle collapses each burst of these into a single UpdateState call
 * on the dispatcher. UpdateState finds and caches each tree's TreeList and ScrollViewer, clears
 * the old connectors, maps the visible rows to their expression nodes and picks a drawing case for
 * each connection. It then clips the endpoints to the canvas height, drops duplicates, and gives
 * the finished collection to the ItemsControl. OnApplyTemplate must run before anything is drawn,
 * because it finds the ItemsControl and the Canvas.
 */
using Aga.Controls.Tree;

using SolvaVex.Infrastructure.Common.UI.Utils;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DebuggerShared.Visualizer.FluentAnalysis;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The template must contain an ItemsControl named ItemsControlPart, and a Canvas named
    /// ConnectorsPanelPart somewhere in that ItemsControl's visual tree; if the Canvas is missing,
    /// UpdateState stops before drawing.
    /// </summary>
    [TemplatePart(Name = "ItemsControlPart", Type = typeof (ItemsControl))]
    [TemplatePart(Name = "ConnectorsPanelPart", Type = typeof (Canvas))]
    public class TwoGenericWatchControlConnector : Control
    {
        /// <summary>
        /// Vertical distance by which a connector end is pushed past the first or last visible row
        /// when its node in that tree is scrolled out of view; with a first row at Y=40 the end
        /// lands at Y=-60, and AddConnection then clamps it to 0 and marks that end as not visible.
        /// </summary>
        private const int OffsetIncaseNodeIsNotVisible = 100;

        #region ItemsSourceName

        private const string ItemsSourceName = "ItemsControlPart";

        #endregion ItemsSourceName

        #region PanelCanvasName

        private const string PanelCanvasName = "ConnectorsPanelPart";

        #endregion PanelCanvasName

        #region ConnectorCanvas

        /// <summary>
        /// Its ActualHeight is the vertical range that connector endpoints are tested and clipped
        /// against.
        /// </summary>
        private Canvas _connectorCanvas;

        #endregion ConnectorCanvas

        /// <summary>
        /// Its ItemsSource is replaced with a whole new ConnectorItem collection on each redraw; it
        /// is never edited in place.
        /// </summary>
        private ItemsControl _itemsControl;

        #region LeftTreeList

        /// <summary>
        /// Found inside LeftTree and cached until LeftTree changes; left endpoints take their Y
        /// positions relative to this element.
        /// </summary>
        private TreeList _leftTreeList;

        #endregion LeftTreeList

        #region RightTreeList

        /// <summary>
        /// Found inside RightTree and cached until RightTree changes; right endpoints take their Y
        /// positions relative to this element.
        /// </summary>
        private TreeList _rightTreeList;

        #endregion RightTreeList

        #region LeftScrollViewer

        /// <summary>
        /// Its ScrollChanged event is subscribed so that scrolling the left tree moves the
        /// connectors.
        /// </summary>
        private ScrollViewer _leftScrollViewer;

        #endregion LeftScrollViewer

        #region RightScrollViewer

        /// <summary>
        /// Its ScrollChanged event is subscribed so that scrolling the right tree moves the
        /// connectors.
        /// </summary>
        private ScrollViewer _rightScrollViewer;

        #endregion RightScrollViewer

        #region IRegisteredToLeftTreeChanges

        /// <summary>
        /// Set only after both the TreeList and its ScrollViewer are found and subscribed;
        /// OnLeftTreeChanged resets it, and while it stays false each UpdateState searches the left
        /// tree again.
        /// </summary>
        private bool _registeredToLeftTreeChanges;

        #endregion IRegisteredToLeftTreeChanges

        #region RegisteredToRightTreeChanges

        /// <summary>
        /// Set only after both the TreeList and its ScrollViewer are found and subscribed;
        /// OnRightTreeChanged resets it, and while it stays false each UpdateState searches the
        /// right tree again.
        /// </summary>
        private bool _registeredToRightTreeChanges;

        #endregion RegisteredToRightTreeChanges

        #region StateUpdatingEventHandler

        /// <summary>
        /// Backing delegate for the throttled event stream; it is null until the constructor
        /// subscribes, so FireStateUpdating does nothing before then.
        /// </summary>
        private EventHandler _stateUpdating;

        #endregion StateUpdatingEventHandler

        #region TreeListConnectorsProperty

        /// <summary>
        /// Defaults to an empty sequence; a collection that implements INotifyCollectionChanged
        /// also triggers a redraw when its contents change, while other enumerables are only read
        /// on each redraw.
        /// </summary>
        public static readonly DependencyProperty TreeListConnectorsProperty =
            DependencyProperty.Register("TreeListConnectors", typeof (IEnumerable<WatchTreeNodesConnection>),
                typeof (TwoGenericWatchControlConnector),
                new PropertyMetadata(Enumerable.Empty<WatchTreeNodesConnection>(), OnTreeListConnectorsChanged));

        #endregion TreeListConnectorsProperty

        #region LeftTreeProperty

        public static readonly DependencyProperty LeftTreeProperty = DependencyProperty.Register(
            "LeftTree", typeof (FluentGenericWatchControl), typeof (TwoGenericWatchControlConnector),
            new PropertyMetadata(null, OnLeftTreeChanged));

        #endregion LeftTreeProperty

        #region RightTreeProperty

        public static readonly DependencyProperty RightTreeProperty = DependencyProperty.Register(
            "RightTree", typeof (FluentGenericWatchControl), typeof (TwoGenericWatchControlConnector),
            new PropertyMetadata(null, OnRightTreeChanged));

        #endregion RightTreeProperty

        #region ActiveProperty

        /// <summary>
        /// Defaults to true; while false, UpdateState still hooks scroll events but returns before
        /// clearing, so the connectors already drawn stay on screen.
        /// </summary>
        public static readonly DependencyProperty ActiveProperty = DependencyProperty.Register("Active",
            typeof (bool), typeof (TwoGenericWatchControlConnector), new PropertyMetadata(true, OnActiveChanged));

        #endregion ActiveProperty

        static TwoGenericWatchControlConnector()
        {
            // Points the default style key at this type so that its theme style, which supplies
            // the template parts, gets applied.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (TwoGenericWatchControlConnector),
                new FrameworkPropertyMetadata(typeof (TwoGenericWatchControlConnector)));
        }

        public TwoGenericWatchControlConnector()
        {
            // Throttle emits only after 100 ms pass with no further event, so a burst of scroll or
            // size changes causes one redraw; ObserveOnDispatcher returns to the dispatcher for
            // UpdateState, which reads visual-tree layout.
            Observable.FromEventPattern(h => _stateUpdating += h, h => _stateUpdating -= h)
                .Throttle(TimeSpan.FromMilliseconds(100))
                .ObserveOnDispatcher()
                .Subscribe(ep => UpdateState());
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // GetTemplateChild only searches this control's own template; the `as` cast leaves
            // null if the part is missing or has the wrong type.
            _itemsControl = GetTemplateChild(ItemsSourceName) as ItemsControl;
            if (_itemsControl != null)
            {
                // Starts with an empty connector list so that nothing stale shows before the first
                // redraw.
                _itemsControl.ItemsSource = new ObservableCollection<ConnectorItem>();
                // The Canvas is found by walking the ItemsControl's visual tree, so FindChild
                // applies templates on the way down to create children not yet generated.
                _connectorCanvas = FindChild(_itemsControl, PanelCanvasName) as Canvas;
            }

            // Asks for a first redraw now that the parts are known; size and visibility changes
            // also ask for one, because endpoints depend on ActualWidth and the canvas height.
            FireStateUpdating();
            SizeChanged += OnSizeChanged;
            IsVisibleChanged += OnVisibleChanged;
        }

        private void FireStateUpdating()
        {
            _stateUpdating?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Depth-first search by Name that returns the first match in pre-order, or null when
        /// parent is null, name is empty or no element matches.
        /// </summary>
        private static DependencyObject FindChild(DependencyObject parent, string name)
        {
            if (parent == null || string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (parent is FrameworkElement && ((FrameworkElement) parent).Name == name)
            {
                return parent;
            }

            DependencyObject result = null;
            // Applying the template first makes template-generated children exist, so
            // VisualTreeHelper can count them even before layout has run.
            if (parent is FrameworkElement)
            {
                ((FrameworkElement) parent).ApplyTemplate();
            }

            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (int i = 0; i < childrenCount; i++)
            {
                // Stops at the first child subtree that has a match, so later siblings with the
                // same name are ignored.
                result = FindChild(VisualTreeHelper.GetChild(parent, i), name);
                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        private void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as TwoGenericWatchControlConnector)?.FireStateUpdating();
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs sizeChangedEventArgs)
        {
            (sender as TwoGenericWatchControlConnector)?.FireStateUpdating();
        }

        public IEnumerable<WatchTreeNodesConnection> TreeListConnectors
        {
            get { return (IEnumerable<WatchTreeNodesConnection>) GetValue(TreeListConnectorsProperty); }
            set { SetValue(TreeListConnectorsProperty, value); }
        }

        private static void OnTreeListConnectorsChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var twoGenericWatchControlConnector = dependencyObject as TwoGenericWatchControlConnector;
            if (twoGenericWatchControlConnector == null)
            {
                return;
            }

            var oldCollection = e.OldValue as IEnumerable;
            var newCollection = e.NewValue as IEnumerable;

            twoGenericWatchControlConnector.OnWatchTeeNodeConnectionsChanged(oldCollection, newCollection);
        }

        /// <summary>
        /// Moves the collection-change handler from the old collection to the new one, so that only
        /// the current collection triggers redraws, then asks for a redraw to show the new set.
        /// </summary>
        private void OnWatchTeeNodeConnectionsChanged(IEnumerable oldCollection, IEnumerable newCollection)
        {
            if (oldCollection != null)
            {
                var observableOld = oldCollection as INotifyCollectionChanged;
                if (observableOld != null)
                {
                    observableOld.CollectionChanged -= NotifyCollectionChangedCollectionChanged;
                }
            }

            if (newCollection != null)
            {
                var observableNew = newCollection as INotifyCollectionChanged;
                if (observableNew != null)
                {
                    observableNew.CollectionChanged += NotifyCollectionChangedCollectionChanged;
                }
            }

            FireStateUpdating();
        }

        private void NotifyCollectionChangedCollectionChanged(object sender,
            NotifyCollectionChangedEventArgs eventArgs)
        {
            FireStateUpdating();
        }

        public FluentGenericWatchControl LeftTree
        {
            get { return (FluentGenericWatchControl) GetValue(LeftTreeProperty); }
            set { SetValue(LeftTreeProperty, value); }
        }

        private static void OnLeftTreeChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var twoGenericWatchControlConnector = dependencyObject as TwoGenericWatchControlConnector;
            if (twoGenericWatchControlConnector == null)
            {
                return;
            }

            // Clearing the flag makes the next UpdateState unhook the old scroll viewer and search
            // the new tree for its TreeList and ScrollViewer.
            twoGenericWatchControlConnector._registeredToLeftTreeChanges = false;
            twoGenericWatchControlConnector.FireStateUpdating();
        }

        public FluentGenericWatchControl RightTree
        {
            get { return (FluentGenericWatchControl) GetValue(RightTreeProperty); }
            set { SetValue(RightTreeProperty, value); }
        }

        private static void OnRightTreeChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs e)
        {
            var twoGenericWatchControlConnector = dependencyObject as TwoGenericWatchControlConnector;
            if (twoGenericWatchControlConnector == null)
            {
                return;
            }

            // Same as the left side: forces the right-tree parts to be found again on the next
            // update.
            twoGenericWatchControlConnector._registeredToRightTreeChanges = false;
            twoGenericWatchControlConnector.FireStateUpdating();
        }

        public bool Active
        {
            get { return (bool) GetValue(ActiveProperty); }
            set { SetValue(ActiveProperty, value); }
        }

        private static void OnActiveChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            (dependencyObject as TwoGenericWatchControlConnector)?.FireStateUpdating();
        }

        /// <summary>
        /// Called only through the throttled stream; it registers for tree changes first, so that
        /// scroll events are hooked even while inactive or hidden, and only then applies the Active
        /// and visibility guards.
        /// </summary>
        internal void UpdateState()
        {
            RegisterForLeftTreeChanges();
            RegisterForRightTreeChanges();

            if (!Active)
            {
                return;
            }

            // This checks the Visibility property only, not IsVisible, so a Visible control inside
            // a collapsed parent still gets past it.
            if (Visibility != Visibility.Visible)
            {
                return;
            }

            // Connectors are cleared before the tree and canvas checks, so a missing tree or a
            // failed lookup leaves an empty overlay rather than stale lines.
            if (_itemsControl != null)
            {
                ClearAllConnectors();
            }

            if (LeftTree == null || RightTree == null)
            {
                return;
            }


            if (_connectorCanvas == null)
            {
                return;
            }

            // All four cached parts are needed: the TreeLists for row positions and models, and
            // the ScrollViewers, whose presence shows that registration succeeded.
            if (_leftTreeList != null && _leftScrollViewer != null && _rightTreeList != null &&
                _rightScrollViewer != null)
            {
                UpdateViewInternal(TreeListConnectors);
            }
        }

        /// <summary>
        /// Runs once per LeftTree value; the old scroll viewer is unhooked before the cached parts
        /// are replaced, so a tree that was swapped out no longer triggers redraws.
        /// </summary>
        private void RegisterForLeftTreeChanges()
        {
            if (_registeredToLeftTreeChanges)
            {
                return;
            }
            if (_leftScrollViewer != null)
            {
                _leftScrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            }
            // Takes the first TreeList found under LeftTree and the first ScrollViewer under that
            // TreeList; if either is not there yet, the flag stays false and the search runs again
            // on the next update.
            _leftTreeList = FindDescendent<TreeList>(LeftTree).FirstOrDefault();
            if (_leftTreeList != null)
            {
                _leftScrollViewer = FindDescendent<ScrollViewer>(_leftTreeList).FirstOrDefault();

                if (_leftScrollViewer != null)
                {
                    _leftScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
                    _registeredToLeftTreeChanges = true;
                }
            }
        }

        /// <summary>
        /// Mirror of RegisterForLeftTreeChanges for RightTree, with its own cached TreeList,
        /// ScrollViewer and flag.
        /// </summary>
        private void RegisterForRightTreeChanges()
        {
            if (_registeredToRightTreeChanges)
            {
                return;
            }

            if (_rightScrollViewer != null)
            {
                _rightScrollViewer.ScrollChanged -= OnScrollViewerScrollChanged;
            }

            _rightTreeList = FindDescendent<TreeList>(RightTree).FirstOrDefault();
            if (_rightTreeList != null)
            {
                _rightScrollViewer = FindDescendent<ScrollViewer>(_rightTreeList).FirstOrDefault();

                if (_rightScrollViewer != null)
                {
                    _rightScrollViewer.ScrollChanged += OnScrollViewerScrollChanged;
                    _registeredToRightTreeChanges = true;
                }
            }
        }

        private void OnScrollViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            FireStateUpdating();
        }

        private void ClearAllConnectors()
        {
            _itemsControl.ItemsSource = new ObservableCollection<ConnectorItem>();
        }

        /// <summary>
        /// Builds the whole connector set for the current scroll position: it takes the visible
        /// rows and their first and last IndexWithinRoot values for each tree, maps expression
        /// nodes to row containers, then turns each connection into a full line, a stub toward a
        /// hidden node, or nothing.
        /// </summary>
        private void UpdateViewInternal(IEnumerable<WatchTreeNodesConnection> watchTeeNodeConnections)
        {
            TreeListItem[] visibleItemsAtLeftTree = GetVisibleTreeItemsContainersWithoutRoot(_leftTreeList);
            TreeListItem[] visibleItemsAtRightTree = GetVisibleTreeItemsContainersWithoutRoot(_rightTreeList);

            // Any blank tree means nothing is drawn at all, not even stubs from the other side;
            // this also keeps the First and Last calls below from throwing.
            if (!visibleItemsAtLeftTree.Any() || !visibleItemsAtRightTree.Any())
            {
                return;
            }

            var leftWatchTree = _leftTreeList.Model as Model.WatchTree;

            if (leftWatchTree == null)
            {
                return;
            }

            var rightWatchTree = _rightTreeList.Model as Model.WatchTree;

            if (rightWatchTree == null)
            {
                return;
            }

            int firstVisibleLeftWatchTreeNodeIndex;

            // These helpers return true on failure, that is, when the edge row carries no
            // ExpressionTreeNode, so a true result aborts the redraw.
            if (GetFirstVisibleWatchTreeNodeIndexWithinParent(visibleItemsAtLeftTree,
                out firstVisibleLeftWatchTreeNodeIndex))
            {
                return;
            }

            int lastVisibleLeftWatchTreeNodeIndex;

            if (GetLastWatchTreeNodeIndexWithinParent(visibleItemsAtLeftTree, out lastVisibleLeftWatchTreeNodeIndex))
            {
                return;
            }

            int firstVisibleRightWatchTreeNodeIndex;
            if (GetFirstVisibleWatchTreeNodeIndexWithinParent(visibleItemsAtRightTree,
                out firstVisibleRightWatchTreeNodeIndex))
            {
                return;
            }

            int lastVisibleRightWatchTreeNodeIndex;
            if (GetLastWatchTreeNodeIndexWithinParent(visibleItemsAtRightTree, out lastVisibleRightWatchTreeNodeIndex))
            {
                return;
            }

            // Keyed by ExpressionTreeNode so that each connection's node can be looked up directly
            // among the visible rows.
            Dictionary<ExpressionTreeNode, TreeListItem> existingExpressionTreeNodesForLeftTree =
                MapExistingExpressionTreeNodesToTreeListItemForLeftTree(visibleItemsAtLeftTree);

            Dictionary<ExpressionTreeNode, TreeListItem> existingExpressionTreeNodesForRightTree =
                MapExistingExpressionTreeNodesToTreeListItemForRightTree(visibleItemsAtRightTree);

            // A fresh aggregator for each redraw, so duplicates are only removed within this pass.
            var connectorAggregator = new ConnectedItemAggregator();

            foreach (WatchTreeNodesConnection watchTeeNodeConnection in watchTeeNodeConnections)
            {
                TreeListItem visibleItemFromLeftTree = GetVisibleItemFromLeftTree(existingExpressionTreeNodesForLeftTree,
                    watchTeeNodeConnection);

                TreeListItem visibleItemFromRightTree =
                    GetVisibleItemFromRightTree(existingExpressionTreeNodesForRightTree,
                        watchTeeNodeConnection);

                // If the connector is not visible in example if right not is not visible and the left node is, 
                // Than you can see part of it with start (left node) -- end (the edge of the right tree)
                if (visibleItemFromLeftTree == null && visibleItemFromRightTree == null)
                {
                    continue;
                }

                object oLeftItem = visibleItemFromLeftTree?.DataContext;
                var leftTreeNode = oLeftItem as TreeNode;

                object oRightItem = visibleItemFromRightTree?.DataContext;
                var rightTreeNode = oRightItem as TreeNode;

                // With the left row hidden, a right container whose DataContext is not a TreeNode
                // gives no usable anchor, so the connection is skipped.
                if (visibleItemFromLeftTree == null && rightTreeNode == null)
                {
                    continue;
                }


                // Bundles everything the search-mode handlers need for this one connection, so it
                // can be passed as a single argument.
                var connectionParameterHelper = new AddConnectionParameterHelper
                {
                    WatchTeeNodeConnection = watchTeeNodeConnection,
                    VisibleItemsAtLeftTree = visibleItemsAtLeftTree,
                    ItemFromLeftTree = visibleItemFromLeftTree,
                    FirstVisibleLeftWatchTreeNodeIndex = firstVisibleLeftWatchTreeNodeIndex,
                    LastVisibleLeftWatchTreeNodeIndex = lastVisibleLeftWatchTreeNodeIndex,
                    VisibleItemsAtRightTree = visibleItemsAtRightTree,
                    ItemFromRightTree = visibleItemFromRightTree,
                    FirstVisibleRightWatchTreeNodeIndex = firstVisibleRightWatchTreeNodeIndex,
                    LastVisibleRightWatchTreeNodeIndex = lastVisibleRightWatchTreeNodeIndex,
                    LeftTreeInSearchMode = leftWatchTree.IsInSearchMode,
                    RightTreeInSearchMode = rightWatchTree.IsInSearchMode,
                    ConnectorAggregator = connectorAggregator
                };

                // Only when a visible container lacks a TreeNode data context, or a row is hidden,
                // and a tree is in search mode do the search-mode rules apply; otherwise control
                // falls through to the normal cases below.
                if ((leftTreeNode == null || rightTreeNode == null))
                {
                    if (leftWatchTree.IsInSearchMode || rightWatchTree.IsInSearchMode)
                    {
                        AddConnectionInCaseOfSearchMode(connectionParameterHelper);
                        continue;
                    }
                }

                // The left row is hidden, and the right row is surely visible because the
                // both-null case was skipped above; the line runs from the top or bottom edge of
                // the left side.
                if (visibleItemFromLeftTree == null)
                {
                    AddConnectionWhenSourceNodeIsNotVisible(watchTeeNodeConnection, visibleItemsAtLeftTree,
                        visibleItemFromRightTree, watchTeeNodeConnection.LeftNodeIndex,
                        firstVisibleLeftWatchTreeNodeIndex, lastVisibleLeftWatchTreeNodeIndex, connectorAggregator);
                    continue;
                }

                // The right row is hidden and the left row is visible; the line runs to the top or
                // bottom edge of the right side.
                if (visibleItemFromRightTree == null)
                {
                    AddConnectionWhenDestinationNodeIsNotVisible(watchTeeNodeConnection, visibleItemsAtRightTree,
                        visibleItemFromLeftTree, watchTeeNodeConnection.RightNodeIndex,
                        firstVisibleRightWatchTreeNodeIndex, lastVisibleRightWatchTreeNodeIndex, connectorAggregator);
                    continue;
                }

                //Visible both sides
                AddConnectionsByVisibleItems(visibleItemFromLeftTree, visibleItemFromRightTree,
                    watchTeeNodeConnection.Selected, watchTeeNodeConnection.Highlighted, connectorAggregator);
            }

            // Giving the ItemsControl the newly built collection replaces all connectors at once.
            _itemsControl.ItemsSource = connectorAggregator.ConnectorItems;
        }

        /// <summary>
        /// Chooses a handler from the two search-mode flags; the caller only comes here when at
        /// least one of them is set.
        /// </summary>
        private void AddConnectionInCaseOfSearchMode(AddConnectionParameterHelper connectionParameterHelper)
        {
            if (connectionParameterHelper.LeftTreeInSearchMode && connectionParameterHelper.RightTreeInSearchMode)
            {
                AddConnectionWhenBothTreeInSearchMode(connectionParameterHelper);
                return;
            }

            if (connectionParameterHelper.LeftTreeInSearchMode && !connectionParameterHelper.RightTreeInSearchMode)
            {
                AddConnectionWhenOnlyLeftTreeInSearchMode(connectionParameterHelper);
                return;
            }

            if (!connectionParameterHelper.LeftTreeInSearchMode && connectionParameterHelper.RightTreeInSearchMode)
            {
                AddConnectionWhenOnlyRightTreeInSearchMode(connectionParameterHelper);
            }
        }

        /// <summary>
        /// When both trees are searching, a connection is drawn only if both of its rows are
        /// visible; no edge stubs are produced.
        /// </summary>
        private void AddConnectionWhenBothTreeInSearchMode(AddConnectionParameterHelper connectionParameterHelper)
        {
            if (connectionParameterHelper.ItemFromLeftTree == null || connectionParameterHelper.ItemFromRightTree == null)
            {
                return;
            }

            AddConnectionsByVisibleItems(connectionParameterHelper.ItemFromLeftTree,
                connectionParameterHelper.ItemFromRightTree,
                connectionParameterHelper.WatchTeeNodeConnection.Selected,
                connectionParameterHelper.WatchTeeNodeConnection.Highlighted, connectionParameterHelper.ConnectorAggregator);
        }

        /// <summary>
        /// The left row is required; a hidden right row gives a stub toward the right tree's top or
        /// bottom edge, otherwise a full line is drawn.
        /// </summary>
        private void AddConnectionWhenOnlyLeftTreeInSearchMode(AddConnectionParameterHelper connectionParameterHelper)
        {
            if (connectionParameterHelper.ItemFromLeftTree == null)
            {
                return;
            }

            if (connectionParameterHelper.ItemFromRightTree == null)
            {
                AddConnectionWhenDestinationNodeIsNotVisible(connectionParameterHelper.WatchTeeNodeConnection, 
                    connectionParameterHelper.VisibleItemsAtRightTree,
                    connectionParameterHelper.ItemFromLeftTree, connectionParameterHelper.WatchTeeNodeConnection.RightNodeIndex,
                    connectionParameterHelper.FirstVisibleRightWatchTreeNodeIndex, connectionParameterHelper.LastVisibleRightWatchTreeNodeIndex, connectionParameterHelper.ConnectorAggregator);
                return;
            }

            AddConnectionsByVisibleItems(connectionParameterHelper.ItemFromLeftTree,
                connectionParameterHelper.ItemFromRightTree,
                connectionParameterHelper.WatchTeeNodeConnection.Selected,
                connectionParameterHelper.WatchTeeNodeConnection.Highlighted, connectionParameterHelper.ConnectorAggregator);
        }

        /// <summary>
        /// The right row is required; a hidden left row gives a stub from the left tree's top or
        /// bottom edge, otherwise a full line is drawn.
        /// </summary>
        private void AddConnectionWhenOnlyRightTreeInSearchMode(AddConnectionParameterHelper connectionParameterHelper)
        {
            if (connectionParameterHelper.ItemFromRightTree == null)
            {
                return;
            }

            if (connectionParameterHelper.ItemFromLeftTree == null)
            {
                AddConnectionWhenSourceNodeIsNotVisible(connectionParameterHelper.WatchTeeNodeConnection, 
                    connectionParameterHelper.VisibleItemsAtLeftTree, connectionParameterHelper.ItemFromRightTree, 
                    connectionParameterHelper.WatchTeeNodeConnection.LeftNodeIndex,
                    connectionParameterHelper.FirstVisibleLeftWatchTreeNodeIndex, 
                    connectionParameterHelper.LastVisibleLeftWatchTreeNodeIndex, 
                    connectionParameterHelper.ConnectorAggregator);
                return;
            }

            AddConnectionsByVisibleItems(connectionParameterHelper.ItemFromLeftTree,
                connectionParameterHelper.ItemFromRightTree,
                connectionParameterHelper.WatchTeeNodeConnection.Selected,
                connectionParameterHelper.WatchTeeNodeConnection.Highlighted, 
                connectionParameterHelper.ConnectorAggregator);
        }

        /// <summary>
        /// Reads the IndexWithinRoot of the first visible row, and is used for both trees despite
        /// its parameter name; the array must not be empty, because First throws on an empty array.
        /// </summary>
        private static bool GetFirstVisibleWatchTreeNodeIndexWithinParent(TreeListItem[] visibleItemsAtLeftTree,
            out int firstWatchTreeNodeIndexWithinParent)
        {
            var firstTreeNode = visibleItemsAtLeftTree.First().DataContext as TreeNode;
            var firstExpressionTreeNode = firstTreeNode?.Tag as ExpressionTreeNode;
            if (firstExpressionTreeNode == null)
            {
                // Reports failure by returning true, the opposite of the usual Try pattern, with
                // -1 as the index.
                firstWatchTreeNodeIndexWithinParent = -1;
                return true;
            }
            firstWatchTreeNodeIndexWithinParent = firstExpressionTreeNode.IndexWithinRoot;
            return false;
        }

        /// <summary>
        /// Reads the IndexWithinRoot of the last visible row in the same way; returns true with -1
        /// when that row carries no ExpressionTreeNode.
        /// </summary>
        private static bool GetLastWatchTreeNodeIndexWithinParent(TreeListItem[] visibleItemsAtLeftTree,
            out int lastWatchTreeNodeIndexWithinParent)
        {
            var lastTreeNode = visibleItemsAtLeftTree.Last().DataContext as TreeNode;
            var lastExpressionTreeNode = lastTreeNode?.Tag as ExpressionTreeNode;
            if (lastExpressionTreeNode == null)
            {
                lastWatchTreeNodeIndexWithinParent = -1;
                return true;
            }
            lastWatchTreeNodeIndexWithinParent = lastExpressionTreeNode.IndexWithinRoot;
            return false;
        }

        /// <summary>
        /// Dictionary.Add throws if two visible containers carry ExpressionTreeNode tags that are
        /// equal, so each node must have at most one realized row.
        /// </summary>
        private static Dictionary<ExpressionTreeNode, TreeListItem>
            MapExistingExpressionTreeNodesToTreeListItemForRightTree(TreeListItem[] visibleItemsAtRightTree)
        {
            var existingExpressionTreeNodes = new Dictionary<ExpressionTreeNode, TreeListItem>();

            foreach (TreeListItem treeListItem in visibleItemsAtRightTree)
            {
                var rightVisibleTreeNode = treeListItem.DataContext as TreeNode;

                if (rightVisibleTreeNode != null)
                {
                    var expressionTreeNode = rightVisibleTreeNode.Tag as ExpressionTreeNode;
                    if (expressionTreeNode != null)
                    {
                        existingExpressionTreeNodes.Add(expressionTreeNode, treeListItem);
                    }
                }
            }
            return existingExpressionTreeNodes;
        }

        /// <summary>
        /// Same mapping as for the right tree; rows without a TreeNode or without an
        /// ExpressionTreeNode tag are left out.
        /// </summary>
        private static Dictionary<ExpressionTreeNode, TreeListItem>
            MapExistingExpressionTreeNodesToTreeListItemForLeftTree(TreeListItem[] visibleItemsAtLeftTree)
        {
            var existingExpressionTreeNodes = new Dictionary<ExpressionTreeNode, TreeListItem>();

            foreach (TreeListItem treeListItem in visibleItemsAtLeftTree)
            {
                var leftVisibleTreeNode = treeListItem.DataContext as TreeNode;

                if (leftVisibleTreeNode != null)
                {
                    var expressionTreeNode = leftVisibleTreeNode.Tag as ExpressionTreeNode;
                    if (expressionTreeNode != null)
                    {
                        existingExpressionTreeNodes.Add(expressionTreeNode, treeListItem);
                    }
                }
            }
            return existingExpressionTreeNodes;
        }

        /// <summary>
        /// Draws a line from the left edge of the viewport to a visible right row when the left
        /// node is scrolled away, picking the top or the bottom edge by how far the node's index is
        /// from the first and last visible indexes.
        /// </summary>
        private void AddConnectionWhenSourceNodeIsNotVisible(WatchTreeNodesConnection watchTeeNodeConnection, 
            TreeListItem[] visibleItemsAtLeftTree, TreeListItem itemFromRightTree, int expressionTreeNodeIndex, 
            int firstWatchTreeNodeIndexWithinParent, int lastWatchTreeNodeIndexWithinParent, ConnectedItemAggregator connectorAggregator)
        {
            //Dont process if its  not an expression node
            if (!(watchTeeNodeConnection.LeftNode is ExpressionTreeNode))
            {
                return;
            }

            int currentWatchTeeNodeConnectionIndex = expressionTreeNodeIndex;

            // With first visible index 10 and last 30, a hidden node at index 4 gives 6 from the
            // top and 26 from the end, so it goes to the top; a node at index 20 gives 10 each, a
            // tie, and goes to the bottom.
            int indexOffsetFromTop = Math.Abs(firstWatchTreeNodeIndexWithinParent - currentWatchTeeNodeConnectionIndex);
            int indexOffsetFromEnd = Math.Abs(lastWatchTreeNodeIndexWithinParent - currentWatchTeeNodeConnectionIndex);

            if (indexOffsetFromTop < indexOffsetFromEnd)
            {
                Point leftItemStart =
                    GetLeftPointByTreeListItem(visibleItemsAtLeftTree.First());

                // Moving the point above the first row makes the line slope upward toward the
                // hidden node; AddConnection later clamps it to Y=0.
                var leftItemStartWithOffset = new Point(leftItemStart.X, leftItemStart.Y - OffsetIncaseNodeIsNotVisible);

                Point rightItemStart = GetRightPointByTreeListItem(itemFromRightTree);

                AddConnectionsByPosition(leftItemStartWithOffset, rightItemStart, watchTeeNodeConnection.Selected,
                    watchTeeNodeConnection.Highlighted, connectorAggregator);
                return;
            }

            Point leftItemEnd =
                GetLeftPointByTreeListItem(visibleItemsAtLeftTree.Last());

            // Moving the point below the last row makes the line slope downward; if it passes the
            // canvas height it is clamped there and marked as not visible.
            var leftItemEndWithOffset = new Point(leftItemEnd.X, leftItemEnd.Y + OffsetIncaseNodeIsNotVisible);

            Point rightItem = GetRightPointByTreeListItem(itemFromRightTree);
            AddConnectionsByPosition(leftItemEndWithOffset, rightItem, watchTeeNodeConnection.Selected,
                watchTeeNodeConnection.Highlighted, connectorAggregator);
        }

        /// <summary>
        /// Mirror of AddConnectionWhenSourceNodeIsNotVisible: the left row is visible, and the
        /// right end is anchored above the first or below the last visible right row.
        /// </summary>
        private void AddConnectionWhenDestinationNodeIsNotVisible(WatchTreeNodesConnection watchTeeNodeConnection,
            TreeListItem[] visibleItemsAtRightTree, TreeListItem itemFromLeftTree, int expressionTreeNodeIndex,
            int firstWatchTreeNodeIndexWithinParent, int lastWatchTreeNodeIndexWithinParent, ConnectedItemAggregator connectorAggregator)
        {
            //Dont process if its  not an expression node
            if (!(watchTeeNodeConnection.RightNode is ExpressionTreeNode))
            {
                return;
            }

            int currentWatchTeeNodeConnectionIndex = expressionTreeNodeIndex;

            int indexOffsetFromTop = Math.Abs(firstWatchTreeNodeIndexWithinParent - currentWatchTeeNodeConnectionIndex);
            int indexOffsetFromEnd = Math.Abs(lastWatchTreeNodeIndexWithinParent - currentWatchTeeNodeConnectionIndex);

            // A strict less-than sends ties to the bottom edge, the same as on the source side.
            if (indexOffsetFromTop < indexOffsetFromEnd)
            {
                Point leftItemStart = GetLeftPointByTreeListItem(itemFromLeftTree);
                
                Point rightItemStart =
                    GetRightPointByTreeListItem(visibleItemsAtRightTree.First());

                var rightItemStartWithOffset = new Point(rightItemStart.X, rightItemStart.Y - OffsetIncaseNodeIsNotVisible);

                AddConnectionsByPosition(leftItemStart, rightItemStartWithOffset, watchTeeNodeConnection.Selected,
                    watchTeeNodeConnection.Highlighted, connectorAggregator);
                return;
            }

            Point leftItem = GetLeftPointByTreeListItem(itemFromLeftTree);

            Point rightItemEnd =
                GetRightPointByTreeListItem(visibleItemsAtRightTree.Last());
            var rightItemEndWithOffset = new Point(rightItemEnd.X, rightItemEnd.Y + OffsetIncaseNodeIsNotVisible);
            AddConnectionsByPosition(leftItem, rightItemEndWithOffset, watchTeeNodeConnection.Selected,
                watchTeeNodeConnection.Highlighted, connectorAggregator);
        }

        /// <summary>
        /// Returns null both when the connection's LeftNode is not an ExpressionTreeNode and when
        /// that node has no visible row; TryGetValue leaves the out value null on a miss.
        /// </summary>
        private static TreeListItem GetVisibleItemFromLeftTree(
            Dictionary<ExpressionTreeNode, TreeListItem> existingExpressionTreeNodes,
            WatchTreeNodesConnection watchTeeNodeConnection)
        {
            var leftTreeConnectionNode = watchTeeNodeConnection.LeftNode as ExpressionTreeNode;
            if (leftTreeConnectionNode == null)
            {
                return null;
            }

            TreeListItem visibleItemFromLeftTree = null;
            existingExpressionTreeNodes.TryGetValue(leftTreeConnectionNode, out visibleItemFromLeftTree);
            return visibleItemFromLeftTree;
        }

        /// <summary>
        /// Same lookup for RightNode against the right tree's visible rows.
        /// </summary>
        private static TreeListItem GetVisibleItemFromRightTree(
            Dictionary<ExpressionTreeNode, TreeListItem> existingExpressionTreeNodes,
            WatchTreeNodesConnection watchTeeNodeConnection)
        {
            var rightTreeConnectionNode = watchTeeNodeConnection.RightNode as ExpressionTreeNode;
            if (rightTreeConnectionNode == null)
            {
                return null;
            }

            TreeListItem visibleItemFromRightTree = null;
            existingExpressionTreeNodes.TryGetValue(rightTreeConnectionNode, out visibleItemFromRightTree);
            return visibleItemFromRightTree;
        }

        /// <summary>
        /// Both rows are visible: the line runs from the row center at the left edge to the row
        /// center at the right edge of this control.
        /// </summary>
        private void AddConnectionsByVisibleItems(TreeListItem itemFromLeftTree, TreeListItem itemFromRightTree,
            bool selected, bool highlighted, ConnectedItemAggregator connectorAggregator)
        {
            Point leftItemStart = GetLeftPointByTreeListItem(itemFromLeftTree);
            Point rightItemStart = GetRightPointByTreeListItem(itemFromRightTree);
            AddConnectionsByPosition(leftItemStart, rightItemStart, selected, highlighted, connectorAggregator);
        }

        //Start is the Left 
        //end is the right..
        private void AddConnectionsByPosition(Point startPoint, Point endPoint, bool selected, bool highlighted, ConnectedItemAggregator connectorAggregator)
        {
            // Drops lines that cannot touch the canvas: those that cross it entirely, from above
            // the top to below the bottom or the other way, and those with both ends above or both
            // below; with height 300, start -60 and end 350 is dropped, while start -60 and end
            // 120 is kept.
            double canvasHight = _connectorCanvas.ActualHeight;
            if (startPoint.Y < 0 && canvasHight < endPoint.Y)
            {
                return;
            }

            if (endPoint.Y < 0 && canvasHight < startPoint.Y)
            {
                return;
            }

            if (startPoint.Y < 0 && endPoint.Y < 0)
            {
                return;
            }

            if (canvasHight < startPoint.Y && canvasHight < endPoint.Y)
            {
                return;
            }

            AddConnection(startPoint, endPoint, canvasHight, selected, highlighted, connectorAggregator);
        }

        private Point GetRightPointByTreeListItem(TreeListItem itemFromRightTree)
        {
            // X is one unit inside this control's right edge; Y is the row's top relative to the
            // right TreeList plus half the row height plus 2, so a row at 40 with height 20 gives
            // Y=52, used directly as a canvas coordinate.
            return new Point(ActualWidth,
                itemFromRightTree.TransformToAncestor(_rightTreeList).Transform(new Point(0, 0)).Y) +
                   new Vector(-1, itemFromRightTree.ActualHeight/2 + 2);
        }

        private Point GetLeftPointByTreeListItem(TreeListItem itemFromLeftTree)
        {
            // X is one unit in from the left edge; Y is worked out the same way as on the right
            // side, but relative to the left TreeList.
            return new Point(0,
                itemFromLeftTree.TransformToAncestor(_leftTreeList).Transform(new Point(0, 0)).Y) +
                   new Vector(1, itemFromLeftTree.ActualHeight/2 + 2);
        }

        /// <summary>
        /// At most one end is outside the canvas here, because the caller rejected the rest; that
        /// end is clamped to 0 or to the canvas height and flagged as not visible, so start -60,
        /// end 120 with height 300 becomes start (x, 0) with isStartNodeVisible false.
        /// </summary>
        private void AddConnection(Point startPoint, Point endPoint, double canvasHight, bool selected, 
            bool highlighted, ConnectedItemAggregator connectorAggregator)
        {
            if (startPoint.Y >= 0 && endPoint.Y >= 0 && startPoint.Y <= canvasHight && endPoint.Y <= canvasHight)
            {
                var connectorItem = new ConnectorItem(startPoint, endPoint, selected, highlighted);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }

            if (startPoint.Y < 0)
            {
                var connectorItem = new ConnectorItem(new Point(startPoint.X, 0), endPoint, selected, highlighted, isStartNodeVisible: false);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }

            if (endPoint.Y < 0)
            {
                var connectorItem = new ConnectorItem(startPoint, new Point(endPoint.X, 0), selected, highlighted, isEndNodeVisible: false);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }

            if (canvasHight < startPoint.Y)
            {
                var connectorItem = new ConnectorItem(new Point(startPoint.X, canvasHight), endPoint, selected, highlighted, isStartNodeVisible: false);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }

            if (canvasHight < endPoint.Y)
            {
                var connectorItem = new ConnectorItem(startPoint, new Point(endPoint.X, canvasHight), selected, highlighted, isEndNodeVisible: false);
                connectorAggregator.TryAddConnector(connectorItem);
                return;
            }
        }

        private static TreeListItem[] GetVisibleTreeItemsContainersWithoutRoot(TreeList treeList)
        {
            if (treeList == null)
            {
                return new TreeListItem[0];
            }
            // The containers come from the first VirtualizingStackPanel under the TreeList, in
            // panel order; only rows whose TreeNode tag is an ExpressionTreeNode are kept, so the
            // First and Last rows used later always have one.
            VirtualizingStackPanel virtualizingStackPanel = treeList.FindFirstChild<VirtualizingStackPanel>();
            if (virtualizingStackPanel == null)
            {
                return new TreeListItem[0];
            }
            return virtualizingStackPanel.Children.OfType<TreeListItem>().Where(i =>
            {
                var treeNode = i.DataContext as TreeNode;
                var tag = treeNode?.Tag as ExpressionTreeNode;
                return tag != null;
            }).ToArray();
        }

        /// <summary>
        /// Thin wrapper over the FindVisualChildren extension; callers take only the first element,
        /// or null when the list is empty.
        /// </summary>
        private static List<T> FindDescendent<T>(DependencyObject element) where T : DependencyObject
        {
            return element.FindVisualChildren<T>(true);
        }

        #region Nested Items.

        /// <summary>
        /// Collects the connectors for one redraw and drops any whose start and end points repeat
        /// an earlier one; selected or highlighted connectors and plain ones are tracked in
        /// separate sets, so a plain and a highlighted line on the same points are both kept.
        /// </summary>
        private class ConnectedItemAggregator
        {
            private readonly HashSet<Tuple<Point, Point>> _existingSourceAndDestinationPositionHashSetForHiglighted =
                new HashSet<Tuple<Point, Point>>();

            private readonly HashSet<Tuple<Point, Point>> _existingSourceAndDestinationPositionHashSet =
                new HashSet<Tuple<Point, Point>>();

            private readonly ObservableCollection<ConnectorItem> _connectorItems =
                new ObservableCollection<ConnectorItem>();

            public ObservableCollection<ConnectorItem> ConnectorItems => _connectorItems;

            /// <summary>
            /// Returns true only when the connector was added; a connector that counts as selected
            /// or highlighted is checked only against the highlighted set.
            /// </summary>
            public bool TryAddConnector(ConnectorItem connectorItem)
            {
                if (connectorItem.Highlighted || connectorItem.Selected)
                {
                    if (TryAddingConnectorToSet(_existingSourceAndDestinationPositionHashSetForHiglighted, connectorItem))
                    {
                        _connectorItems.Add(connectorItem);
                        return true;
                    }
                }
                else
                {
                    if (TryAddingConnectorToSet(_existingSourceAndDestinationPositionHashSet, connectorItem))
                    {
                        _connectorItems.Add(connectorItem);
                        return true;
                    }
                }
                return false;
            }

            private bool TryAddingConnectorToSet(HashSet<Tuple<Point, Point>> hashSet, ConnectorItem connectorItem)
            {
                // Tuple equality compares the two Points by value, so connectors with the same
                // coordinates count as duplicates even when they come from different connections.
                var sourceAndDestinationPosition = Tuple.Create(connectorItem.Start, connectorItem.End);
                if (!hashSet.Contains(sourceAndDestinationPosition))
                {
                    return hashSet.Add(sourceAndDestinationPosition);
                }
                return false;
            }
        }

        /// <summary>
        /// Plain data holder built once for each connection in UpdateViewInternal; it carries the
        /// rows, edge indexes, search flags and aggregator that the search-mode handlers pass on to
        /// the drawing methods.
        /// </summary>
        private class AddConnectionParameterHelper
        {
            public WatchTreeNodesConnection WatchTeeNodeConnection;
            public TreeListItem[] VisibleItemsAtLeftTree;
            public TreeListItem ItemFromLeftTree;
            public int FirstVisibleLeftWatchTreeNodeIndex;
            public int LastVisibleLeftWatchTreeNodeIndex;
            public TreeListItem[] VisibleItemsAtRightTree;
            public TreeListItem ItemFromRightTree;
            public int FirstVisibleRightWatchTreeNodeIndex;
            public int LastVisibleRightWatchTreeNodeIndex;
            public bool LeftTreeInSearchMode;
            public bool RightTreeInSearchMode;
            public ConnectedItemAggregator ConnectorAggregator;
        }

        #endregion Nested Items.
    }
}
