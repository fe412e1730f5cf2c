/*
 * Header row presenter that hands measuring and arranging to a RowPresenterLayoutManager and gives
 * that manager context through the IRowPresenterExtensions members. It finds the enclosing
 * ListView, that ListView's first ScrollViewer and the panel holding the data rows by walking the
 * visual tree. Each lookup is cached in a field once it returns a result. Unlike a data row, it
 * always reports itself as on the current page and always asks to be measured again. It keeps its
 * own GridViewMeasureData and measure state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AutoSizingGridView.Helpers;

namespace AutoSizingGridView
{
    public class AutoSizingGridViewHeaderRowPresenter : GridViewHeaderRowPresenter, IRowPresenterExtensions
    {
        private readonly RowPresenterLayoutManager<AutoSizingGridViewHeaderRowPresenter> _layoutManager;
        private ListView _listViewAncestor;
        private ScrollViewer _scrollHost;
        private Panel _rowsPanel;
        private readonly GridViewMeasureData _measureData;

        public AutoSizingGridViewHeaderRowPresenter()
        {
            _measureData = new GridViewMeasureData();
            // _measureData is assigned before the manager receives this instance.
            _layoutManager = new RowPresenterLayoutManager<AutoSizingGridViewHeaderRowPresenter>(this);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return _layoutManager.MeasureOverrideImp(constraint);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            return _layoutManager.ArrangeOverrideImp(arrangeSize);
        }



        #region  IRowPresenterExtensions

        ListView IRowPresenterExtensions.ListViewAncestor
        {
            get
            {
                if (_listViewAncestor == null)
                {
                    _listViewAncestor = VisualTreeHelpers.TryFindParent<ListView>(this);
                }
                return _listViewAncestor;
            }
        }

        ScrollViewer IRowPresenterExtensions.ScrollHost
        {
            get
            {
                if (_scrollHost == null)
                {
                    _scrollHost = VisualTreeHelpers.FindFirstChild<ScrollViewer>(((IRowPresenterExtensions)this).ListViewAncestor);
                }
                return _scrollHost;
            }
        }

        GridViewHeaderRowPresenter IRowPresenterExtensions.HeaderRow
        {
            get { return this; }
        }

        Panel IRowPresenterExtensions.RowsPanel
        {
            get
            {

                if (_rowsPanel == null)
                {
                    // The rows panel is found indirectly: the first data row presenter under the
                    // ListView is located, then the first Panel above that presenter's item
                    // container. If no row exists yet, the field stays null and the search runs
                    // again on the next call.
                    var rowPresenter = VisualTreeHelpers.FindFirstChild<GridViewRowPresenter>(((IRowPresenterExtensions)this).ListViewAncestor);
                    if (rowPresenter != null)
                    {
                        _rowsPanel = VisualTreeHelpers.TryFindParent<Panel>(rowPresenter.TemplatedParent);
                    }
                }
                return _rowsPanel;
            }
        }

        bool IRowPresenterExtensions.IsRowOnCurrentPage { get { return true; } }

        bool IRowPresenterExtensions.ReMeasure(GridViewColumn column, bool modified)
        {
            return true;
        }

        int IRowPresenterExtensions.IndexMapper(int index)
        {
            // Column indexes are read in reverse visual order. For example, with a
            // VisualChildrenCount of 6, index 0 maps to child 3 and index 3 maps to child 0.
            return VisualChildrenCount - 3 - index;
        }

        RowMeasureState IRowPresenterExtensions.MeasureState { get; set; }

        GridViewMeasureData IRowPresenterExtensions.MeasureData
        {
            get { return _measureData; }
        }

        #endregion

    }
}
