/*
 * Editor text options: select all, or place the caret at the end.
 */
namespace DebuggerShared.UI.CodeEditor
{
  public enum EditorTextState
  {
    SelectAll,
    PlaceCaretAtEnd
  }
}
