/*
 * Contract for highlighting one FluentPart and for clearing that annotation.
 */
using DebuggerShared.Visualizer.FluentAnalysis;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis.Hover
{
    public interface IHighlightColorizer
  {
    void Highlight(FluentPart partToHighlight);

    void ClearAnnotation();
  }
}
