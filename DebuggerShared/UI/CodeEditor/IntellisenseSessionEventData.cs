/*
 * Key event enriched for IntelliSense handling. It copies a base key event, adds whether a
 * completion session is active and which phase produced it, and carries a per-type bag of extra
 * objects. Equality extends the base key event's equality with the session flag only; the event
 * kind and the bag are ignored.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.UI.CodeEditor
{
    public class IntellisenseSessionEventData : EditorKeyEvent
    {
        public enum Kind
        {
            KeyDown,
            KeyUp,
            PreviewKeyUp,
            PreviewKeyDown,
            SessionEnd
        }

        private readonly bool _hasActiveCompletionSession;

        private readonly Kind _eventKind;

        /// <summary>
        /// Holds at most one object per type key; the key is the generic type argument, not the
        /// object's runtime type.
        /// </summary>
        private readonly Dictionary<Type, object> _instancesByType = new Dictionary<Type, object>();

        public IntellisenseSessionEventData(EditorKeyEvent baseData, bool hasActiveCompletionSession, Kind eventKind)
            : base(baseData.RelatedTextView, baseData.OriginalArgs, baseData.MatchingCharacter,
                   baseData.IsShiftPressed, baseData.IsCtrlPressed)
        {
            _hasActiveCompletionSession = hasActiveCompletionSession;
            _eventKind = eventKind;
        }

        public bool HasActiveCompletionSession
        {
            get { return _hasActiveCompletionSession; }
        }

        public Kind EventKind
        {
            get { return _eventKind; }
        }

        public IntellisenseSessionEventData AddInstance<T>(T instance)
        {
            // Adding a second instance under the same T throws ArgumentException. Returning this
            // allows chained calls.
            _instancesByType.Add(typeof(T), instance);
            return this;
        }

        public T GetInstance<T>()
        {
            object result;
            // A missing type yields default(T), which is null for reference types.
            // AddInstance<object>(s) is not found by GetInstance<string>().
            return _instancesByType.TryGetValue(typeof(T), out result) ? (T)result : default(T);
        }

        public override string ToString()
        {
            // The key and the event kind are left out of this text.
            return string.Format("Character: {0}, Shift is pressed: {1}, Ctrl is pressed: {2}, has active session: {3}",
                                 MatchingCharacter, IsShiftPressed, IsCtrlPressed,
                                 HasActiveCompletionSession
                );
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as IntellisenseSessionEventData);
        }

        protected bool Equals(IntellisenseSessionEventData other)
        {
            return other != null && base.Equals(other) &&
                   HasActiveCompletionSession == other.HasActiveCompletionSession;
        }

        public override int GetHashCode()
        {
            // Combines the base hash with the session flag, matching the fields Equals compares.
            return (base.GetHashCode() * 397) ^ HasActiveCompletionSession.GetHashCode();
        }

        public static bool operator ==(IntellisenseSessionEventData left, IntellisenseSessionEventData right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(IntellisenseSessionEventData left, IntellisenseSessionEventData right)
        {
            return !Equals(left, right);
        }
    }
}
