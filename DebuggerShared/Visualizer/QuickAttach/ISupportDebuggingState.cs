/*
 * A debug flag. UsedImplicitly marks it as used without direct code references.
 */
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.QuickAttach
{
    public interface ISupportDebuggingState
    {
        [UsedImplicitly]
        bool IsInDebug { get; set; }
    }
}
