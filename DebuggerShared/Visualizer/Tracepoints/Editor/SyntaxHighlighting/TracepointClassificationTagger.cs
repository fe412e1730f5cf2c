/*
 * Marks each brace-enclosed region of the tracepoint text with the bold curly-braces scope
 * classification. GetTags scans each requested span on its own, finds the outermost '{...}' groups
 * in that span's text, and wraps every group with one shared tag. Exceptions raised while building
 * the result are logged without showing error UI, and GetTags then returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Windows;
using DebuggerShared;
using DebuggerShared.Services.ErrorNotification;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.TracePoints.Editor.SyntaxHighlighting
{
    public class TracepointClassificationTagger : ITagger<ClassificationTag>
    {
        /// <summary>
        /// Built once from the registry and reused for every tag this tagger returns, since all of
        /// them carry the same classification.
        /// </summary>
        private readonly ClassificationTag _curlyBracesScopeTag;

        public TracepointClassificationTagger(IClassificationTypeRegistryService classificationTypeRegistry)
        {
            _curlyBracesScopeTag = new ClassificationTag(classificationTypeRegistry.GetClassificationType(TracepointTaggerFormats.CurlyBracesScopeFormatName));
        }

        public IEnumerable<ITagSpan<ClassificationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            try
            {
                return GetCurlyBracesSpans(spans).Select(scopeSpan => new TagSpan<ClassificationTag>(scopeSpan, _curlyBracesScopeTag));
            }
            catch(Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
                
                return null;
            }
        }

        private IEnumerable<SnapshotSpan> GetCurlyBracesSpans(IEnumerable<SnapshotSpan> spans)
        {
            // Spans are scanned independently, so a group that crosses a span boundary is matched
            // only within each piece.
            return spans.SelectMany(GetCurlyBracesSpans);
        }

        /// <summary>
        /// Counts nesting depth so that only outermost groups are yielded. In 'a{b{c}}d', depth
        /// rises at indexes 1 and 3 and returns to 0 at index 6, giving one span at offset 1 with
        /// length 6. A '}' at depth 0 is ignored.
        /// </summary>
        private static IEnumerable<SnapshotSpan> GetCurlyBracesSpans(SnapshotSpan span)
        {
            var spanText = span.GetText();
            var scopeDepth = 0;
            var currentScopeStart = -1;
            for(int charIndex = 0; charIndex < spanText.Length; charIndex++)
            {
                if(spanText[charIndex] == '{')
                {
                    if(scopeDepth == 0)
                    {
                        currentScopeStart = charIndex;
                    }
                    scopeDepth++;
                }

                if(spanText[charIndex] == '}' && scopeDepth > 0)
                {
                    scopeDepth--;
                    if(scopeDepth == 0)
                    {
                        // Offsets in spanText are relative to the span, so the span's start
                        // position is added to reach a snapshot position.
                        var currentCurlyBracesScopeSpan = new SnapshotSpan(new SnapshotPoint(span.Snapshot, span.Start.Position + currentScopeStart), charIndex - currentScopeStart + 1);
                        yield return currentCurlyBracesScopeSpan;
                        currentScopeStart = -1;
                    }
                }
            }

            // there was a missing closing brace
            if(scopeDepth > 0)
            {
                // The unclosed group runs from its opening brace to the end of the span. For
                // 'x{ab' that is offset 1 and length 3.
                var currentCurlyBracesScopeSpan = new SnapshotSpan(new SnapshotPoint(span.Snapshot, span.Start.Position + currentScopeStart), spanText.Length - currentScopeStart);
                yield return currentCurlyBracesScopeSpan;
            }
        }

        /// <summary>
        /// Nothing in this class raises the event, so tags change only through new GetTags calls.
        /// </summary>
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;
    }
}
