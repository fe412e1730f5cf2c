/*
 * Contract for showing and hiding results, with a hide event and a visibility flag.
 */
using System;

namespace DebuggerShared.Commands.FluentAnalysis
{
  public interface IFluentPartResultsViewerDispatcher
  {
    event EventHandler OnHide;
    void ShowResults();
    void HideResult();
    bool IsVisible { get; }
  }
}
