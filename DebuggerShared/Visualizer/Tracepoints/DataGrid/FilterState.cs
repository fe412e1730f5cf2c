namespace DebuggerShared.Visualizer.Tracepoints.DataGrid
{
    /// <summary>
    /// Where a grid's text filter stands: none, to be applied, or applied.
    /// </summary>
    public enum FilterState
    {
        None,
        ApplyFilter,
        Filtered
    }
}
