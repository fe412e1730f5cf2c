/*
 * Names the OzCommand specialization for watch-tree selection data and adds no members.
 */
using DebuggerShared.Visualizer.Factory;

namespace DebuggerShared.Commands.Watch
{
    public abstract class WatchCommand : OzCommand<WatchContextData>
    {
    }
}
