/*
 * Corner shapes for drawing annotations, with Round as 0.
 */
namespace DebuggerShared.Visualizer.Dialogs.Options
{
    public enum AnnotationCornerStyleType
    {
        Round,
        Trapeze,
        Square
    }
}
