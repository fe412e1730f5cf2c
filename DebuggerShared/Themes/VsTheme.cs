/*
 * Visual Studio color themes reported by the theming manager, with Default as 0.
 */
namespace DebuggerShared.Themes
{
    /// <summary>
    /// Options for VS themes.
    /// </summary>
    public enum VsTheme
    {
        Default,
        Light,
        Dark,
        Blue,
        HighContrast
    }
}
