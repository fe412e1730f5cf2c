namespace DebuggerShared.Hud.InterLine
{
    /// <summary>
    /// How an inter-line box may widen the code under it to make room.
    /// </summary>
    public enum ExpantionMode
    {
        None,
        Right,
        OnlyRight,
        Both,
        Center,
        AsNeededSameAsView
    }

    /// <summary>
    /// What an inter-line box's horizontal offset is measured from.
    /// </summary>
    public enum HorizontalPositioningMode
    {
        TextRelative,
        LineRelative,
        ViewRelative
    }

    /// <summary>
    /// The view model behind every inter-line box.
    /// </summary>
    public interface IInterlineViewModel
    {
        ExpantionMode ExpantionMode { get; }
        bool ShouldExpandWidthBasedOnItemsBelowIt { get; }
        bool IsVisible { get; }
    }

    /// <summary>
    /// A view model that sets its own expansion mode, so its box is expanded by it whatever its kind.
    /// </summary>
    public interface IInterlineExpansionModeDecider
    {
    }

    /// <summary>
    /// Keeps the HUD's inter-line boxes and CodeLens from covering each other.
    /// </summary>
    internal interface ICodeLensFixer
    {
        void SpaceOutTextUnderCodeLens();
        void HandleCodelensSubscriptions();
    }
}
