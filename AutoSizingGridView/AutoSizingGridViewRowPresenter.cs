/*
 * Data row presenter that, like the header presenter, hands measuring and arranging to a
 * RowPresenterLayoutManager and supplies context through IRowPresenterExtensions. The ListView
 * ancestor, scroll host, header row, rows panel, item container and viewport are looked up in the
 * visual tree on first use and cached. IsRowOnCurrentPage compares the row's container with the
 * visible viewport when rows are virtualized. ReMeasure asks for new measurement only for modified
 * columns marked Accurate.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using AutoSizingGridView.Helpers;

namespace AutoSizingGridView
{
    public class AutoSizingGridViewRowPresenter : GridViewRowPresenter, IRowPresenterExtensions
    {
        private readonly RowPresenterLayoutManager<AutoSizingGridViewRowPresenter> _layoutManager;
        private ListView _listViewAncestor;
        private ScrollViewer _scrollHost;
        private Panel _rowsPanel;
        private GridViewHeaderRowPresenter _headerRow;
        private readonly GridViewMeasureData _measureData;
        private FrameworkElement _viewPort;
        private FrameworkElement _viewItem;

        public AutoSizingGridViewRowPresenter()
        {
            _measureData = new GridViewMeasureData();
            _layoutManager = new RowPresenterLayoutManager<AutoSizingGridViewRowPresenter>(this);
        }

        protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
        {

            // Each cell presenter added as a child gets a margin of -1 on the left and 3 on the
            // right. On a removal visualAdded is null, so the cast fails and the call goes
            // straight to the base.
            var visual = visualAdded as ContentPresenter;
            if (visual != null)
                visual.Margin = new Thickness(-1, 0, 3, 0);

            base.OnVisualChildrenChanged(visualAdded, visualRemoved);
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
            get
            {
                if (_headerRow == null)
                {
                    _headerRow = VisualTreeHelpers.FindFirstChild<GridViewHeaderRowPresenter>(((IRowPresenterExtensions)this).ListViewAncestor);
                }
                return _headerRow;
            }
        }

        Panel IRowPresenterExtensions.RowsPanel
        {
            get
            {

                if (_rowsPanel == null)
                {
                    // TemplatedParent is the row's item container, so the first Panel above it is
                    // the panel that hosts the rows.
                    _rowsPanel = VisualTreeHelpers.TryFindParent<Panel>(TemplatedParent);
                }
                return _rowsPanel;
            }
        }

        bool IRowPresenterExtensions.IsRowOnCurrentPage
        {
            // A hidden row is never on the current page; a visible one is checked geometrically
            // against the viewport.
            get { return IsVisible && CheckVisibleOnCurrentPage(); }
        }

        bool IRowPresenterExtensions.ReMeasure(GridViewColumn column, bool modified)
        {
            // Only a column that was modified and whose layout accuracy is Accurate triggers
            // measuring again; columns left at the default CanCut do not.
            return modified && column.GetLayoutAccuracy() == ColumnLayoutAccuracy.Accurate;
        }

        int IRowPresenterExtensions.IndexMapper(int index)
        {
            return index;
        }

        RowMeasureState IRowPresenterExtensions.MeasureState { get; set; }

        GridViewMeasureData IRowPresenterExtensions.MeasureData
        {
            get { return _measureData; }
        }

        #endregion

        private FrameworkElement ViewItem
        {
            get
            {
                if (_viewItem == null)
                {
                    _viewItem = TemplatedParent as FrameworkElement;
                }
                return _viewItem;
            }
        }

        private FrameworkElement ViewPort
        {
            get
            {
                if (_viewPort == null)
                {
                    var host = ((IRowPresenterExtensions)this).ScrollHost;
                    // A viewport is resolved only when rows are virtualized, meaning the rows
                    // panel is a VirtualizingPanel and the ScrollViewer scrolls by content.
                    // Otherwise _viewPort stays null, CheckVisibleOnCurrentPage treats the row as
                    // visible, and the lookup is retried on each call.
                    if (host != null &&
                        ((IRowPresenterExtensions)this).RowsPanel is VirtualizingPanel && host.CanContentScroll)
                    {
                        // The ScrollContentPresenter above the item container is preferred as the
                        // visible area; the ScrollViewer itself is the fallback.
                        _viewPort = VisualTreeHelpers.TryFindParent<ScrollContentPresenter>(ViewItem);
                        if (_viewPort == null)
                        {
                            _viewPort = host;
                        }
                    }
                }
                return _viewPort;
            }
        }

        private bool CheckVisibleOnCurrentPage()
        {
            var isVisible = true;
                var element = ViewItem;
                var container = ViewPort;

            if (element != null && container != null)
            {
                // Both rectangles start at the origin, and the item's bounds are then mapped into
                // the viewport's coordinates. A row scrolled 40 pixels above the top therefore
                // gets a Top of -40.
                var containerArea = new Rect(new Point(), container.RenderSize);
                var elementArea = new Rect(new Point(), element.RenderSize);
                elementArea = element.TransformToAncestor(container).TransformBounds(elementArea);
                isVisible = CheckContains(containerArea, elementArea);
            }
            return isVisible;
        }

        private bool CheckContains(Rect container, Rect element)
        {
            // A row counts as visible if its top and bottom both lie inside the viewport, or if it
            // spans the viewport with 2 pixels of slack at each edge. Example with a viewport of 0
            // to 300: a row from -10 to 20 fails both tests, so a partly shown row is off the
            // page, while a row from -10 to 400 passes the second test.
            return ( CheckIsPointBetween(container, element.Top) &&
                    CheckIsPointBetween(container, element.Bottom) ) ||
                 ( CheckIsPointBetween(element, container.Top +2) &&
                    CheckIsPointBetween(element, container.Bottom -2 ) );
        }

        private bool CheckIsPointBetween(Rect rect, double pointY)
        {
            // Inclusive range test with tolerance, so a point within rounding error of either edge
            // counts as inside.
            return DoubleUtil.LessThanOrClose(rect.Top, pointY) &&
                   DoubleUtil.LessThanOrClose(pointY, rect.Bottom);
        }
    }
}
