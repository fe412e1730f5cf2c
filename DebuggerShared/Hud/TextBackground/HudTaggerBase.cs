/*
 * Keeps a list of tagged snapshot spans for one view and reports them to the editor as tags.
 * Visualize and Clear add and remove spans taken from targets, and each change raises TagsChanged
 * so the editor asks again through GetTags. Before each change all entries are moved to the view's
 * current snapshot, and whenever a request arrives on a different snapshot, to the requested one. This keeps every
 * entry on one shared snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using EditorUtils;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.TextBackground
{
    class HudTaggerBase<TTag> : ITagger<TTag>,ITextViewVisualization<TTag> where TTag : ITag
    { 
        private readonly ITextView _view;

        protected HudTaggerBase(ITextView view)
        {
            _view = view;
        }

        private class Entry
        {
            public SnapshotSpan Span { get; set; }
            public TTag Tag { get; set; }
        }

        /// <summary>
        /// Duplicates are allowed: visualizing the same span twice stores two entries, and GetTags
        /// returns both.
        /// </summary>
        readonly List<Entry> _entries = new List<Entry>();

        #region ITagger<TTag> Member

        public IEnumerable<ITagSpan<TTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            try
            {
                var ret = new List<ITagSpan<TTag>>();

                if (!_entries.Any() || !spans.Any())
                {
                    return ret;
                }
                // Checking only the first entry is enough because every update moves all entries
                // together onto one snapshot.
                if (spans.First().Snapshot != _entries.First().Span.Snapshot)
                {
                    UpdateSpansToSnapshot(spans.First().Snapshot);
                }

                // Spans from the first requested start to the last requested end, so entries in
                // gaps are returned too: requests [0,10) and [50,60) also return an entry at
                // [20,30).
                var request = new SnapshotSpan(spans[0].Start, spans[spans.Count - 1].End);

                foreach (var entry in _entries.Where(e => e.Span.IntersectsWith(request)))
                {
                    ret.Add(new TagSpan<TTag>(entry.Span, entry.Tag));
                }
                return ret;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failure in TTagger.GetTags", ex);
                return Enumerable.Empty<ITagSpan<TTag>>();
            }
        }

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        #endregion

        public void Visualize(IEnumerable<KeyValuePair<VisualizationTarget, TTag>> targets)
        {
            // Translating first keeps old entries on the same snapshot as the new ones. Target
            // spans are read as positions in the view's current snapshot, and one that runs past
            // its end makes the SnapshotSpan constructor throw.
            UpdateSpansToSnapshot(_view.TextSnapshot);

            targets.ForEach(t =>
                            {
                                var snapshotSpan = ToSnapshotSpan(t.Key.TextSpan);
                                _entries.Add(new Entry {Span = snapshotSpan, Tag = t.Value});
                                TagsChanged.Raise(this, new SnapshotSpanEventArgs(snapshotSpan));
                            });
        }


        public void Clear(System.Collections.Generic.IEnumerable<VisualizationTarget> targets)
        {
            UpdateSpansToSnapshot(_view.TextSnapshot);
            targets.Select(t => t.TextSpan.ToVsSpan()).ForEach(s =>
            {
                // ToList is needed because the entries are removed while iterating.
                foreach (var entry in _entries.Where(e => e.Span.IntersectsWith(s)).ToList())
                {
                    // Removes every entry that overlaps the target span, not only exact matches,
                    // and reports each removed span as changed.
                    _entries.Remove(entry);
                    TagsChanged.Raise(this, new SnapshotSpanEventArgs(entry.Span));
                }
            });
        }

        public void ClearAll()
        {
            _entries.Clear();
            // Reports the whole current snapshot as changed so the editor drops every earlier tag.
            TagsChanged.Raise(this, new SnapshotSpanEventArgs(new SnapshotSpan(_view.TextSnapshot.GetStartPoint(),_view.TextSnapshot.GetEndPoint())));

        }

        void UpdateSpansToSnapshot(ITextSnapshot targetSnapshot)
        {
            foreach (Entry entry in _entries.Where(t => t.Span.Snapshot != targetSnapshot))
            {
                // EdgeExclusive keeps text typed at either edge of a span outside it, so a
                // highlight does not grow as the user types next to it.
                entry.Span = entry.Span.TranslateTo(targetSnapshot, SpanTrackingMode.EdgeExclusive);
            }
        }

        private SnapshotSpan ToSnapshotSpan(Microsoft.CodeAnalysis.Text.TextSpan span)
        {
            return new SnapshotSpan(_view.TextSnapshot, span.ToVsSpan());
        }
    }
}
