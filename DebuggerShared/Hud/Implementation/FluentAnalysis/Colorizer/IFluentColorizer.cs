/*
 * Contract with one call that adds annotations and one that clears them.
 */
namespace DebuggerShared.Hud.Implementation.FluentAnalysis.Colorizer
{
  public interface IFluentColorizer
  {
    void Annotate();

    void ClearAnnotation();
  }
}
