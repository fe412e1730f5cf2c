/*
 * Keeps the spans and tags of one text view and serves them to the editor as a tagger. Visualize
 * and Clear first translate every stored span to the view's current snapshot, then add or remove
 * entries and raise TagsChanged for each affected span so the editor asks again. Since every
 * update translates all entries together, they always share one snapshot. GetTags translates them
 * lazily when the editor asks about a newer snapshot, then returns the entries that cross the
 * requested range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using DebuggerShared.Roslyn;
using EditorUtils;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud
{
    internal class HudTaggerBase<TTag> : ITagger<TTag>, ITextViewVisualization<TTag> where TTag : ITag
    {
        readonly ITextView _view;
        readonly List<Entry> _entries = new List<Entry>();

        protected HudTaggerBase(ITextView view)
        {
            _view = view;
        }

        public IEnumerable<ITagSpan<TTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            try
            {
                var tagSpans = new List<ITagSpan<TTag>>();

                // Checking only the first entry's snapshot is enough because all entries are kept
                // on the same snapshot.
                if (!_entries.Any() || !spans.Any())
                    return tagSpans;

                if (spans.First().Snapshot != _entries.First().Span.Snapshot)
                    UpdateSpansToSnapshot(spans.First().Snapshot);

                // One span from the first requested start to the last requested end, so entries
                // lying in gaps between the requested spans are returned too.
                var request = new SnapshotSpan(spans[0].Start, spans[spans.Count - 1].End);
                foreach (var entry in _entries.Where(e => e.Span.IntersectsWith(request)))
                    tagSpans.Add(new TagSpan<TTag>(entry.Span, entry.Tag));

                return tagSpans;
            }
            catch (Exception ex)
            {
                // The error is logged without showing UI, and the editor gets an empty result
                // instead of the exception.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failure in TTagger.GetTags", ex);
                return Enumerable.Empty<ITagSpan<TTag>>();
            }
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        public void Visualize(IEnumerable<KeyValuePair<VisualizationTarget, TTag>> targets)
        {
            UpdateSpansToSnapshot(_view.TextSnapshot);

            targets.ForEach(t =>
            {
                var snapshotSpan = ToSnapshotSpan(t.Key.TextSpan);

                _entries.Add(new Entry { Span = snapshotSpan, Tag = t.Value });
                TagsChanged.Raise(this, new SnapshotSpanEventArgs(snapshotSpan));
            });
        }

        public void Clear(IEnumerable<VisualizationTarget> targets)
        {
            UpdateSpansToSnapshot(_view.TextSnapshot);

            targets.Select(t => t.TextSpan.ToVsSpan()).ForEach(s =>
            {
                // Only entries whose span equals the target's exactly are removed; ToList copies
                // the matches so removing them does not disturb the enumeration.
                foreach (var e in _entries.Where(e => e.Span.Span.Equals(s)).ToList())
                {
                    _entries.Remove(e);
                    TagsChanged.Raise(this, new SnapshotSpanEventArgs(e.Span));
                }
            });
        }

        public void ClearAll()
        {
            _entries.Clear();
            // The whole snapshot is reported as changed because the removed spans are not kept.
            TagsChanged.Raise(this, new SnapshotSpanEventArgs(new SnapshotSpan(_view.TextSnapshot.GetStartPoint(), _view.TextSnapshot.GetEndPoint())));
        }

        void UpdateSpansToSnapshot(ITextSnapshot targetSnapshot)
        {
            foreach (var entry in _entries)
            {
                if (entry.Span.Snapshot != targetSnapshot)
                {
                    // EdgeExclusive: text inserted at either edge of a span stays outside it.
                    entry.Span = entry.Span.TranslateTo(targetSnapshot, SpanTrackingMode.EdgeExclusive);
                }
            }
        }

        SnapshotSpan ToSnapshotSpan(Microsoft.CodeAnalysis.Text.TextSpan span)
        {
            // The target's offsets are read against the view's current snapshot, so they must have
            // been computed for that text.
            return new SnapshotSpan(_view.TextSnapshot, span.ToVsSpan());
        }

        class Entry
        {
            public SnapshotSpan Span { get; set; }
            public TTag Tag { get; set; }
        }
    }
}
