namespace AutoSizingGridView
{
    /// <summary>
    /// How a column without an explicit width is sized against its cells' desired width.
    /// </summary>
    public enum ColumnLayoutAccuracy
    {
        /// <summary>The column may be narrower than its content, which is then cut.</summary>
        CanCut,
        /// <summary>The column is as wide as its widest cell, and its cells are measured at that width.</summary>
        Accurate,
        /// <summary>The column takes its percentage of the visible width, or more if its content needs it.</summary>
        AccAdd
    }

    /// <summary>
    /// Where a row stands in its measure: in the first phase it measures its cells' content to
    /// learn their desired widths; in the second it only lays them out at widths already known.
    /// </summary>
    internal enum RowMeasureState
    {
        FirstPhase,
        SecondPhase
    }
}
