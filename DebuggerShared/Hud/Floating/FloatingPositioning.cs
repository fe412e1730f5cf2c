namespace DebuggerShared.Hud.Floating
{
    /// <summary>
    /// Where a floating adornment sits relative to the line of its target.
    /// </summary>
    public enum FloatingPositioning
    {
        Left,
        Right,
        RightCentered,
        BottomRight,
        LeftOfFirstNonWhitepsaceCharacter,
        UniformLeftTranslation
    }

    /// <summary>
    /// What a floating adornment does when it overlaps another one.
    /// </summary>
    public enum ColisionBehavior
    {
        DoNothing,
        MoveUp
    }

    /// <summary>
    /// The part of the target span a floating adornment is anchored to.
    /// </summary>
    public enum AnchorTarget
    {
        Start,
        LastLine
    }

    /// <summary>
    /// Called with the adornment's element once it has left the layer.
    /// </summary>
    public delegate void FloatingAdornmentRemovalCallback(System.Windows.FrameworkElement element);
}
