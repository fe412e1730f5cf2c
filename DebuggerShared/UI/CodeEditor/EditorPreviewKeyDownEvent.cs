/*
 * Preview key-down event published for an editor text view. It carries the key args, the resolved
 * character and the Shift and Ctrl state, and all its behaviour is in the base event.
 */
using Microsoft.VisualStudio.Text.Editor;
using System.Windows.Input;

namespace DebuggerShared.UI.CodeEditor
{
    public class EditorPreviewKeyDownEvent : EditorKeyEvent
    {
        public EditorPreviewKeyDownEvent(ITextView relatedTextView, KeyEventArgs originalArgs, char? matchingCharacter,
                                         bool isShiftPressed, bool isCtrlPressed)
            : base(relatedTextView, originalArgs, matchingCharacter, isShiftPressed, isCtrlPressed)
        { }
    }
}
