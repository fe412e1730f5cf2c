namespace DebuggerShared.Hud.TextBackground
{
    /// <summary>
    /// How much of the line a text background covers.
    /// </summary>
    public enum TextBackgroundOptions
    {
        CoverTextItself,
        CoverEntireLine,
        CoverInterlineAdornmentAreaOnly
    }
}
