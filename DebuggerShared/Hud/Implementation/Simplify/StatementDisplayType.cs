namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// Which kind of statement view models the repository shows now.
    /// </summary>
    public enum StatementDisplayType
    {
        None,
        Simplify,
        NormalExpression,
        Linq,
        Compact,
        DataTips
    }
}
