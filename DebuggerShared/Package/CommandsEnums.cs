/*
 * The command ids of the extension's command set (GuidList.guidVisualizerCmdSet). The .vsct in
 * Visualizer2010 declares the same ids; a number changed here must change there.
 */
namespace DebuggerShared.Package.Commands
{
    public enum SolvaVexCommandsEnum
    {
        cmdidAbout = 0x0100,
        cmdidOptions = 0x0101,
        cmdidSolvaVexFeedback = 0x0102,
        cmdidQuickAttach = 0x0400,
        cmdidShowAllInstances = 0x0104,
        cmdidTracepointsViewer = 0x0105,
        cmdidExceptionViewer = 0x0106,
        cmdidShowQuickActions = 0x0107,
        cmdidCreateDumpFile = 0x0212,
        cmdidSimplifyCurrentLine = 0x0403,
        cmdidBreakOnAllClrExceptions = 0x010A,
        cmdidBreakOnAllClrExceptionsSome = 0x010B,
        cmdidBreakOnAllClrExceptionsNone = 0x010C,
        cmdidShowShortcutsWindow = 0x010D,
        cmdidGlanceMode = 0x0404
    }

    /// <summary>
    /// Open the simplified expression shown with number 1 to 9 (in this order).
    /// </summary>
    public enum SimplifyNumbersCommandsEnum : uint
    {
        cmdidSimplify1 = 0x0801,
        cmdidSimplify2 = 0x0802,
        cmdidSimplify3 = 0x0803,
        cmdidSimplify4 = 0x0804,
        cmdidSimplify5 = 0x0805,
        cmdidSimplify6 = 0x0806,
        cmdidSimplify7 = 0x0807,
        cmdidSimplify8 = 0x0808,
        cmdidSimplify9 = 0x0809
    }

    public enum SimplifyArrowsCommandsEnum
    {
        cmdidSimplifyAltUp = 2064,
        cmdidSimplifyAltDown = 2065
    }
}
