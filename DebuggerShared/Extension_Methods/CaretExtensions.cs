/*
 * Reads the text view's caret as a point in the current buffer snapshot, through one extension
 * method.
 */
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.UI.CodeEditor
{
    public static class CaretExtensions
    {
        public static SnapshotPoint GetCaretPoint(this ITextView textView)
        {
            return textView.Caret.Position.BufferPosition;
        }
    }
}
