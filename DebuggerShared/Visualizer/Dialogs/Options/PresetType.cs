/*
 * Preset choices for display settings, with Classic as 0.
 */
namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public enum PresetType
    {
        Classic,
        Minimal,
        Custom
    }
}
