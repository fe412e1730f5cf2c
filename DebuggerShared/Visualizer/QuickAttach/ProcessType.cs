/*
 * Process categories: UI, WinRT or non-UI, with Ui as 0.
 */
namespace DebuggerShared.Visualizer.QuickAttach
{
    public enum ProcessType
    {
        Ui,
        WinRt,
        NotUi
    }
}
