/*
 * Results of recording a process for attaching, with WrongId as 0.
 */
namespace DebuggerShared.Visualizer.QuickAttach
{
    public enum RecordAttachStatus
    {
        WrongId,
        WrongName,
        RecordContainerIsFull,
        Succeed,
        AlreadyExist
    }
}
