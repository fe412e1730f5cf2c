using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using AutoSizingGridView.Helpers;

namespace AutoSizingGridView
{
    /// <summary>
    /// Measures and arranges the cells of one row (or the header row) of an auto-sizing GridView.
    /// Every row adds its cells' desired widths to the columns; from these, the explicit widths,
    /// the percentages and the visible width, the column widths are calculated once and shared
    /// through the ListView, so that all rows line up. When a row changes the shared widths, the
    /// other rows and the header are laid out again at the new widths.
    /// </summary>
    internal class RowPresenterLayoutManager<T> where T : GridViewRowPresenterBase, IRowPresenterExtensions
    {
        private readonly T _presenter;
        private double[] _widths = new double[0];

        public RowPresenterLayoutManager(T presenter)
        {
            _presenter = presenter;
        }

        private IRowPresenterExtensions Row
        {
            get { return _presenter; }
        }

        public Size MeasureOverrideImp(Size constraint)
        {
            var columns = _presenter.Columns;
            if (columns == null)
            {
                return new Size();
            }

            var listView = Row.ListViewAncestor;
            var measureContent = Row.MeasureState == RowMeasureState.FirstPhase && (listView == null || !listView.GetUseCache());
            var localData = Row.MeasureData;
            localData.ResetData(columns.Count);

            for (var i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                if (!DoubleUtil.IsNaN(column.Width))
                {
                    localData.ColumnsExplicitWidthsSum += column.Width;
                    localData.ColumnsDataDesiredWidths[i] = 0;
                    continue;
                }
                var cell = GetCell(i);
                if (measureContent && cell != null)
                {
                    cell.Measure(new Size(double.PositiveInfinity, constraint.Height));
                    if (Row.IsRowOnCurrentPage)
                    {
                        column.EnsureDesiredWidth(cell.DesiredSize.Width);
                    }
                }
                localData.ColumnsDataDesiredWidths[i] = column.GetDesiredWidth();
            }
            localData.ConstraintWidth = GetVisibleWidth(constraint);

            var sharedData = listView == null ? null : listView.GetGridViewMeasureData();
            if (sharedData == null)
            {
                sharedData = new GridViewMeasureData();
                if (listView != null)
                {
                    listView.SetGridViewMeasureData(sharedData);
                }
            }
            if (sharedData.IsLessUpdatedThan(localData))
            {
                CalculateWidths(columns, localData);
                sharedData.UpdateFrom(localData);
                InvalidateOtherRows();
            }

            var widths = sharedData.ColumnsCalculatedWidths;
            double height = 0;
            for (var i = 0; i < columns.Count; i++)
            {
                var cell = GetCell(i);
                if (cell == null)
                {
                    continue;
                }
                var modified = i >= _widths.Length || !DoubleUtil.AreClose(_widths[i], widths[i]);
                if (!DoubleUtil.IsNaN(columns[i].Width) || Row.ReMeasure(columns[i], modified))
                {
                    cell.Measure(new Size(widths[i], constraint.Height));
                }
                height = Math.Max(height, cell.DesiredSize.Height);
            }
            _widths = (double[])widths.Clone();
            Row.MeasureState = RowMeasureState.FirstPhase;

            var totalWidth = SumOfWidths();
            foreach (var other in GetOtherChildren(columns.Count))
            {
                other.Measure(new Size(Math.Max(0, constraint.Width - totalWidth), constraint.Height));
                height = Math.Max(height, other.DesiredSize.Height);
            }
            return new Size(totalWidth, height);
        }

        public Size ArrangeOverrideImp(Size arrangeSize)
        {
            var columns = _presenter.Columns;
            double x = 0;
            if (columns != null)
            {
                for (var i = 0; i < columns.Count; i++)
                {
                    var width = i < _widths.Length ? _widths[i] : columns[i].GetActualWidth();
                    var cell = GetCell(i);
                    if (cell != null)
                    {
                        cell.Arrange(new Rect(x, 0, width, arrangeSize.Height));
                    }
                    x += width;
                }
            }
            // The header's padding header fills what is left on the right.
            foreach (var other in GetOtherChildren(columns == null ? 0 : columns.Count))
            {
                other.Arrange(new Rect(x, 0, Math.Max(0, arrangeSize.Width - x), arrangeSize.Height));
            }
            return arrangeSize;
        }

        /// <summary>
        /// Explicit widths stay; the others follow the column's accuracy: Accurate takes the
        /// desired width, AccAdd the larger of it and its percentage of the visible width left by
        /// explicit columns, CanCut its percentage or else the desired width. Then, if the columns
        /// don't fit the visible width, the CanCut columns are narrowed in proportion to fit.
        /// </summary>
        internal static void CalculateWidths(GridViewColumnCollection columns, GridViewMeasureData data)
        {
            var widths = data.ColumnsCalculatedWidths;
            var available = data.ConstraintWidth - data.ColumnsExplicitWidthsSum;
            double autoSum = 0;
            double cuttableSum = 0;
            for (var i = 0; i < columns.Count; i++)
            {
                var column = columns[i];
                if (!DoubleUtil.IsNaN(column.Width))
                {
                    widths[i] = column.Width;
                    continue;
                }
                var desired = data.ColumnsDataDesiredWidths[i];
                var share = DoubleUtil.IsNaN(column.GetPercentage()) || double.IsInfinity(available)
                    ? double.NaN
                    : column.GetPercentage() * Math.Max(0, available);
                switch (column.GetLayoutAccuracy())
                {
                    case ColumnLayoutAccuracy.Accurate:
                        widths[i] = desired;
                        break;
                    case ColumnLayoutAccuracy.AccAdd:
                        widths[i] = DoubleUtil.IsNaN(share) ? desired : Math.Max(desired, share);
                        break;
                    default:
                        widths[i] = DoubleUtil.IsNaN(share) ? desired : share;
                        cuttableSum += widths[i];
                        break;
                }
                autoSum += widths[i];
            }

            var excess = autoSum - Math.Max(0, available);
            if (!double.IsInfinity(available) && DoubleUtil.GreaterThan(excess, 0) && DoubleUtil.GreaterThan(cuttableSum, 0))
            {
                var factor = Math.Max(0, 1 - excess / cuttableSum);
                for (var i = 0; i < columns.Count; i++)
                {
                    if (DoubleUtil.IsNaN(columns[i].Width) && columns[i].GetLayoutAccuracy() == ColumnLayoutAccuracy.CanCut)
                    {
                        widths[i] *= factor;
                    }
                }
            }

            for (var i = 0; i < columns.Count; i++)
            {
                columns[i].SetActualWidth(widths[i]);
            }
        }

        private double GetVisibleWidth(Size constraint)
        {
            var scrollHost = Row.ScrollHost;
            if (scrollHost != null && DoubleUtil.GreaterThan(scrollHost.ViewportWidth, 0))
            {
                return scrollHost.ViewportWidth;
            }
            return constraint.Width;
        }

        private double SumOfWidths()
        {
            double sum = 0;
            foreach (var width in _widths)
            {
                sum += width;
            }
            return sum;
        }

        private UIElement GetCell(int columnIndex)
        {
            var index = Row.IndexMapper(columnIndex);
            if (index < 0 || index >= VisualTreeHelper.GetChildrenCount(_presenter))
            {
                return null;
            }
            return VisualTreeHelper.GetChild(_presenter, index) as UIElement;
        }

        private System.Collections.Generic.IEnumerable<UIElement> GetOtherChildren(int columnsCount)
        {
            var cellIndexes = new System.Collections.Generic.HashSet<int>();
            for (var i = 0; i < columnsCount; i++)
            {
                cellIndexes.Add(Row.IndexMapper(i));
            }
            var count = VisualTreeHelper.GetChildrenCount(_presenter);
            for (var index = 0; index < count; index++)
            {
                var child = VisualTreeHelper.GetChild(_presenter, index) as UIElement;
                if (child != null && !cellIndexes.Contains(index))
                {
                    yield return child;
                }
            }
        }

        /// <summary>
        /// The other rows in view and the header take the new widths without measuring their
        /// content again; a row already waiting for its measure keeps its state.
        /// </summary>
        private void InvalidateOtherRows()
        {
            var rowsPanel = Row.RowsPanel;
            if (rowsPanel != null)
            {
                var count = VisualTreeHelper.GetChildrenCount(rowsPanel);
                for (var i = 0; i < count; i++)
                {
                    Invalidate(VisualTreeHelpers.FindFirstChild<GridViewRowPresenter>(VisualTreeHelper.GetChild(rowsPanel, i)));
                }
            }
            Invalidate(Row.HeaderRow);
        }

        private void Invalidate(GridViewRowPresenterBase presenter)
        {
            var row = presenter as IRowPresenterExtensions;
            if (row == null || ReferenceEquals(presenter, _presenter) || !presenter.IsMeasureValid)
            {
                return;
            }
            row.MeasureState = RowMeasureState.SecondPhase;
            presenter.InvalidateMeasure();
        }
    }
}
