/*
 * Where an annotation sits relative to its code line.
 */
namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public enum AnnotationPositionType
    {
        AboveLine,
        UnderLine
    }
}
