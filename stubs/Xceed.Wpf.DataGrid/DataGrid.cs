// Stand-in for Xceed's DataGrid for WPF (Xceed.Wpf.DataGrid), which NuGet does not serve.
// Holds the members the project calls: Licenser.LicenseKey, DataGridControl (over WPF's DataGrid),
// DataGridCollectionView with auto-filter values, DataGridCollectionViewSource (whose views are
// DataGridCollectionViews) with item properties
// and their QueryDistinctValue event, ColumnManagerRow, ColumnStretchMode, AutoFilterMode.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.DataGrid.Views;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/datagrid", "Xceed.Wpf.DataGrid.Views")]

namespace Xceed.Wpf.DataGrid
{
    /// <summary>
    /// Holds the licence key the host sets before the first grid is made; nothing here makes one.
    /// </summary>
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }

    public enum AutoFilterMode
    {
        None,
        And,
        Or
    }

    public enum ColumnStretchMode
    {
        None,
        All,
        First,
        Last
    }

    /// <summary>
    /// The grid: WPF's DataGrid with the view and the items-source notification the callers use.
    /// </summary>
    public class DataGridControl : System.Windows.Controls.DataGrid
    {
        public event EventHandler ItemsSourceChangeCompleted;

        public Xceed.Wpf.DataGrid.Views.ViewBase View { get; set; }

        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ItemsSourceChangeCompleted?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A list view whose rows pass the filter and, when auto-filtering is on, the chosen values of every
    /// auto-filtered property (all of them for And, any for Or).
    /// </summary>
    public class DataGridCollectionView : ListCollectionView
    {
        private AutoFilterMode _autoFilterMode;
        private Predicate<object> _filter;

        public DataGridCollectionView(IList source) : base(source)
        {
            AutoFilterValues = new Dictionary<string, IList>();
        }

        public IDictionary<string, IList> AutoFilterValues { get; private set; }

        public AutoFilterMode AutoFilterMode
        {
            get { return _autoFilterMode; }
            set
            {
                _autoFilterMode = value;
                ApplyFilters();
            }
        }

        public override Predicate<object> Filter
        {
            get { return _filter; }
            set
            {
                _filter = value;
                ApplyFilters();
            }
        }

        private void ApplyFilters()
        {
            base.Filter = _filter == null && _autoFilterMode == AutoFilterMode.None ? null : (Predicate<object>)PassesFilters;
        }

        private bool PassesFilters(object item)
        {
            if (_filter != null && !_filter(item))
                return false;
            if (_autoFilterMode == AutoFilterMode.None)
                return true;
            var filtered = new List<bool>();
            foreach (var entry in AutoFilterValues)
            {
                if (entry.Value == null || entry.Value.Count == 0)
                    continue;
                var property = item?.GetType().GetProperty(entry.Key);
                filtered.Add(property != null && entry.Value.Contains(property.GetValue(item)));
            }
            if (filtered.Count == 0)
                return true;
            return _autoFilterMode == AutoFilterMode.And ? !filtered.Contains(false) : filtered.Contains(true);
        }
    }

    public class QueryDistinctValueEventArgs : EventArgs
    {
        public object DataSourceValue { get; private set; }

        public object DistinctValue { get; set; }
    }

    /// <summary>
    /// One property of the items; QueryDistinctValue lets a handler map a value to the value shown
    /// in the auto-filter list (this stand-in has no such list, so nothing raises it).
    /// </summary>
    public class DataGridItemPropertyBase
    {
        public string Name { get; set; }

        public event EventHandler<QueryDistinctValueEventArgs> QueryDistinctValue;
    }

    public class DataGridItemProperty : DataGridItemPropertyBase
    {
    }

    [ContentProperty("ItemProperties")]
    public class DataGridCollectionViewSource : CollectionViewSource
    {
        public DataGridCollectionViewSource()
        {
            ItemProperties = new ObservableCollection<DataGridItemPropertyBase>();
            // Its views are DataGridCollectionViews (the view type can be set only while initializing).
            ((System.ComponentModel.ISupportInitialize)this).BeginInit();
            CollectionViewType = typeof(DataGridCollectionView);
            ((System.ComponentModel.ISupportInitialize)this).EndInit();
        }

        public ObservableCollection<DataGridItemPropertyBase> ItemProperties { get; private set; }
    }

    /// <summary>
    /// The header row: one header per column of the grid it sits in.
    /// </summary>
    public class ColumnManagerRow : ContentControl
    {
    }
}

namespace Xceed.Wpf.DataGrid.Views
{
    public abstract class ViewBase : DependencyObject
    {
        protected ViewBase()
        {
            FixedHeaders = new ObservableCollection<DataTemplate>();
            UseDefaultHeadersFooters = true;
        }

        public bool UseDefaultHeadersFooters { get; set; }

        public ObservableCollection<DataTemplate> FixedHeaders { get; private set; }
    }

    public class TableView : ViewBase
    {
        public bool ShowRowSelectorPane { get; set; }

        public ColumnStretchMode ColumnStretchMode { get; set; }
    }
}
