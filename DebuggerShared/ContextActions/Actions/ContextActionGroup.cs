/*
 * Immutable description of a group of context actions: a rich-text header, the file name of its
 * icon resource and a priority, all fixed when the constructor runs.
 */
using DebuggerShared.Visualizer.ContextActions;

namespace DebuggerShared.ContextActions.Actions
{
    public class ContextActionGroup
    {
        public ContextActionGroup(RichText header, string iconResourceFileName, int priority)
        {
            Header = header;
            IconResourceFileName = iconResourceFileName;
            Priority = priority;
        }

        public RichText Header { get; private set; }
        public string IconResourceFileName { get; private set; }
        public int Priority { get; private set; }
    }
}
