/*
 * Declares the attached properties that auto-sizing keeps on columns and on the ListView, each
 * with plain accessors and GridViewColumn extension methods. The width extenders write only when
 * the new value differs beyond floating-point tolerance, and EnsureDesiredWidth only ever raises
 * the desired width. ResetMeasure, at ListView, GridView or column level, clears stored
 * measurement so columns return to automatic width. GridViewMeasureData holds per-column arrays of
 * calculated and data-desired widths, plus the explicit-width sum and the constraint width. It
 * resizes those arrays when the column count changes and can compare or copy itself against
 * another snapshot.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AutoSizingGridView.Helpers;

namespace AutoSizingGridView
{
    public static class GridViewExtensions
    {
        #region DesiredWidth

        /// <summary>
        /// Internal, with a default of 0; EnsureDesiredWidth grows it and ResetMeasure sets it back
        /// to 0.
        /// </summary>
        internal static readonly DependencyProperty DesiredWidthProperty = DependencyProperty.RegisterAttached(
            "DesiredWidth", typeof(double), typeof(GridViewExtensions), new PropertyMetadata(0d));

        internal static void SetDesiredWidth(DependencyObject element, double value)
        {
            element.SetValue(DesiredWidthProperty, value);
        }

        internal static double GetDesiredWidth(DependencyObject element)
        {
            return (double)element.GetValue(DesiredWidthProperty);
        }

        #endregion // DesiredWidth

        #region ColumnPercentage

        /// <summary>
        /// NaN, the default, is kept unchanged; any other value is passed through
        /// DoubleUtil.RoundToBetweenZeroAndOne.
        /// </summary>
        private static object CoercePercentageCallback(DependencyObject dependencyObject, object baseValue)
        {
            var value = (double)baseValue;
            if (DoubleUtil.IsNaN(value))
            {
                return value;
            }
            return DoubleUtil.RoundToBetweenZeroAndOne(value);
        }

        public static readonly DependencyProperty ColumnPercentageProperty = DependencyProperty.RegisterAttached(
            "ColumnPercentage", typeof(double), typeof(GridViewExtensions),
            new PropertyMetadata(double.NaN, null, CoercePercentageCallback));

        public static void SetColumnPercentage(DependencyObject element, double value)
        {
            element.SetValue(ColumnPercentageProperty, value);
        }

        public static double GetColumnPercentage(DependencyObject element)
        {
            return (double)element.GetValue(ColumnPercentageProperty);
        }

        #endregion // ColumnPercentage

        #region ColumnLayoutAccuracy

        /// <summary>
        /// The default is CanCut; the row presenter's ReMeasure responds to modified columns only
        /// when this is Accurate.
        /// </summary>
        public static readonly DependencyProperty ColumnLayoutAccuracyProperty = DependencyProperty.RegisterAttached(
            "ColumnLayoutAccuracy", typeof(ColumnLayoutAccuracy), typeof(GridViewExtensions),
            new PropertyMetadata(ColumnLayoutAccuracy.CanCut));

        public static void SetColumnLayoutAccuracy(DependencyObject element, ColumnLayoutAccuracy value)
        {
            element.SetValue(ColumnLayoutAccuracyProperty, value);
        }

        public static ColumnLayoutAccuracy GetColumnLayoutAccuracy(DependencyObject element)
        {
            return (ColumnLayoutAccuracy)element.GetValue(ColumnLayoutAccuracyProperty);
        }

        #endregion

        #region ActualWidth

        /// <summary>
        /// Internal width recorded for a column, with a default of 0. The gripper resizes from it,
        /// and ResetMeasure briefly copies it into a NaN Width.
        /// </summary>
        internal static readonly DependencyProperty ActualWidthProperty = DependencyProperty.RegisterAttached(
            "ActualWidth", typeof(double), typeof(GridViewExtensions), new PropertyMetadata(0d));

        internal static void SetActualWidth(DependencyObject element, double value)
        {
            element.SetValue(ActualWidthProperty, value);
        }

        internal static double GetActualWidth(DependencyObject element)
        {
            return (double)element.GetValue(ActualWidthProperty);
        }

        #endregion // ActualWidth

        #region RowMeasureState

        /// <summary>
        /// Internal attached measure state that starts at FirstPhase.
        /// </summary>
        internal static readonly DependencyProperty RowMeasureStateProperty = DependencyProperty.RegisterAttached(
            "RowMeasureState", typeof(RowMeasureState), typeof(GridViewExtensions),
            new PropertyMetadata(RowMeasureState.FirstPhase));

        internal static void SetRowMeasureState(DependencyObject element, RowMeasureState value)
        {
            element.SetValue(RowMeasureStateProperty, value);
        }

        internal static RowMeasureState GetRowMeasureState(DependencyObject element)
        {
            return (RowMeasureState)element.GetValue(RowMeasureStateProperty);
        }

        #endregion // RowMeasureState

        #region Column

        /// <summary>
        /// Links an element, such as a header gripper Thumb, to the GridViewColumn it acts on;
        /// ColumnGripperBehavior ignores events while this is null.
        /// </summary>
        public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached(
            "Column", typeof(GridViewColumn), typeof(GridViewExtensions), new PropertyMetadata(null));

        public static void SetColumn(DependencyObject element, GridViewColumn value)
        {
            element.SetValue(ColumnProperty, value);
        }

        public static GridViewColumn GetColumn(DependencyObject element)
        {
            return (GridViewColumn)element.GetValue(ColumnProperty);
        }

        #endregion // Column


        #region Extenders

        #region DesiredWidth

        /// <summary>
        /// The write is skipped when the value is within tolerance of the current one, so
        /// near-equal widths raise no property change.
        /// </summary>
        internal static void SetDesiredWidth(this GridViewColumn column, double value)
        {
            if (!DoubleUtil.AreClose(value, column.GetDesiredWidth()))
                column.SetValue(DesiredWidthProperty, value);
        }

        internal static double GetDesiredWidth(this GridViewColumn column)
        {
            return (double)column.GetValue(DesiredWidthProperty);
        }

        internal static void EnsureDesiredWidth(this GridViewColumn column, double width)
        {
            // Only grows: with a desired width of 80, widths of 60 and 80 are ignored and 95 is
            // stored.
            if (DoubleUtil.GreaterThan(width, column.GetDesiredWidth()))
                column.SetDesiredWidth(width);
        }

        #endregion

        #region ActualWidth

        internal static void SetActualWidth(this GridViewColumn column, double value)
        {
            if (!DoubleUtil.AreClose(value, column.GetActualWidth()))
                column.SetValue(ActualWidthProperty, value);
        }

        internal static double GetActualWidth(this GridViewColumn column)
        {
            return (double)column.GetValue(ActualWidthProperty);
        }

        #endregion // ActualWidth

        #region Percentage

        public static void SetPercentage(this GridViewColumn column, double value)
        {
            if (!DoubleUtil.AreClose(value, column.GetPercentage()))
                column.SetValue(ColumnPercentageProperty, value);
        }

        public static double GetPercentage(this GridViewColumn column)
        {
            return (double)column.GetValue(ColumnPercentageProperty);
        }

        #endregion // Percentage

        #region LayoutAccuracy

        public static void SetLayoutAccuracy(this GridViewColumn column, ColumnLayoutAccuracy value)
        {
            column.SetValue(ColumnLayoutAccuracyProperty, value);
        }

        public static ColumnLayoutAccuracy GetLayoutAccuracy(this GridViewColumn column)
        {
            return (ColumnLayoutAccuracy)column.GetValue(ColumnLayoutAccuracyProperty);
        }

        #endregion

        #region UseCache

        /// <summary>
        /// ListView flag with a default of false; the gripper sets it during drags, and
        /// AutoSizingGridViewCacheHelper sets it during its measure.
        /// </summary>
        internal static readonly DependencyProperty UseCacheProperty = DependencyProperty.RegisterAttached(
          "UseCache", typeof(bool), typeof(GridViewExtensions),
          new PropertyMetadata(false));

        internal static void SetUseCache(this ListView element, bool value)
        {
            element.SetValue(UseCacheProperty, value);
        }

        internal static bool GetUseCache(this ListView element)
        {
            return (bool)element.GetValue(UseCacheProperty);
        }

        #endregion

        #region GridViewMeasureData

        /// <summary>
        /// Measure snapshot stored on the ListView; ResetMeasure(ListView) clears it back to the
        /// null default.
        /// </summary>
        internal static readonly DependencyProperty GridViewMeasureDataProperty = DependencyProperty.RegisterAttached(
           "GridViewMeasureData", typeof (GridViewMeasureData), typeof (GridViewExtensions),
           new PropertyMetadata(null));

        internal static void SetGridViewMeasureData(this ListView element, GridViewMeasureData value)
        {
            element.SetValue(GridViewMeasureDataProperty, value);
        }

        internal static GridViewMeasureData GetGridViewMeasureData(this ListView element)
        {
            return (GridViewMeasureData)element.GetValue(GridViewMeasureDataProperty);
        }

        #endregion



        #region ResetMeasure

        public static void ResetMeasure(this ListView listView)
        {
            // The ListView-level data is cleared first; only a GridView view also has its columns
            // reset.
            listView.ClearValue(GridViewMeasureDataProperty);
            var gridView = listView.View as GridView;
            if (gridView != null)
            {
                gridView.ResetMeasure();
            }
        }

        public static void ResetMeasure(this GridView gridView)
        {
            foreach (var column in gridView.Columns)
            {
                column.ResetMeasure();
            }
        }

        /// <summary>
        /// Resets the given column and every column after it in collection order; if first is not
        /// in Columns, nothing is reset.
        /// </summary>
        public static void ResetMeasureFromColumnOn(this GridView gridView, GridViewColumn first)
        {
            var resetIt = false;
            foreach (var column in gridView.Columns)
            {
                if (column == first)
                    resetIt = true;
                if (resetIt)
                    column.ResetMeasure();
            }
        }

        public static void ResetMeasure(this GridViewColumn column)
        {
            // For an auto-sized column, Width is first set to the recorded actual width. That
            // makes the later assignment of NaN a real change, so the column sizes itself again.
            if (double.IsNaN(column.Width))
            {
                column.Width = column.GetActualWidth();
            }
            // DesiredWidth drops to 0 so that EnsureDesiredWidth, which only grows the value, can
            // rebuild it from fresh measurements.
            column.SetDesiredWidth(0);
            column.Width = double.NaN;
        }

        #endregion

        #endregion
    }


    /// <summary>
    /// Snapshot of one measure pass over the columns; its arrays are reallocated whenever the
    /// column count changes.
    /// </summary>
    internal class GridViewMeasureData
    {
        internal double[] ColumnsCalculatedWidths { get; set; }
        internal double[] ColumnsDataDesiredWidths { get; private set; }
        internal double ColumnsExplicitWidthsSum { get; set; }
        internal double ConstraintWidth { get; set; }


        internal GridViewMeasureData()
            : this(0)
        {
        }

        /// <summary>
        /// The value -1 makes the first ValidateCount call allocate arrays, even for a count of 0.
        /// </summary>
        private int _count = -1;
        internal GridViewMeasureData(int count)
        {
            ResetData(count);

        }

        /// <summary>
        /// Arrays are reallocated, and so zeroed, only when count differs from the current one. A
        /// call with the same count keeps the array contents but clears both sums.
        /// </summary>
        internal void ResetData(int count = 0)
        {
            ValidateCount(count);
            ColumnsExplicitWidthsSum = 0;
            ConstraintWidth = 0;
        }

        private void ValidateCount(int count)
        {
            if (count < 0)
            {
                // A negative count is rejected before any state changes.
                throw new ArgumentOutOfRangeException("count");
            }

            // Resizing discards old values, because the new arrays start at zero.
            if (_count != count)
            {
                _count = count;
                ColumnsCalculatedWidths = new double[_count];
                ColumnsDataDesiredWidths = new double[_count];
            }
        }

        /// <summary>
        /// First matches this snapshot's array size to the newer one's, which zeroes both arrays if
        /// the counts differ. It then returns true when the desired widths, the explicit-width sum
        /// or the constraint width differ beyond tolerance.
        /// </summary>
        internal bool IsLessUpdatedThan(GridViewMeasureData newerMeasure)
        {
            ValidateCount(newerMeasure._count);
            return !DoubleUtil.ArraysAreEqual(newerMeasure.ColumnsDataDesiredWidths, ColumnsDataDesiredWidths)  ||
                  !DoubleUtil.AreClose(ColumnsExplicitWidthsSum,newerMeasure.ColumnsExplicitWidthsSum) ||
                  !DoubleUtil.AreClose(ConstraintWidth,newerMeasure.ConstraintWidth) ;
        }

        internal void UpdateFrom(GridViewMeasureData newerMeasure)
        {
            CopyDataDesiredWidthsFrom(newerMeasure.ColumnsDataDesiredWidths, newerMeasure._count);
            ColumnsExplicitWidthsSum = newerMeasure.ColumnsExplicitWidthsSum;
            ConstraintWidth = newerMeasure.ConstraintWidth;
            // The calculated-width array is shared by reference, not copied, so writes into it are
            // seen through both snapshots.
            ColumnsCalculatedWidths = newerMeasure.ColumnsCalculatedWidths;
        }


        /// <summary>
        /// Count is checked before each store, so a source longer than count throws
        /// ArgumentException. A shorter source leaves the trailing entries as they were, which is
        /// zero if the arrays were just reallocated.
        /// </summary>
        internal void CopyDataDesiredWidthsFrom(IEnumerable<double> source,int count) 
        {
            ValidateCount(count);
            var index = 0;
            foreach (var value in source)
            {
                if (index >= count)
                {
                    throw new ArgumentException("count must be equal to source.Count()");
                }
                ColumnsDataDesiredWidths[index++] = value;
            }
        }
    }


}
