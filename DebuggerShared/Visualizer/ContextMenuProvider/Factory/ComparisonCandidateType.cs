/*
 * Sources a comparison value can come from, with Unknown as 0.
 */
namespace DebuggerShared.Visualizer.ContextMenuProvider.Factory
{
    public enum ComparisonCandidateType
    {
        Unknown,
        Field,
        LocalVariable,
        SavedValue,
        LeftSide,
        Selection,
        WatchExpression
    }
}
