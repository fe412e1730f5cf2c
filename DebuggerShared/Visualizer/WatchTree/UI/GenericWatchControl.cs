namespace DebuggerShared.Visualizer.WatchTree.UI
{
    /// <summary>
    /// The watch tree control as the pinned, foreach and preloaded views host it: the same control as
    /// FluentGenericWatchControl (whose markup and handlers it uses).
    /// </summary>
    public class GenericWatchControl : FluentGenericWatchControl
    {
    }
}
