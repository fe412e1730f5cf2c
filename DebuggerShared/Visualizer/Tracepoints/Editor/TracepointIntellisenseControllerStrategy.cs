/*
 * Decides when completion starts and commits in the tracepoint editor. Completion opens on a
 * trigger character only when two things hold: the caret sits inside an unclosed '{', and either
 * expressions can be evaluated now or VisualStudioServices.PreVS14 is false. A typed '}' commits
 * an open session, and IsCompletionCommitHandled then always reports '}' as unhandled.
 */
using DebuggerShared.UI.CodeEditor;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Visualizer.Controller;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using EditorUtils;
using DebuggerShared;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Visualizer.TracePoints.Editor
{
    public class TracepointIntellisenseControllerStrategy : DefaultEditorIntellisenseControllerStrategy
    {
        private const char OpeningBrace = '{';
        private const char ClosingBrace = '}';

        private readonly DebugController _debugController;

        public TracepointIntellisenseControllerStrategy(DebugController debugController, IVsProperties vsProperties) : base(vsProperties)
        {
            _debugController = debugController;
        }

        public override bool ShouldTriggerCompletion(IntellisenseSessionEventData sessionData, ITextView forTextView)
        {
            if (IsInDebugMode || !VisualStudioServices.PreVS14)
            {
                if (IsCompletionTriggerCharacter(sessionData))
                {
                    return IsCaretInCurlyBracesScope(forTextView);
                }
            }

            return false;
        }

        /// <summary>
        /// True only while DebugController reports that expressions can be evaluated at this
        /// moment.
        /// </summary>
        private bool IsInDebugMode => _debugController.CanEvaluateExpressionsNow();

        protected override bool IsCompletionCommitCharacter(IntellisenseSessionEventData sessionData)
        {
            // A '}' counts as a commit only while a session is active. Typing it with no
            // completion list open changes nothing here.
            return (base.IsCompletionCommitCharacter(sessionData) || (sessionData.HasActiveCompletionSession && sessionData.MatchingCharacter == ClosingBrace));
        }

        public override bool IsCompletionCommitHandled(IntellisenseSessionEventData sessionData)
        {
            // A '}' is always reported as unhandled, whatever the base would decide. Every other
            // character defers to the base.
            return (sessionData.MatchingCharacter != ClosingBrace && base.IsCompletionCommitHandled(sessionData));
        }

        /// <summary>
        /// Scans backward from the character before the caret, pairing braces. Each '}' adds one
        /// closed scope to skip, and each '{' either cancels one of those or, when none are
        /// pending, marks the caret as inside braces. With '{a} {b' and the caret at the end, the
        /// scan passes 'b' and meets '{' with a count of 0, so the result is true. With '{a}', '}'
        /// raises the count to 1 and '{' lowers it to 0, so the result is false.
        /// </summary>
        private bool IsCaretInCurlyBracesScope(ITextView forTextView)
        {
            var numberOfCharsCounter = forTextView.GetCaretPoint().Position;
            numberOfCharsCounter--;

            var editorText = forTextView.TextSnapshot.GetText();

            var isCaretInCurlyBraces = false;
            char? lastCharacter = null;
            var numberOfNonClosedOpeningBraces = 0;

            // With the caret at position 0, the loop never runs and the result is false.
            while (numberOfCharsCounter >= 0)
            {
                var c = editorText[numberOfCharsCounter];
                if (c == OpeningBrace)
                {
                    if ((lastCharacter != ClosingBrace) && (numberOfNonClosedOpeningBraces <= 0))
                    {
                        isCaretInCurlyBraces = true;
                        break;
                    }
                    else
                    {
                        lastCharacter = OpeningBrace;
                        numberOfNonClosedOpeningBraces--;
                    }
                }
                else if (c == ClosingBrace)
                {
                    lastCharacter = ClosingBrace;
                    numberOfNonClosedOpeningBraces++;
                }

                numberOfCharsCounter--;
            }

            return isCaretInCurlyBraces;
        }
    }
}
