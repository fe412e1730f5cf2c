/*
 * Holds one shared string key, "CustomExpressionNode", for custom expression nodes.
 */
namespace DebuggerShared.Visualizer.WatchTree.UI.Editor
{
    public class QuickWatchEditorConsts
    {
        public static readonly string NodeKey = "CustomExpressionNode";
    }
}
