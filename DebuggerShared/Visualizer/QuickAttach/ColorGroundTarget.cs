/*
 * The color layer to target; Foreground is the only member defined.
 */
namespace DebuggerShared.Visualizer.QuickAttach
{
    public enum ColorGroundTarget
    {
        Foreground,
    }
}
