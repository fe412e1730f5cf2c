/*
 * Whether the window shows attaching or searching, with AttachMode as 0.
 */
namespace DebuggerShared.Visualizer.QuickAttach
{
    public enum ViewMode
    {
        AttachMode,
        SearchMode
    }
}
