namespace DebuggerShared.Visualizer.WatchTree.Model
{
    /// <summary>
    /// How a value cell of the watch tree is drawn.
    /// </summary>
    public enum ValueCellDisplayTemplate
    {
        Regular,
        CompareWithInlineDiff,
        BooleanRedXGreenV
    }
}
