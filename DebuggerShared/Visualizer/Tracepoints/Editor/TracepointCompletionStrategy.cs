/*
 * Supplies the tracepoint-specific inputs for completion: the text typed since the nearest opening
 * brace before the trigger point, the position within that text, and the breakpoint being edited.
 * Both target-string overrides scan backward through CalculateTargetStringParameters. Because of
 * this they always agree on where the expression starts.
 */
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.UI.CodeEditor;
using SolvaVex.Infrastructure.Common;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Shell;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.TracePoints.Editor
{
    public class TracepointCompletionStrategy : AbstractBreakpointsEditorComletionStrategy
    {
        private readonly TracepointEditorWindowController _tracepointController;

        /// <summary>
        /// Offset and character count of the expression text inside the current brace, measured in
        /// the text view's snapshot.
        /// </summary>
        private struct TargetStringParameters
        {
            public int Length { get; set; }

            public int StartIndex { get; set; }
        }

        public TracepointCompletionStrategy(IRoslynServices roslynServices, TracepointEditorWindowController tracepointController, IEditorIntellisenseHintsService intellisenseHintsService, DebuggerShared.Visualizer.Glyph.IGlyphProvider glyphService, DebugController debugController)
            : base(TracepointEditorCSharpType.Instance, intellisenseHintsService, glyphService, debugController, roslynServices)
        {
            RoslynServices = roslynServices;
            _tracepointController = tracepointController;
        }

        /// <summary>
        /// Walks left from the character before the trigger until it meets '{', counting the
        /// characters passed. For text 'x {ab' with trigger 5, it passes 'b' and 'a' and stops at
        /// index 2, giving Length 2 and StartIndex 3. A '{' must lie before the trigger position.
        /// </summary>
        private static TargetStringParameters CalculateTargetStringParameters(ICompletionSession session, int sessionTriggerPosition)
        {
            var numOfCharsInString = 0;
            var curlyBracketIndex = sessionTriggerPosition - 1;
            while (session.TextView.TextSnapshot.CharAt(curlyBracketIndex) != '{')
            {
                curlyBracketIndex--;
                numOfCharsInString++;
            }

            return new TargetStringParameters() { Length = numOfCharsInString, StartIndex = curlyBracketIndex + 1 };
        }

        protected override string GetTargetString(ICompletionSession session, int sessionTriggerPosition)
        {
            TargetStringParameters target = CalculateTargetStringParameters(session, sessionTriggerPosition);
            // When the brace sits right before the trigger, Length is 0 and this returns an empty
            // string.
            return session.TextView.TextSnapshot.GetText(target.StartIndex, target.Length);
        }

        protected override int GetTargetStringPosition(ICompletionSession session, int sessionTriggerPosition)
        {
            TargetStringParameters target = CalculateTargetStringParameters(session, sessionTriggerPosition);
            // Index of the last typed character relative to the expression start. For 'ab' this is
            // 1, and it is -1 when nothing follows the brace yet.
            return target.Length - 1;
        }

        protected override BreakpointInfoBase GetCurrentlyEditedBreakpoint()
        {
            return _tracepointController.CurrentlyEditedBreakpoint;
        }
    }
}
