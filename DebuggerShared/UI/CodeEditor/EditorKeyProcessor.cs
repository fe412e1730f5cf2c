/*
 * Turns keystrokes in an embedded editor view into editor actions. Each key phase is first
 * published to the event aggregator. For key-down, the key is acted on only if no subscriber
 * marked it handled. Keys are mapped to characters through Win32 ToUnicode with the current
 * keyboard state. A key that yields a character goes to character handling (Backspace, Ctrl
 * shortcuts or plain insertion), and any other key goes to navigation and deletion handling.
 * Protected virtual hooks let subclasses replace single behaviours.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;
using DebuggerShared.Services.ErrorNotification;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Operations;

namespace DebuggerShared.UI.CodeEditor
{
    public class EditorKeyProcessor : KeyProcessor
    {
        /// <summary>
        /// Win32 mapping modes for MapVirtualKey; only the virtual-key-to-scan-code mode is used
        /// here.
        /// </summary>
        public enum MapType : uint
        {
            MAPVK_VK_TO_VSC = 0x0,

            MAPVK_VSC_TO_VK = 0x1,

            MAPVK_VK_TO_CHAR = 0x2,

            MAPVK_VSC_TO_VK_EX = 0x3
        }

        /// <summary>
        /// Writes the UTF-16 output for a virtual key, given its scan code and a 256-byte key
        /// state. It returns a negative value for a dead key, 0 when there is no character, and
        /// otherwise the number of characters written.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern int ToUnicode(uint wVirtKey, uint wScanCode, byte[] lpKeyState,
                                            [Out, MarshalAs(UnmanagedType.LPWStr)] StringBuilder pwszBuff,
                                            int cchBuff, uint wFlags);

        /// <summary>
        /// Fills the 256-byte array with the calling thread's current key states.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool GetKeyboardState(byte[] lpKeyState);

        [DllImport("user32.dll")]
        private static extern uint MapVirtualKey(uint uCode, MapType uMapType);

        [NotNull]
        private readonly IEditorOperations _editorOperations;

        private readonly EditorEventAggregator _eventAggregator;

        [NotNull]
        private readonly ITextBuffer _textBuffer;

        /// <summary>
        /// When true, Return and Enter go to character handling and so insert text; otherwise they
        /// fall through to non-character handling.
        /// </summary>
        private readonly bool _isMultiline;

        /// <summary>
        /// Throws on a null operations object or aggregator. The text buffer is read once from the
        /// view here and is not refreshed later.
        /// </summary>
        internal EditorKeyProcessor([NotNull] IEditorOperations editorOperations,
            [NotNull] EditorEventAggregator eventAggregator, bool isMultiline = false)
        {
            if (editorOperations == null)
            {
                throw new ArgumentNullException("editorOperations");
            }

            if (eventAggregator == null)
            {
                throw new ArgumentNullException("eventAggregator");
            }

            _editorOperations = editorOperations;
            _eventAggregator = eventAggregator;
            _textBuffer = editorOperations.TextView.TextBuffer;
            _isMultiline = isMultiline;
        }

        /// <summary>
        /// Resolves a WPF key to the character the current layout and modifier state would type, or
        /// null when there is none.
        /// </summary>
        public static char? GetCharFromKey(Key key)
        {
            var ch = ' ';

            var virtualKey = KeyInterop.VirtualKeyFromKey(key);
            var keyboardState = new byte[256];
            GetKeyboardState(keyboardState);

            uint scanCode = MapVirtualKey((uint)virtualKey, MapType.MAPVK_VK_TO_VSC);
            // The buffer holds two characters but only the first is returned, so a key producing
            // two UTF-16 units yields just the first.
            var stringBuilder = new StringBuilder(2);

            var result = ToUnicode((uint)virtualKey, scanCode, keyboardState, stringBuilder, stringBuilder.Capacity, 0x4);
            switch (result)
            {
                // -1 is a dead key and 0 means no translation; both give null, which sends
                // key-down to non-character handling.
                case -1:
                    return null;
                case 0:
                    return null;
                default:
                    ch = stringBuilder[0];
                    break;
            }

            return ch;
        }

        protected IEditorOperations EditorOperations
        {
            get { return _editorOperations; }
        }

        /// <summary>
        /// Subscribers see the event before any built-in handling and can claim the key through
        /// Handled. Enter on a single-line processor reaches ProcessNonCharacterKey, which has no
        /// case for it, so it stays unhandled.
        /// </summary>
        public override void KeyDown(KeyEventArgs args)
        {
            base.KeyDown(args);
            var character = GetCharFromKey(args.Key);
            EventAggregator.Publish(new EditorKeyDownEvent(EditorOperations.TextView, args, character, IsShiftKeyDown, IsCtrlKeyDown));
            if (!args.Handled)
            {
                if (character.HasValue && (_isMultiline || (!args.Key.Equals(Key.Return) && !args.Key.Equals(Key.Enter))) &&
                    !args.Key.Equals(Key.Escape))
                {
                    args.Handled = ProcessCharacterKey(character.Value, args.Key);
                }
                else
                {
                    args.Handled = ProcessNonCharacterKey(args);
                }
            }
        }

        /// <summary>
        /// Order matters: subclass-specific handling, then Ctrl shortcuts, then insertion. Ctrl
        /// together with Alt counts as typing, because Windows reports AltGr as Ctrl+Alt. Ctrl+5
        /// passes InsertTextWhenCtrlKeyDown and is inserted as text.
        /// </summary>
        private bool ProcessCharacterKey(char character, Key key)
        {
            if (TrySpecificCharactersProcessing(character, key))
            {
                return true;
            }

            if (IsCtrlKeyDown && !IsAltDown && !InsertTextWhenCtrlKeyDown(key))
            {
                return ProcessCtrlModifiedCharacterKey(character, key);
            }

            _editorOperations.InsertText(character.ToString(CultureInfo.CurrentUICulture));
            return true;
        }

        /// <summary>
        /// By default only Backspace is consumed; returning false lets the key go on to Ctrl and
        /// insertion handling.
        /// </summary>
        protected virtual bool TrySpecificCharactersProcessing(char character, Key key)
        {
            return key == Key.Back && EditorOperations.Backspace();
        }

        /// <summary>
        /// Digits, numpad keys, numpad operators and the OEM punctuation keys still insert text
        /// while Ctrl is held.
        /// </summary>
        private bool InsertTextWhenCtrlKeyDown(Key key)
        {
            if (Key.D0 <= key && key <= Key.D9)
            {
                return true;
            }
            if (Key.NumPad0 <= key && key <= Key.NumPad9)
            {
                return true;
            }
            if (Key.Separator == key)
            {
                return true;
            }
            if (Key.Subtract == key)
            {
                return true;
            }
            if (Key.Decimal == key)
            {
                return true;
            }
            if (Key.Divide == key)
            {
                return true;
            }
            // This range depends on the ordering of the WPF Key enum, from OemSemicolon through
            // Oem102.
            if (Key.OemSemicolon <= key && key <= Key.Oem102)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Cut and paste run only when the editor reports they are possible. Any other Ctrl key
        /// returns false, which leaves the key unhandled.
        /// </summary>
        protected virtual bool ProcessCtrlModifiedCharacterKey(char value, Key key)
        {
            switch (key)
            {
                case Key.X:
                    if (EditorOperations.CanCut)
                    {
                        return EditorOperations.CutSelection();
                    }
                    break;

                case Key.C:
                    return EditorOperations.CopySelection();

                case Key.V:
                    if (EditorOperations.CanPaste)
                    {
                        return EditorOperations.Paste();
                    }
                    break;

                case Key.A:
                    EditorOperations.SelectAll();
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Handles keys that produced no character; any key not listed returns false and stays
        /// unhandled.
        /// </summary>
        private bool ProcessNonCharacterKey(KeyEventArgs args)
        {
            switch (args.Key)
            {
                case Key.Space:
                    EditorOperations.InsertText(" ");
                    return true;

                case Key.End:
                case Key.Home:
                    return ProcessMovingToEdgeIfPossible(args.Key == Key.End);

                case Key.Left:
                case Key.Right:
                    return ProcessDirectionalMovementIfPossible(args.Key == Key.Left);

                case Key.Back:
                case Key.Delete:
                    return ProcessDirectionalDeletionIfPossible(args.Key == Key.Back);
            }

            return false;
        }

        /// <summary>
        /// true means End and false means Home; a held Shift extends the selection.
        /// </summary>
        protected virtual bool ProcessMovingToEdgeIfPossible(bool isToEndOrToBeginning)
        {
            if (isToEndOrToBeginning)
            {
                EditorOperations.MoveToEndOfLine(IsShiftKeyDown);
            }
            else
            {
                EditorOperations.MoveToStartOfLine(IsShiftKeyDown);
            }

            return true;
        }

        /// <summary>
        /// true means Left and false means Right; a held Shift extends the selection.
        /// </summary>
        protected virtual bool ProcessDirectionalMovementIfPossible(bool isLeftOrRight)
        {
            if (isLeftOrRight)
            {
                EditorOperations.MoveToPreviousCharacter(IsShiftKeyDown);
            }
            else
            {
                EditorOperations.MoveToNextCharacter(IsShiftKeyDown);
            }

            return true;
        }

        /// <summary>
        /// With a selection, both keys delete it. Without one, Delete removes the next character
        /// and Backspace the previous one.
        /// </summary>
        protected virtual bool ProcessDirectionalDeletionIfPossible(bool isDeletionBackwards)
        {
            return !string.IsNullOrEmpty(EditorOperations.SelectedText) || !isDeletionBackwards
                       ? EditorOperations.Delete()
                       : EditorOperations.Backspace();
        }

        /// <summary>
        /// Key-up and both preview phases are only published, with no built-in handling.
        /// </summary>
        public override void KeyUp(KeyEventArgs args)
        {
            base.KeyUp(args);
            var character = GetCharFromKey(args.Key);
            EventAggregator.Publish(new EditorKeyUpEvent(EditorOperations.TextView, args, character, IsShiftKeyDown, IsCtrlKeyDown));
        }

        public override void PreviewKeyUp(KeyEventArgs args)
        {
            base.PreviewKeyUp(args);
            var character = GetCharFromKey(args.Key);
            EventAggregator.Publish(new EditorPreviewKeyUpEvent(EditorOperations.TextView, args, character, IsShiftKeyDown, IsCtrlKeyDown));
        }

        public override void PreviewKeyDown(KeyEventArgs args)
        {
            base.PreviewKeyDown(args);
            var character = GetCharFromKey(args.Key);
            EventAggregator.Publish(new EditorPreviewKeyDownEvent(EditorOperations.TextView, args, character, IsShiftKeyDown,
                                                                  IsCtrlKeyDown));
        }

        protected bool IsShiftKeyDown
        {
            // The modifier properties read the live keyboard state when queried, not state stored
            // in the event args.
            get { return Keyboard.IsKeyDown(Key.RightShift) || Keyboard.IsKeyDown(Key.LeftShift); }
        }

        protected bool IsCtrlKeyDown
        {
            get { return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl); }
        }

        protected bool IsAltDown
        {
            get { return Keyboard.IsKeyDown(Key.RightAlt) || Keyboard.IsKeyDown(Key.LeftAlt); }
        }

        protected ITextBuffer TextBuffer
        {
            get { return _textBuffer; }
        }

        public EditorEventAggregator EventAggregator
        {
            get { return _eventAggregator; }
        }
    }
}
