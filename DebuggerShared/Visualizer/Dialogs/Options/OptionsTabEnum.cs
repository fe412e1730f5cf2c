/*
 * Tabs of the options dialog, with General as 0.
 */
namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public enum OptionsTabEnum
    {
        General,
        Features,
        HudPreview,
        DiffTools,
        ErrorReporting
    }
}
