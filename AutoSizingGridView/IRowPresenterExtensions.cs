using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace AutoSizingGridView
{
    /// <summary>
    /// What RowPresenterLayoutManager needs to know of a row (or header row) presenter.
    /// </summary>
    internal interface IRowPresenterExtensions
    {
        ListView ListViewAncestor { get; }

        ScrollViewer ScrollHost { get; }

        GridViewHeaderRowPresenter HeaderRow { get; }

        Panel RowsPanel { get; }

        /// <summary>
        /// Only rows in view add their content to the columns' desired widths.
        /// </summary>
        bool IsRowOnCurrentPage { get; }

        /// <summary>
        /// Whether the column's cell is measured again at the column's calculated width;
        /// modified tells whether that width changed since the last layout of this row.
        /// </summary>
        bool ReMeasure(GridViewColumn column, bool modified);

        /// <summary>
        /// The index among the presenter's visual children of the cell of the given column.
        /// </summary>
        int IndexMapper(int index);

        RowMeasureState MeasureState { get; set; }

        GridViewMeasureData MeasureData { get; }
    }
}
