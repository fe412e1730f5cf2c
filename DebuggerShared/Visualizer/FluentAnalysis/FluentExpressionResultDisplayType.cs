namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Which panes the results of the selected operator fill.
    /// </summary>
    public enum FluentExpressionResultDisplayType
    {
        Empty,
        Source,
        SourceWithResults,
        SourceWithOneResults,
        OrderedSourceWithResults,
        SourceProjectionAndResults,
    }
}
