/*
 * Exposes a nullable Boolean result and whether to draw it semi-transparent.
 */
namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public interface ISimplifyResultViewModel
    {
        bool DisplayBooleanValueAsSemiTransparent { get; }
        bool? BooleanValue { get; }
    }
}
