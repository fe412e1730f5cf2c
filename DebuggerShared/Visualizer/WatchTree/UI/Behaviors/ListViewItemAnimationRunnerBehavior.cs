/*
 * Turns a click on a watch row's star button into a vertical slide of that row to the place it
 * will move to, and only then flips the row's starred state. The mouse-down handler reads the
 * clicked row's container index and picks a target row: the first visible non-starred sibling when
 * starring, or the visible sibling above a matching hidden sibling when unstarring. One storyboard
 * moves the clicked row by the distance between the two rows, while a second one shifts the rows
 * in between by one row height the opposite way. When the clicked row's storyboard completes,
 * IsStarred is toggled. Two flags are kept as attached properties on the TreeList, so every row's
 * behavior in the same tree reads the same busy and ready state. An expanded clicked node is
 * collapsed first, and the whole sequence runs again after the containers are regenerated and laid
 * out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aga.Controls.Tree;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.UI.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interactivity;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace DebuggerShared.Visualizer.WatchTree.UI.Behaviors
{
    public class ListViewItemAnimationRunnerBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// Stored on the TreeList rather than on the row, so while any row is animating, clicks on
        /// every other row's star are swallowed. The getter is public so other code can read the
        /// flag from the tree.
        /// </summary>
        public static readonly DependencyProperty IsAnimationRunningProperty = DependencyProperty.RegisterAttached(
                nameof(IsAnimationRunning),
                typeof(bool),
                typeof(ListViewItemAnimationRunnerBehavior),
                new PropertyMetadata(false));

        /// <summary>
        /// Set to true once OnAttached finds the enclosing TreeList. Until then the mouse-down
        /// handler ignores clicks.
        /// </summary>
        public static readonly DependencyProperty IsTreeListInitializedProperty = DependencyProperty.RegisterAttached(
            nameof(IsTreeListInitialized),
            typeof(bool),
            typeof(ListViewItemAnimationRunnerBehavior),
            new PropertyMetadata(false));

        /// <summary>
        /// Saved before the clicked row is raised to int.MaxValue so that it draws over the rows it
        /// passes. AfterAllAnimationsComplited puts it back.
        /// </summary>
        private int _originalZIndex;
        private TreeList _treeList;
        /// <summary>
        /// The clicked row's position in the TreeList's flat item list. It is the source index of
        /// the animation and is kept so the container can be fetched again after a collapse
        /// regenerates the containers.
        /// </summary>
        private int _clickedItemsIndex;
        /// <summary>
        /// True from the moment an expanded clicked node is collapsed until the layout pass that
        /// follows. While it is true, a null target does not toggle the star.
        /// </summary>
        private bool _isWaitingToCollapseExpandedClickedNode;

        // Make sure only starring or unstarring are performed at any given time. Not both of them
        private bool IsAnimationRunning
        {
            // Reads false while no TreeList has been found, so the handler is not blocked before
            // initialization.
            get => _treeList != null && GetIsAnimationRunning(_treeList);
            set
            {
                if (_treeList != null)
                {
                    SetIsAnimationRunning(_treeList, value);
                }
            }
        }

        private static void SetIsAnimationRunning(DependencyObject element, bool value)
        {
            element.SetValue(IsAnimationRunningProperty, value);
        }

        public static bool GetIsAnimationRunning(DependencyObject element)
        {
            return (bool)element.GetValue(IsAnimationRunningProperty);
        }

        private static void SetIsTreeListInitialized(DependencyObject element, bool value)
        {
            element.SetValue(IsTreeListInitializedProperty, value);
        }

        private static bool GetIsTreeListInitialized(DependencyObject element)
        {
            return (bool)element.GetValue(IsTreeListInitializedProperty);
        }

        private bool IsTreeListInitialized
        {
            get => _treeList != null && GetIsTreeListInitialized(_treeList);
            set
            {
                if (_treeList != null)
                {
                    SetIsTreeListInitialized(_treeList, value);
                }
            }
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            // The star button is found by walking up the parents. If the associated element is not
            // inside a ToggleButton, the behavior never subscribes, and OnDetaching makes the same
            // lookup to unsubscribe.
            ToggleButton starButton = AssociatedObject.TryFindParent<ToggleButton>();
            if (starButton == null)
            {
                return;
            }

            starButton.PreviewMouseDown += PreviewMouseDownHandler;
            _treeList = AssociatedObject.TryFindParent<TreeList>();
            if (_treeList != null)
            {
                // The flag is written to the TreeList, so rows attached later in the same tree
                // also read it as initialized.
                IsTreeListInitialized = true;
            }
        }

        private void PreviewMouseDownHandler(object sender, MouseButtonEventArgs routedEventArgs)
        {
            try
            {
                // Marked handled before anything else, so the button's own mouse handling does not
                // run even when the click is ignored. The star changes only through
                // StarListViewItemAfterAnimationDone.
                routedEventArgs.Handled = true;
                if (IsAnimationRunning || !IsTreeListInitialized)
                {
                    return;
                }

                TreeListItem clickedItem = AssociatedObject.TryFindParent<TreeListItem>();
                if (clickedItem == null)
                {
                    return;
                }

                // Taken again from the clicked row's own parents, so the index below is read from
                // the tree that holds this container.
                _treeList = clickedItem.TryFindParent<TreeList>();

                if (_treeList == null)
                {
                    return;
                }

                // The index among the generated containers. It is -1 if the generator does not
                // know the container.
                _clickedItemsIndex = _treeList.ItemContainerGenerator.IndexFromContainer(clickedItem);

                PerformStarringWithOrWithoutAnimations(clickedItem);
            }
            catch (Exception ex)
            {
                // Any failure during starring is only logged, and nothing is shown to the user.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error while starring", ex);
            }
        }

        private void PerformStarringWithOrWithoutAnimations(TreeListItem treeListItem)
        {
            TreeListItem clickedItem = treeListItem;
            // GetTargetItem can also collapse an expanded clicked node and return null. In that
            // case this method is called again from ListViewOnLayoutUpdated.
            TreeListItem targetItem = GetTargetItem(clickedItem);
            if (targetItem == null)
            {
                // A null target for any other reason (a tag that is not an expression node, or no
                // target node) toggles the star at once, with no animation.
                if (!_isWaitingToCollapseExpandedClickedNode)
                {
                    StarListViewItemAfterAnimationDone(clickedItem);
                    IsAnimationRunning = false;
                }

                return;
            }

            int sourceIndex = _clickedItemsIndex;
            int targetIndex = _treeList.ItemContainerGenerator.IndexFromContainer(targetItem);

            // Equal indices mean the row already stands where it would land, so the star is
            // toggled without moving anything.
            if (targetIndex != sourceIndex)
            {
                PerformStarringWithAnimation(clickedItem, targetItem, sourceIndex, targetIndex);
            }
            else
            {
                StarListViewItemAfterAnimationDone(clickedItem);
            }
        }

        private void PerformStarringWithAnimation(TreeListItem clickedItem, TreeListItem targetItem, int sourceIndex, int targetIndex)
        {
            _originalZIndex = Panel.GetZIndex(clickedItem);
            Panel.SetZIndex(clickedItem, int.MaxValue);
            // The theme's mouse-over brush keeps the moving row highlighted while it slides.
            Brush backgroundMousOverUnfocusedBrush = (Brush)Application.Current.Resources[ThemeResourcesList.ListItemBackgroundMouseOverBrushKey];
            clickedItem.Background = backgroundMousOverUnfocusedBrush;

            // For example, a move from row 2 to row 6 spans 4 rows and takes 0.1 s.
            TimeSpan duration = GedDuration(sourceIndex, targetIndex);
            // These are factories because each animated element needs its own DoubleAnimation
            // instance, which StartTranslateTransformAnimationStoryboard creates per target.
            Func<DoubleAnimation> clickedItemAnimation = CreateClickedItemAnimation(clickedItem, targetItem, duration);
            Func<DoubleAnimation> rangeAnimation = CreateRangeAnimation(clickedItem, _treeList, duration, sourceIndex, targetIndex);
            ListViewItem[] rangeAnimationItems = GetRangeAnimationItems(_treeList, sourceIndex, targetIndex);

            // Set before the storyboards start, so a click that arrives during the slide returns
            // early.
            IsAnimationRunning = true;

            // Only the clicked row's completion ends the run. The range storyboard gets an empty
            // handler and runs for the same duration.
            StartTranslateTransformAnimationStoryboard(clickedItemAnimation,
                (_, __) => { AfterAllAnimationsComplited(clickedItem); }, clickedItem);

            StartTranslateTransformAnimationStoryboard(rangeAnimation, (a, b) => { }, rangeAnimationItems);
        }

        private ListViewItem[] GetRangeAnimationItems(TreeList listView, int sourceIndex, int targetIndex)
        {
            // Selects the rows between source and target, excluding the source and including the
            // target. From 2 to 5 this is Range(3, 3), giving rows 3, 4 and 5; from 5 to 2 it is
            // Range(2, 3), giving rows 2, 3 and 4. Indexes without a container and rows that are
            // not visible are dropped.
            return
                Enumerable
                    .Range(targetIndex > sourceIndex ? sourceIndex + 1 : targetIndex, Math.Abs(targetIndex - sourceIndex))
                    .Select(elementIndex => listView.ItemContainerGenerator.ContainerFromIndex(elementIndex))
                    .OfType<ListViewItem>()
                    .Where(item => item.IsVisible).ToArray();
        }

        private Func<DoubleAnimation> CreateRangeAnimation(TreeListItem clickedItem, TreeList listView, TimeSpan duration, int sourceIndex, int targetIndex)
        {
            // Every row in the range moves by the clicked row's height, upward when the clicked
            // row moves down. With a height of 20 and a move from 2 to 5, rows 3 to 5 each go from
            // 0 to -20. FillBehavior.Stop returns them to their place when the animation ends.
            Rect rec = GetBoundsInParentCoordinateSpace(clickedItem, listView);
            return () => new DoubleAnimation
            {
                From = 0,
                To = rec.Height * (targetIndex > sourceIndex ? -1 : 1),
                Duration = new Duration(duration),
                FillBehavior = FillBehavior.Stop
            };
        }

        private Func<DoubleAnimation> CreateClickedItemAnimation(TreeListItem clickedItem, TreeListItem targetItem, TimeSpan duration)
        {
            // Measured once, when the animation is created. Because the default FillBehavior holds
            // the end value, the row stays at this offset until the data change moves it.
            double dist = GetAnimationTargetDistance(_treeList, clickedItem, targetItem);

            return () => new DoubleAnimation
            {
                From = 0,
                To = dist,
                Duration = new Duration(duration)
            };
        }

        private TimeSpan GedDuration(int sourceIndex, int targetIndex)
        {
            var numberOfItems = Math.Abs(targetIndex - sourceIndex);
            // A move of 0 or 1 rows still lasts one step of 0.025 s; 8 rows take 0.2 s.
            double effectiveNumberOfItems = numberOfItems < 2 ? 1 : numberOfItems;
            return TimeSpan.FromSeconds(0.025 * effectiveNumberOfItems);
        }

        private void AfterAllAnimationsComplited(TreeListItem clickedItem)
        {
            // The z-order is restored and the busy flag cleared before the star is toggled, so the
            // reordered row is not left on top.
            Panel.SetZIndex(clickedItem, _originalZIndex);
            clickedItem.ClearValue(Control.BackgroundProperty);
            IsAnimationRunning = false;
            StarListViewItemAfterAnimationDone(clickedItem);
        }

        private void StartTranslateTransformAnimationStoryboard(Func<DoubleAnimation> getAnimation,
            EventHandler storyboardCompletedHandler, params FrameworkElement[] animationTargetElements)
        {
            Storyboard storyboard = new Storyboard();
            TranslateTransform translateTransform = new TranslateTransform();

            foreach (var animationTargetElement in animationTargetElements)
            {
                // Each target's RenderTransform is replaced so that the property path below
                // resolves to a TranslateTransform.
                animationTargetElement.RenderTransform = translateTransform;
                DoubleAnimation verticalTranslationAnimation = getAnimation();
                Storyboard.SetTarget(verticalTranslationAnimation, animationTargetElement);
                Storyboard.SetTargetProperty(verticalTranslationAnimation,
                    new PropertyPath("(UIElement.RenderTransform).(TranslateTransform.Y)"));
                storyboard.Children.Add(verticalTranslationAnimation);
            }

            // Completed fires once every child animation in the storyboard has finished.
            storyboard.Completed += storyboardCompletedHandler;

            storyboard.Begin();
        }

        private TreeListItem GetTargetItem(TreeListItem clickedItem)
        {
            // Rows whose node tag is not an ExpressionTreeNode get no target, so they are toggled
            // without animation.
            ExpressionTreeNode etn = clickedItem.Node.Tag as ExpressionTreeNode;
            if (etn == null)
            {
                return null;
            }

            // -1 means either that there is no target, or that a collapse was started and the
            // starring will resume later.
            int animationTargetIndex = GetAnimationTargetIndex(_clickedItemsIndex, etn);

            if (animationTargetIndex == -1)
            {
                return null;
            }

            return (TreeListItem)_treeList.ItemContainerGenerator.ContainerFromIndex(animationTargetIndex);
        }

        private double GetAnimationTargetDistance(ListView parent, TreeListItem sourceItem, TreeListItem targetItem)
        {
            Rect targetBounds = GetBoundsInParentCoordinateSpace(targetItem, parent);
            Rect sourceBounds = GetBoundsInParentCoordinateSpace(sourceItem, parent);

            // A positive value moves the row down. For example, a target bottom at 140 and a
            // source bottom at 60 give 80.
            return targetBounds.BottomLeft.Y - sourceBounds.BottomLeft.Y;
        }

        private int GetAnimationTargetIndex(int currentClickedItemIndex, ExpressionTreeNode etn)
        {
            // The TreeList items are the flattened TreeNodes, so the siblings of the clicked node
            // are taken from its Parent.
            TreeNode currentClickedNode = (TreeNode)_treeList.Items[currentClickedItemIndex];
            TreeNode parent = currentClickedNode.Parent;
            TreeNode animationTargetTreeNode = GetAnimationTargetTreeNode(etn, parent, currentClickedNode);
            if (animationTargetTreeNode == null)
            {
                return -1;
            }

            // Children of an expanded node would sit between the rows being measured. The node is
            // therefore collapsed first, and the work resumes from
            // ItemContainerGeneratorOnStatusChanged once the containers are regenerated.
            if (currentClickedNode.IsExpanded)
            {
                currentClickedNode.IsExpanded = false;
                _isWaitingToCollapseExpandedClickedNode = true;
                _treeList.ItemContainerGenerator.StatusChanged += ItemContainerGeneratorOnStatusChanged;
                return -1;
            }

            // The target node may have no generated container. In that case the target index comes
            // from scanning the visible rows.
            TreeListItem listItem = _treeList.ItemContainerGenerator.ContainerFromItem(animationTargetTreeNode) as TreeListItem;
            if (listItem != null)
            {
                return GetActualAnimationTargetIndex(currentClickedItemIndex, currentClickedNode, listItem);
            }

            return GetVisiblePosition(currentClickedNode);
        }

        private int GetActualAnimationTargetIndex(int currentClickedItemIndex, TreeNode currentClickedNode, TreeListItem listItem)
        {
            // The scanned visible position is computed first as a fallback.
            int animationTargetIndex = GetVisiblePosition(currentClickedNode);
            int originalAnimationTargetIndex =
                _treeList.ItemContainerGenerator.IndexFromContainer(listItem);
            // When the target node is expanded and lies below the clicked row, the row must land
            // after the target's visible descendants. For example, a target at 4 whose last child
            // index is 2 gives 4 + 1 + 2 = 7, and the smaller of that and the scanned position is
            // used.
            if (listItem.Node.IsExpanded && originalAnimationTargetIndex > currentClickedItemIndex)
            {
                int lastChildIndex = GetIndexOfLastChild(listItem.Node);
                originalAnimationTargetIndex = (originalAnimationTargetIndex + 1) + lastChildIndex;
                if (animationTargetIndex >= originalAnimationTargetIndex)
                {
                    animationTargetIndex = originalAnimationTargetIndex;
                }
            }
            else if (originalAnimationTargetIndex > -1)
            {
                animationTargetIndex = originalAnimationTargetIndex;
            }

            return animationTargetIndex;
        }

        private int GetVisiblePosition(TreeNode currentClickedNode)
        {
            int targetTreeIndex = -1;
            ExpressionTreeNode etn = currentClickedNode.Tag as ExpressionTreeNode;

            if (etn == null)
            {
                return targetTreeIndex;
            }

            // A starred node is being unstarred, so the scan moves down (+1). An unstarred node is
            // being starred, so the scan moves up (-1).
            bool isStarred = etn.IsStarred;
            int currentClickedItemIndex = _clickedItemsIndex;

            var clickedItemParentTree = _treeList.Items.Cast<TreeNode>().ToList();
            int addendNum;
            if (isStarred)
            {
                addendNum = 1;
            }
            else
            {
                addendNum = -1;
            }

            // Walks row by row from the clicked index and stops at the first row without a
            // container or at either end of the list. It keeps the last row passed that has height
            // and is not hidden, or returns 0 as soon as a visible row 0 is reached. For example,
            // starring from row 5 with rows 4 to 0 all visible returns 0.
            do
            {
                currentClickedItemIndex += +addendNum;
                if (currentClickedItemIndex < 0 || currentClickedItemIndex >= clickedItemParentTree.Count)
                {
                    break;
                }

                TreeListItem tmpListItem = _treeList.ItemContainerGenerator.ContainerFromItem(clickedItemParentTree[currentClickedItemIndex]) as TreeListItem;
                if (tmpListItem == null)
                {
                    break;
                }

                Rect boundingRect = GetBoundsInParentCoordinateSpace(tmpListItem, _treeList);
                // Rows with zero height take no space on screen, so they are skipped as landing
                // places.
                if (tmpListItem.IsVisible && boundingRect.Height > 0)
                {
                    if (currentClickedItemIndex == 0)
                    {
                        targetTreeIndex = currentClickedItemIndex;
                        break;
                    }

                    ExpressionTreeNode rowNode = tmpListItem.Node.Tag as ExpressionTreeNode;
                    if (rowNode != null && !rowNode.NodeShouldBeInvisible)
                    {
                        targetTreeIndex = currentClickedItemIndex;
                    }
                }

            } while (currentClickedItemIndex > 0 && currentClickedItemIndex < clickedItemParentTree.Count - 1);

            return targetTreeIndex;
        }

        private void ItemContainerGeneratorOnStatusChanged(object sender, EventArgs eventArgs)
        {
            // Only a completed regeneration counts. After it, the code waits for one more layout
            // pass so that the row positions are measured again.
            if (_treeList.ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
            {
                _treeList.ItemContainerGenerator.StatusChanged -= ItemContainerGeneratorOnStatusChanged;
                _treeList.LayoutUpdated += ListViewOnLayoutUpdated;
            }
        }

        private void ListViewOnLayoutUpdated(object sender, EventArgs eventArgs)
        {
            // Unsubscribed first so the resumed starring runs only once per collapse.
            _treeList.LayoutUpdated -= ListViewOnLayoutUpdated;
            // The container is fetched again by the saved index, because the collapse regenerated
            // the containers.
            TreeListItem clickedItem = _treeList.ItemContainerGenerator.ContainerFromIndex(_clickedItemsIndex) as TreeListItem;

            // Cleared before the rerun, so that a null target now toggles the star at once.
            _isWaitingToCollapseExpandedClickedNode = false;

            PerformStarringWithOrWithoutAnimations(clickedItem);
        }

        private int GetIndexOfLastChild(TreeNode node)
        {
            // Adds the list index of the last child that is not hidden to the same value computed
            // for each expanded child that is not hidden. For example, three children with the
            // last visible one at 2 and an expanded middle child returning 1 give 3.
            int lastChildGrandIndex = 0;
            int lastChildIndex = 0;
            var children = node.GetChildren().ToList();
            for (int i =0 ; i < children.Count;i++)
            {
                ExpressionTreeNode child = children[i].Tag as ExpressionTreeNode;
                if (child != null && !child.NodeShouldBeInvisible)
                {
                    lastChildIndex = i;
                    if (children[i].IsExpanded)
                    {
                        lastChildGrandIndex += GetIndexOfLastChild(children[i]);
                    }
                }
            }

            return lastChildIndex + lastChildGrandIndex;
        }

        private TreeNode GetAnimationTargetTreeNode(ExpressionTreeNode etn, TreeNode parent, TreeNode currentClickedNode)
        {
            // Starring targets the first visible, non-starred sibling, which is the top of the
            // unstarred section. Unstarring looks for where the entry returns to.
            if (!etn.IsStarred)
            {
                return GetTopMostVisibleNotStarredNode(parent);
            }

            return GetReturnTargetItem(parent, currentClickedNode);
        }

        private static TreeNode GetTopMostVisibleNotStarredNode(TreeNode parent)
        {
            return parent.GetChildren().FirstOrDefault(IsNodeNotStarredAndVisible);
        }

        private TreeNode GetReturnTargetItem(TreeNode parent, TreeNode currentClickedNode)
        {
            // The clicked node's siblings are searched for a hidden entry with the same display
            // text, which marks the slot the unstarred entry goes back to.
            var currentClickedNodeSiblingTree = parent.GetChildren().ToList();

            ExpressionTreeNode currentClickedExpressionTreeNode = currentClickedNode.Tag as ExpressionTreeNode;
            if (currentClickedExpressionTreeNode == null)
            {
                return null;
            }

            for (int i = 0; i < currentClickedNodeSiblingTree.Count; i++)
            {
                ExpressionTreeNode etn = currentClickedNodeSiblingTree[i].Tag as ExpressionTreeNode;
                if (etn != null
                    && etn.NodeShouldBeInvisible
                    && etn.NodeDisplayText.Equals(currentClickedExpressionTreeNode.NodeDisplayText))
                {
                    // The nearest visible sibling at or above that hidden slot becomes the target.
                    // When no such slot exists, the result is null.
                    return FindUpperVisibleItem(currentClickedNodeSiblingTree, i);
                }
            }

            return null;
        }

        private TreeNode FindUpperVisibleItem(List<TreeNode> currentClickedNodeParentTree, int nonVisibleItemIndex)
        {
            for (int i = nonVisibleItemIndex; i > -1; i--)
            {
                ExpressionTreeNode etn = currentClickedNodeParentTree[i].Tag as ExpressionTreeNode;
                if (etn != null && !etn.NodeShouldBeInvisible)
                {
                    return currentClickedNodeParentTree[i];
                }
            }

            return null;
        }

        private static bool IsNodeNotStarredAndVisible(TreeNode treeNode)
        {
            // The root node is never a target.
            if (treeNode.Tag is RootTreeNode)
            {
                return false;
            }

            ExpressionTreeNode associatedData = treeNode.Tag as ExpressionTreeNode;
            if (associatedData != null && !associatedData.IsStarred && !associatedData.NodeShouldBeInvisible)
            {
                return true;
            }

            return false;
        }

        private void StarListViewItemAfterAnimationDone(TreeListItem clickedItem)
        {
            if (clickedItem != null)
            {
                ExpressionTreeNode expTreeNode = clickedItem.Node.Tag as ExpressionTreeNode;
                if (expTreeNode != null)
                {
                    // The only place where the starred state flips. Everything before this point
                    // only moves the rows on screen.
                    expTreeNode.IsStarred = !expTreeNode.IsStarred;
                }
            }
        }

        private Rect GetBoundsInParentCoordinateSpace(FrameworkElement element, FrameworkElement parent)
        {
            // The element's origin is mapped into the parent's coordinates, and the element's own
            // actual size is kept.
            Point offset = element.TranslatePoint(new Point(), parent);
            return new Rect(offset.X, offset.Y, element.ActualWidth, element.ActualHeight);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            // Uses the same parent lookup as OnAttached, so the handler is removed from the button
            // it was added to.
            ToggleButton starButton = AssociatedObject.TryFindParent<ToggleButton>();
            if (starButton == null)
            {
                return;
            }

            starButton.PreviewMouseDown -= PreviewMouseDownHandler;

        }
    }
}
