/*
 * Base for editor key events. Each wraps a WPF key event together with the character it produced
 * and the Shift and Ctrl state, all captured at construction. Equality compares the wrapped args
 * by reference and the other fields by value, so two events match only when built from the same
 * args object. Handled writes through to the wrapped args, which lets a subscriber claim a
 * keystroke.
 */
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text.Editor;
using System.Windows.Input;

namespace DebuggerShared.UI.CodeEditor
{
    public abstract class EditorKeyEvent : EditorEventBase
    {
        [NotNull]
        private readonly KeyEventArgs _originalArgs;

        private readonly char? _matchingCharacter;

        private readonly bool _isShiftPressed;

        private readonly bool _isCtrlPressed;

        public override bool Equals(object obj)
        {
            return Equals(obj as EditorKeyEvent);
        }

        protected bool Equals(EditorKeyEvent other)
        {
            // The related text view is not part of equality; only the args reference, the
            // character and the two modifier flags are compared.
            return other != null && ReferenceEquals(_originalArgs, other._originalArgs) && _matchingCharacter == other._matchingCharacter &&
                   _isShiftPressed.Equals(other._isShiftPressed) && _isCtrlPressed.Equals(other._isCtrlPressed);
        }

        public override int GetHashCode()
        {
            // The hash is built from the same four fields as Equals, so equal events hash alike;
            // 397 spreads the combined values.
            return (((_originalArgs.GetHashCode()*397) ^ _matchingCharacter.GetHashCode())*397 ^ _isShiftPressed.GetHashCode())*397 ^
                   _isCtrlPressed.GetHashCode();
        }

        public static bool operator ==(EditorKeyEvent left, EditorKeyEvent right)
        {
            // The static object.Equals handles null on either side before calling the virtual
            // Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(EditorKeyEvent left, EditorKeyEvent right)
        {
            return !Equals(left, right);
        }

        protected EditorKeyEvent(ITextView relatedTextView, KeyEventArgs originalArgs, char? matchingCharacter,
                                 bool isShiftPressed, bool isCtrlPressed)
            : base(relatedTextView)
        {
            _originalArgs = originalArgs;
            _matchingCharacter = matchingCharacter;
            _isShiftPressed = isShiftPressed;
            _isCtrlPressed = isCtrlPressed;
        }

        public char? MatchingCharacter
        {
            get { return _matchingCharacter; }
        }

        public bool Handled
        {
            get { return OriginalArgs.Handled; }
            // Setting this changes the shared KeyEventArgs, so every other holder of the same args
            // sees the change.
            set { OriginalArgs.Handled = value; }
        }

        public Key Key
        {
            get { return OriginalArgs.Key; }
        }

        public KeyEventArgs OriginalArgs
        {
            get { return _originalArgs; }
        }

        public bool IsShiftPressed
        {
            get { return _isShiftPressed; }
        }

        public bool IsCtrlPressed
        {
            get { return _isCtrlPressed; }
        }
    }
}
