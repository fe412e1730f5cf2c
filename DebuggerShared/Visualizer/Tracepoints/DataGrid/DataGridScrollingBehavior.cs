/*
 * Keeps the Xceed grid pinned to its newest rows. Once the grid has loaded, the behavior finds the
 * first ScrollViewer in the grid's visual tree and tracks whether the user is scrolled to the very
 * bottom. Whenever the grid's items source finishes changing, it subscribes to change
 * notifications from the underlying source collection. Each change scrolls to the bottom only if
 * the view was already there, so a user reading older rows is not pulled away.
 */
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Media;
using Xceed.Wpf.DataGrid;

namespace DebuggerShared.Visualizer.Tracepoints.DataGrid
{
    /// <summary>
    /// Scroll the datagrid scrollviewer to the bottom when new items are added to the datagrid
    /// </summary>
    public class DataGridScrollingBehavior : Behavior<Xceed.Wpf.DataGrid.DataGridControl>
    {
        private ScrollViewer _viewer;
        private bool _isBottom;
        private INotifyCollectionChanged _collection;

        protected override void OnAttached()
        {
            base.OnAttached();
            // The ScrollViewer is looked up only after Loaded, when the grid's template has
            // produced its visual children.
            AssociatedObject.Loaded += AssociatedObjectLoaded;
            AssociatedObject.ItemsSourceChangeCompleted += AssociatedObjectItemsSourceChangeCompleted;
        }

        protected override void OnDetaching()
        {
            _viewer.ScrollChanged -= ViewerScrollChanged;
            if (_collection != null)
            {
                _collection.CollectionChanged -= CollectionCollectionChanged;
                _collection = null;
            }
            AssociatedObject.ItemsSourceChangeCompleted -= AssociatedObjectItemsSourceChangeCompleted;
            base.OnDetaching();
        }

        private void AssociatedObjectItemsSourceChangeCompleted(object sender, System.EventArgs e)
        {
            DataGridCollectionView collection = AssociatedObject.ItemsSource as DataGridCollectionView;
            if (collection != null)
            {
                // The grid's view wraps the real collection, so subscribing to SourceCollection is
                // what reports added rows. A source that does not notify, or an items source that
                // is not a DataGridCollectionView, drops the previous subscription instead.
                INotifyCollectionChanged dataSource = collection.SourceCollection as INotifyCollectionChanged;
                if (dataSource != null)
                {
                    if (_collection != null)
                        _collection.CollectionChanged -= CollectionCollectionChanged;
                    dataSource.CollectionChanged += CollectionCollectionChanged;
                    _collection = dataSource;
                }
                else if (_collection != null)
                {
                    _collection.CollectionChanged -= CollectionCollectionChanged;
                    _collection = null;
                }
            }
            else if (_collection != null)
            {
                _collection.CollectionChanged -= CollectionCollectionChanged;
                _collection = null;
            }
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooks itself so the lookup and the ScrollChanged subscription happen only on the
            // first load.
            AssociatedObject.Loaded -= AssociatedObjectLoaded;
            _viewer = GetChildOfType<ScrollViewer>(AssociatedObject);
            _viewer.ScrollChanged += ViewerScrollChanged;
        }

        private void CollectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_isBottom)
                AssociatedObject.Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    _viewer.ScrollToBottom();
                }), System.Windows.Threading.DispatcherPriority.Background);
        }

        private void ViewerScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // At the bottom means the offset equals ScrollableHeight within a tiny tolerance and
            // is above zero. A grid never scrolled, or whose content fits without scrolling
            // (offset 0), therefore does not auto-scroll.
            _isBottom = System.Math.Abs(_viewer.ScrollableHeight - e.VerticalOffset) < 0.0001 && e.VerticalOffset > 0;
        }
        private static T GetChildOfType<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // Depth-first search: each child and then its whole subtree are checked before the
                // next sibling, and null comes back when no match exists.
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }
    }
}
