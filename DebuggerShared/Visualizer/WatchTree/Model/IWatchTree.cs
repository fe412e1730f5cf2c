namespace DebuggerShared.Visualizer.WatchTree.Model
{
    /// <summary>
    /// A watch tree, as the star-change notifications name the one the change began in.
    /// </summary>
    public interface IWatchTree
    {
    }
}
