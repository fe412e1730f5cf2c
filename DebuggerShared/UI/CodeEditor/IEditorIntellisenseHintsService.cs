/*
 * Contract that returns completion data for a symbol lookup.
 */
namespace DebuggerShared.UI.CodeEditor
{
  public interface IEditorIntellisenseHintsService
  {
    CompletionData GetAvailableSymbols(IntellisenseSymbolsLookupParams lookupParameters);
  }
}
