using System.Windows.Input;
using Microsoft.VisualStudio.Text.Editor;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// Decides, for a key typed in one of the extension's editors, whether completion opens, whether an
    /// open completion commits, and whether the committing key is then swallowed. By default a letter,
    /// '_' or '.' opens completion; Tab, Enter or a C# punctuation key commits it; Tab and Enter are
    /// swallowed, other commit keys are typed after the committed item.
    /// </summary>
    public class DefaultEditorIntellisenseControllerStrategy
    {
        private const string CommitCharacters = " .,;:()[]{}<>=+-*/%&|^!?~\"'";

        public DefaultEditorIntellisenseControllerStrategy(IVsProperties vsProperties)
        {
            VsProperties = vsProperties;
        }

        protected IVsProperties VsProperties { get; private set; }

        public virtual bool ShouldTriggerCompletion(IntellisenseSessionEventData sessionData, ITextView forTextView)
        {
            return IsCompletionTriggerCharacter(sessionData);
        }

        public bool ShouldCommitCompletion(IntellisenseSessionEventData sessionData)
        {
            return sessionData.HasActiveCompletionSession && IsCompletionCommitCharacter(sessionData);
        }

        public virtual bool IsCompletionCommitHandled(IntellisenseSessionEventData sessionData)
        {
            return IsTabOrEnter(sessionData.Key);
        }

        protected bool IsCompletionTriggerCharacter(IntellisenseSessionEventData sessionData)
        {
            if (sessionData.HasActiveCompletionSession || sessionData.IsCtrlPressed || !sessionData.MatchingCharacter.HasValue)
            {
                return false;
            }
            var c = sessionData.MatchingCharacter.Value;
            return char.IsLetter(c) || c == '_' || c == '.';
        }

        protected virtual bool IsCompletionCommitCharacter(IntellisenseSessionEventData sessionData)
        {
            return IsTabOrEnter(sessionData.Key) ||
                   (sessionData.MatchingCharacter.HasValue && CommitCharacters.IndexOf(sessionData.MatchingCharacter.Value) >= 0);
        }

        private static bool IsTabOrEnter(Key key)
        {
            return key == Key.Tab || key == Key.Return;
        }
    }
}
