/*
 * Applies or clears a predicate filter on the grid's DataGridCollectionView, driven by a
 * FilterState value bound from outside. Setting FilterState to ApplyFilter installs
 * FilterPredicate as the view's filter and then switches the state to Filtered. That switch
 * re-enters the change callback but changes nothing further. Setting the state to None removes the
 * filter.
 */
using System;
using System.Windows;
using System.Windows.Interactivity;
using Xceed.Wpf.DataGrid;

namespace DebuggerShared.Visualizer.Tracepoints.DataGrid
{
    /// <summary>
    /// Execute filtering on the datagrid based on FilterText and FilterPredicate
    /// </summary>
    public class DataGridTextFilterBehavior : Behavior<Xceed.Wpf.DataGrid.DataGridControl>
    {
        /// <summary>
        /// Every change of FilterState, including the one FilterGrid makes itself, runs FilterGrid
        /// again.
        /// </summary>
        public static readonly DependencyProperty FilterStateProperty =
             DependencyProperty.Register(
                 "FilterState",
                 typeof(FilterState),
                 typeof(DataGridTextFilterBehavior),
                 new PropertyMetadata(FilterState.None, FilteredPropertyChanged));

        /// <summary>
        /// Changing only the predicate does not re-filter; a new predicate takes effect the next
        /// time FilterState becomes ApplyFilter.
        /// </summary>
        public static readonly DependencyProperty FilterPredicateProperty =
            DependencyProperty.Register("FilterPredicate", typeof(Predicate<object>), typeof(DataGridTextFilterBehavior));

        protected override void OnAttached()
        {
            base.OnAttached();
            // Covers a state that was set before the behavior had a grid to work on.
            FilterGrid();
        }

        public FilterState FilterState
        {
            get { return (FilterState)GetValue(FilterStateProperty); }
            set { SetValue(FilterStateProperty, value); }
        }

        private static void FilteredPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var behavior = dependencyObject as DataGridTextFilterBehavior;
            behavior?.FilterGrid();
        }

        public Predicate<object> FilterPredicate
        {
            get { return (Predicate<object>)GetValue(FilterPredicateProperty); }
            set
            {
                SetValue(FilterPredicateProperty, value);
            }
        }

        private void FilterGrid()
        {
            if (AssociatedObject != null && FilterPredicate != null)
            {
                var collectionView = AssociatedObject.ItemsSource as DataGridCollectionView;
                if (collectionView != null)
                {
                    // Filtered is a resting state that leaves the current filter in place, and a
                    // null predicate or a non-DataGridCollectionView source makes every state do
                    // nothing.
                    if (FilterState == FilterState.ApplyFilter)
                    {
                        collectionView.Filter = FilterPredicate;
                        FilterState = FilterState.Filtered;
                    }
                    else if (FilterState == FilterState.None)
                    {
                        collectionView.Filter = null;
                    }
                }
            }
        }
    }
}
