/*
 * Keeps a list of code ranges for each view and reports them to the editor as classification tags,
 * so that those ranges show as highlighted. ContextClassifierProvider is the tagger provider for
 * C# views: it resolves the classification type once and stores one ContextClassifier in each
 * view's properties. SetContextSpans replaces the ranges and raises TagsChanged for both the old
 * and the new ones. The editor then calls GetTags again, which removes stale highlights and draws
 * new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Classification;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Services.ErrorNotification;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.ContextActions
{
    public class ContextClassifier : ITagger<ClassificationTag>
    {
        #region Fields

        private readonly IClassificationType _classificationType;
        private readonly ITextView _textView;
        private List<SnapshotSpan> _spans;

        #endregion

        /// <summary>
        /// Starting with an empty handler lets SetContextSpans raise the event without a null
        /// check, even when the editor has not subscribed.
        /// </summary>
        public event EventHandler<SnapshotSpanEventArgs> TagsChanged = (a, b) => { };


        #region Ctor

        internal ContextClassifier(ITextView textView, IClassificationType classificationType)
        {
            _textView = textView;
            _classificationType = classificationType;
            _spans = new List<SnapshotSpan>();
        }

        #endregion

        #region Properties

        public ITextView TextView
        {
            get
            {
                return _textView;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Replaces the whole set of ranges. Old ranges are included in the notification so that
        /// their highlight is cleared. Every range is first moved to the view's current snapshot,
        /// because stored spans may belong to an older one. An empty sequence clears all
        /// highlights.
        /// </summary>
        public void SetContextSpans(IEnumerable<SnapshotSpan> spans)
        {
            var oldSpans = _spans;
            _spans = spans.ToList();
            var translated = oldSpans.Concat(spans).Select(s => s.TranslateTo(TextView.TextSnapshot, SpanTrackingMode.EdgeInclusive)).ToList();
            translated.ForEach(s =>
            {
                TagsChanged(this, new SnapshotSpanEventArgs(s));
            });
        }

        /// <summary>
        /// This is an iterator, so it runs only when enumerated. It yields nothing while no ranges
        /// are stored or when the request is empty.
        /// </summary>
        public IEnumerable<ITagSpan<ClassificationTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (_spans.Any())
            {
                if (!spans.Any())
                {
                    yield break;
                }
                // Move to CurrentSpan's Snapshot if different
                if (spans.First().Snapshot != _spans.First().Snapshot)
                {
                    // The stored ranges are overwritten with their translated versions, so later
                    // requests on the same snapshot skip the translation.
                    _spans = _spans.Select(s => s.TranslateTo(spans.First().Snapshot, SpanTrackingMode.EdgeInclusive))
                        .ToList();
                }

                // Create modified SnapSpan behind the scenes to cast a much wider net over NormalizedSpanCollection
                // This is so we don't miss any Context Spans within NormalizedSpanCollection for some reason
                // Any unneeded tags will still get filtered out by IntersectsWith(); and since CodeBlock collection
                // is fairly small (only for the .CS file that's open) this should not effect performance too much
                var request = new SnapshotSpan(spans[0].Start, spans[spans.Count - 1].End);


                // Loop through our context spans to see which ones match the NormalizedSpanCollection
                foreach (var contextSpan in _spans)
                {
                    // Every stored range that touches the request, from the first requested start
                    // to the last requested end, is tagged whole and not clipped. For example,
                    // with requested pieces 10–20 and 50–60, a stored range 30–40 lies between
                    // them and is still returned.
                    if (contextSpan.IntersectsWith(request))
                    {
                        yield return new TagSpan<ClassificationTag>(contextSpan,
                                                                    new ClassificationTag(_classificationType));

                    }
                }
            }
        }

        #endregion

    }

    #region Provider definition

    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("csharp")]
    [TagType(typeof(ClassificationTag))]
    public class ContextClassifierProvider : IViewTaggerProvider
    {
        private const string ClassificationType = "ContextClassification";

        #region classification type definition export
        [Export(typeof(ClassificationTypeDefinition))]
        [Name(ClassificationType)]
        internal static ClassificationTypeDefinition underlineClassificationType = null;
        #endregion

        #region ClassificationTypes
        static IClassificationType ContextClassification;
        #endregion

        #region classifier provider import

        [Import]
        internal IClassificationTypeRegistryService ClassificationRegistry;

        #endregion

        public ITagger<T> CreateTagger<T>(ITextView textView, ITextBuffer buffer) where T : ITag
        {
            try
            {
                // Only the view's own top buffer gets a tagger; any other buffer gets none.
                if (textView.TextBuffer != buffer)
                {
                    return null;
                }

                // The cast gives null when T is not ClassificationTag. Errors are logged without
                // showing any UI, and the method returns null instead of throwing.
                return GetClassifierForView(textView) as ITagger<T>;
            }
            catch (Exception exc)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exc.Message, exc);
                return null;
            }
        }

        public ContextClassifier GetClassifierForView(ITextView view)
        {
            if (ContextClassification == null)
            {
                ContextClassification = ClassificationRegistry.GetClassificationType(ClassificationType);
            }

            // There is one classifier per view, so every lookup for a view, including the one made
            // by CreateTagger, returns the instance the editor queries. The registry lookup above
            // runs only once, and its result is kept in a static field shared by all views.
            return view.Properties.GetOrCreateSingletonProperty(() => new ContextClassifier(view, ContextClassification));
        }

    }
    #endregion
}
