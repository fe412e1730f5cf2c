/*
 * Read-only process snapshot data. UsedImplicitly keeps analyzers from flagging it as unused.
 */
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.QuickAttach
{
    public interface ISupportSnapshot
    {
        [UsedImplicitly]
        SnapshotData ProcessDataScreenshot { get; }
    }
}
