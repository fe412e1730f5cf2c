/*
 * The command ids of the quick-attach shortcuts (GuidList.guidVisualizerCmdSet); the .vsct in
 * Visualizer2010 declares the same ids.
 */
namespace DebuggerShared.Visualizer.QuickAttach
{
    /// <summary>
    /// Attach to the recent process shown with number 1 to 9 (in this order).
    /// </summary>
    public enum QuickAttachCommandsEnum
    {
        cmdidQuickAttach1 = 0x0701,
        cmdidQuickAttach2 = 0x0702,
        cmdidQuickAttach3 = 0x0703,
        cmdidQuickAttach4 = 0x0704,
        cmdidQuickAttach5 = 0x0705,
        cmdidQuickAttach6 = 0x0706,
        cmdidQuickAttach7 = 0x0707,
        cmdidQuickAttach8 = 0x0708,
        cmdidQuickAttach9 = 0x0709
    }
}
