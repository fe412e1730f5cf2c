/*
 * Builds the completion list for a small expression editor. CalculateCompletionItems asks the
 * virtual GetSemanticPosition for a semantic model and position, and passes the buffer text and
 * caret offset from the GetTargetString and GetTargetStringPosition hooks to the hints service. It
 * turns the returned symbols into completions with glyphs and attaches them to the identifier span
 * found by GetApplicableTo. Subclasses change where the expression is resolved, or which text is
 * looked up, by overriding those three virtual hooks.
 */
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.Glyph;
using Microsoft.VisualStudio.Language.Intellisense;
using Microsoft.VisualStudio.Text;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.UI.CodeEditor
{
    /// <summary>
    /// Fills a completion session of one of the extension's editors: the editor's text (the target
    /// string) is looked up as a C# expression at the place the debugger is stopped, and the symbols
    /// found there become completions with their glyphs.
    /// </summary>
    public class DefaultEditorCompletionStrategy
    {
        /// <summary>
        /// Used as both the moniker and the display name of every set this class builds.
        /// </summary>
        private const string CompletionSetName = "SolvaVex";

        private readonly IEditorIntellisenseHintsService _intellisenseHintsService;
        private readonly IGlyphProvider _glyphService;

        public DefaultEditorCompletionStrategy(EditorContentType contentType, IEditorIntellisenseHintsService intellisenseHintsService,
            IGlyphProvider glyphService, DebugController debugController)
        {
            ContentType = contentType;
            _intellisenseHintsService = intellisenseHintsService;
            _glyphService = glyphService;
            DebugController = debugController;
        }

        public EditorContentType ContentType { get; private set; }

        protected DebugController DebugController { get; private set; }

        /// <summary>
        /// Returns an empty set without querying anything in three cases: the trigger point cannot
        /// be mapped to the view's own buffer, no semantic position is available, or the position
        /// has no model.
        /// </summary>
        public virtual CompletionSet CalculateCompletionItems(ICompletionSession session)
        {
            var snapshot = session.TextView.TextBuffer.CurrentSnapshot;
            var triggerPoint = session.GetTriggerPoint(session.TextView.TextBuffer);
            var semanticPosition = GetSemanticPosition();
            if (triggerPoint == null || semanticPosition == null || semanticPosition.SemanticModel == null)
            {
                return new CompletionSet();
            }

            // An offset into the current snapshot; it is passed to both target-string hooks and to
            // GetApplicableTo.
            var sessionTriggerPosition = triggerPoint.GetPosition(snapshot);
            var completionData = _intellisenseHintsService.GetAvailableSymbols(new IntellisenseSymbolsLookupParams
            {
                SemanticModel = semanticPosition.SemanticModel,
                PositionInModel = semanticPosition.DebuggerPosition,
                IntellisenseTargetString = GetTargetString(session, sessionTriggerPosition),
                PositionInTargetString = GetTargetStringPosition(session, sessionTriggerPosition)
            });

            // Several symbols can share a display text, such as overloads of one method. GroupBy
            // keeps the first completion of each name so that each name appears once, and the list
            // is then sorted. Example: Foo(), Foo(int) and Bar give the list Bar, Foo.
            var completions = completionData.Symbols
                .Select(_glyphService.CreateCompletionWithGlyph)
                .GroupBy(completion => completion.DisplayText)
                .Select(group => group.First())
                .OrderBy(completion => completion.DisplayText)
                .ToList();

            // The final argument is an empty list of completion builders.
            return new CompletionSet(CompletionSetName, CompletionSetName, GetApplicableTo(snapshot, sessionTriggerPosition), completions, Enumerable.Empty<Completion>());
        }

        /// <summary>
        /// The semantic model and position the typed expression is looked up at: by default where the
        /// debugger is stopped.
        /// </summary>
        protected virtual SemanticPosition GetSemanticPosition()
        {
            // Returns null when the debugger cannot evaluate expressions now or has no parse data,
            // which makes CalculateCompletionItems return an empty set.
            return DebugController.CanEvaluateExpressionsNow() ? DebugController.GetUpdatedParseData()?.SemanticPosition : null;
        }

        protected virtual string GetTargetString(ICompletionSession session, int sessionTriggerPosition)
        {
            // By default the whole buffer is the expression, and the trigger position plays no
            // part.
            return session.TextView.TextBuffer.CurrentSnapshot.GetText();
        }

        protected virtual int GetTargetStringPosition(ICompletionSession session, int sessionTriggerPosition)
        {
            // Points at the character just before the caret. With 'a.b.c' typed and the caret at
            // 5, the position is 4, which is the 'c' just typed.
            return sessionTriggerPosition - 1;
        }

        /// <summary>
        /// The identifier being typed, up to the trigger point: the span the chosen completion replaces.
        /// </summary>
        private static ITrackingSpan GetApplicableTo(ITextSnapshot snapshot, int sessionTriggerPosition)
        {
            // Walks left from the trigger point over identifier characters. Example: in 'obj.Na'
            // with the trigger at 6, start goes from 6 to 4, so the span covers 'Na' (length 2),
            // and a commit replaces it.
            var start = sessionTriggerPosition;
            while (start > 0 && IsIdentifierCharacter(snapshot[start - 1]))
            {
                start--;
            }
            // EdgeInclusive lets the span grow as more characters are typed at its end.
            return snapshot.CreateTrackingSpan(start, sessionTriggerPosition - start, SpanTrackingMode.EdgeInclusive);
        }

        private static bool IsIdentifierCharacter(char c)
        {
            // '@' counts as part of an identifier, so a verbatim identifier such as @class is
            // replaced whole.
            return char.IsLetterOrDigit(c) || c == '_' || c == '@';
        }
    }
}
