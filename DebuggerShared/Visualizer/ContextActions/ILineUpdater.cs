/*
 * Decides where vertical guide lines are drawn between the windows of margin items in the editor.
 * UpdateTracepointWindowGuideLine refreshes the tracepoint guide line. ShouldShowLine compares one
 * item's window position with neighboring windows to decide whether that item gets a line.
 */
using DebuggerShared.QuickActions;
using DebuggerShared.Visualizer.WatchTree;

namespace DebuggerShared.Visualizer.ContextActions
{
    public interface ILineUpdater
    {
        /// <summary>
        /// We show a TracepointWindowGuideLine only when all margin items are Tracepoint (or null).
        /// </summary>
        void UpdateTracepointWindowGuideLine();

        /// <summary>
        /// An item determines whether to show the guide lines.
        /// We take its window's Left and Width and draw lines for similar windows.
        /// Similar means that they are on the line above, the line below, the same line but started before or the same line but ended before.
        /// </summary>
        /// <param name="marginItem">Tested item</param>
        /// <returns>true to display a window guide line</returns>
        bool ShouldShowLine(MarginItem marginItem);
    }
}
