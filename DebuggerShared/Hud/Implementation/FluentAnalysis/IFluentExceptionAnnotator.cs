/*
 * Contract with one call that adds annotations and one that clears them.
 */
namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
  public interface IFluentExceptionAnnotator
  {
    void Annotate();

    void ClearAnnotation();
  }
}
