/*
 * Base for editor taggers that show UI elements inside the text (intra-text adornments): a
 * subclass says where the data lies (GetAdornmentData) and how to build or refresh the element
 * for it; this class keeps the elements it made per span, follows buffer edits and raises
 * TagsChanged for the spans that were invalidated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;

namespace IntraTextAdornmentSample
{
    internal abstract class IntraTextAdornmentTagger<TData, TAdornment> : ITagger<IntraTextAdornmentTag>
        where TAdornment : UIElement
    {
        protected readonly IWpfTextView view;
        protected ITextSnapshot snapshot { get; private set; }

        private Dictionary<SnapshotSpan, TAdornment> adornmentCache = new Dictionary<SnapshotSpan, TAdornment>();
        private readonly List<SnapshotSpan> invalidatedSpans = new List<SnapshotSpan>();

        public event EventHandler<SnapshotSpanEventArgs> TagsChanged;

        protected IntraTextAdornmentTagger(IWpfTextView view)
        {
            this.view = view;
            snapshot = view.TextBuffer.CurrentSnapshot;
            this.view.TextBuffer.Changed += HandleBufferChanged;
        }

        protected abstract TAdornment CreateAdornment(TData data, SnapshotSpan span);

        /// <returns>false when the adornment can't take the new data and must be made again.</returns>
        protected abstract bool UpdateAdornment(TAdornment adornment, TData data);

        /// <param name="spans">Spans of the current snapshot to give adornment data for.</param>
        protected abstract IEnumerable<Tuple<SnapshotSpan, PositionAffinity?, TData>> GetAdornmentData(NormalizedSnapshotSpanCollection spans);

        protected virtual void HandleBufferChanged(object sender, TextContentChangedEventArgs args)
        {
            var editedSpans = args.Changes.Select(change => new SnapshotSpan(args.After, change.NewSpan)).ToList();
            InvalidateSpans(editedSpans);
        }

        protected void ClearAdornmentCache()
        {
            adornmentCache.Clear();
        }

        /// <summary>
        /// Raises TagsChanged for the spans, once, on the view's dispatcher (the editor asks for tags again).
        /// </summary>
        protected void InvalidateSpans(IList<SnapshotSpan> spans)
        {
            lock (invalidatedSpans)
            {
                bool wasEmpty = invalidatedSpans.Count == 0;
                invalidatedSpans.AddRange(spans);
                if (wasEmpty && invalidatedSpans.Count > 0)
                {
                    view.VisualElement.Dispatcher.BeginInvoke(new Action(AsyncUpdate));
                }
            }
        }

        private void AsyncUpdate()
        {
            // Store the snapshot that we're now current with and send an event for the text that has changed.
            if (snapshot != view.TextBuffer.CurrentSnapshot)
            {
                snapshot = view.TextBuffer.CurrentSnapshot;
                var translatedAdornmentCache = new Dictionary<SnapshotSpan, TAdornment>();
                foreach (var keyValuePair in adornmentCache)
                {
                    translatedAdornmentCache[keyValuePair.Key.TranslateTo(snapshot, SpanTrackingMode.EdgeExclusive)] = keyValuePair.Value;
                }
                adornmentCache = translatedAdornmentCache;
            }

            List<SnapshotSpan> translatedSpans;
            lock (invalidatedSpans)
            {
                translatedSpans = invalidatedSpans.Select(s => s.TranslateTo(snapshot, SpanTrackingMode.EdgeInclusive)).ToList();
                invalidatedSpans.Clear();
            }
            if (translatedSpans.Count == 0)
            {
                return;
            }

            var start = translatedSpans.Select(span => span.Start).Min();
            var end = translatedSpans.Select(span => span.End).Max();
            TagsChanged?.Invoke(this, new SnapshotSpanEventArgs(new SnapshotSpan(start, end)));
        }

        public virtual IEnumerable<ITagSpan<IntraTextAdornmentTag>> GetTags(NormalizedSnapshotSpanCollection spans)
        {
            if (spans == null || spans.Count == 0)
            {
                yield break;
            }

            // Answer for the snapshot asked about, with the cache translated to it.
            var requestedSnapshot = spans[0].Snapshot;
            var translatedSpans = new NormalizedSnapshotSpanCollection(spans.Select(span => span.TranslateTo(snapshot, SpanTrackingMode.EdgeExclusive)));

            // Drop the cached adornments in these spans that GetAdornmentData no longer gives.
            var toRemove = new HashSet<SnapshotSpan>();
            foreach (var ar in adornmentCache)
            {
                if (spans.IntersectsWith(new NormalizedSnapshotSpanCollection(ar.Key.TranslateTo(requestedSnapshot, SpanTrackingMode.EdgeExclusive))))
                {
                    toRemove.Add(ar.Key);
                }
            }

            foreach (var spanDataPair in GetAdornmentData(translatedSpans).Distinct(new Comparer()))
            {
                var snapshotSpan = spanDataPair.Item1;
                var affinity = spanDataPair.Item2;
                var adornmentData = spanDataPair.Item3;

                TAdornment adornment;
                if (adornmentCache.TryGetValue(snapshotSpan, out adornment))
                {
                    if (UpdateAdornment(adornment, adornmentData))
                    {
                        toRemove.Remove(snapshotSpan);
                    }
                }
                else
                {
                    adornment = CreateAdornment(adornmentData, snapshotSpan);
                    if (adornment == null)
                    {
                        continue;
                    }
                    // Get the adornment to measure itself, so the editor knows how much room it takes.
                    adornment.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                    adornmentCache.Add(snapshotSpan, adornment);
                }

                yield return new TagSpan<IntraTextAdornmentTag>(
                    snapshotSpan.TranslateTo(requestedSnapshot, SpanTrackingMode.EdgeExclusive),
                    new IntraTextAdornmentTag(adornment, null, affinity));
            }

            foreach (var snapshotSpan in toRemove)
            {
                adornmentCache.Remove(snapshotSpan);
            }
        }

        private class Comparer : IEqualityComparer<Tuple<SnapshotSpan, PositionAffinity?, TData>>
        {
            public bool Equals(Tuple<SnapshotSpan, PositionAffinity?, TData> x, Tuple<SnapshotSpan, PositionAffinity?, TData> y)
            {
                if (x == null && y == null)
                {
                    return true;
                }
                if (x == null || y == null)
                {
                    return false;
                }
                return x.Item1.Equals(y.Item1);
            }

            public int GetHashCode(Tuple<SnapshotSpan, PositionAffinity?, TData> obj)
            {
                return obj.Item1.GetHashCode();
            }
        }
    }
}
