using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Hud;
using IntraTextAdornmentSample;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Utilities;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
	/// <summary>
	/// Produces intra-text adornments that insert space of a given width at the registered spans
	/// </summary>
	internal class TextExpanderTagger : IntraTextAdornmentTagTransformer<ExpanderEntry, TextExpander>
	{
        private readonly List<ExpanderEntry> _expanders = new List<ExpanderEntry>();
        public TextExpanderTagger(IWpfTextView view, PositionAffinity adornmentAffinity = PositionAffinity.Successor)
			: base(view, adornmentAffinity)
        {}

        protected override void HandleBufferChanged(object sender, Microsoft.VisualStudio.Text.TextContentChangedEventArgs args)
        {
            _expanders.Clear();
            ClearAdornmentCache();
            base.HandleBufferChanged(sender, args);
        }

	    public void Clear()
	    {
	        _expanders.Clear();
            InvalidateSpans(new[] { new SnapshotSpan(snapshot, 0, snapshot.Length) });
	    }

	    public void CreateSpace(SnapshotSpan snapshotSpan, double size, PositionAffinity paffinity)
	    {
            _expanders.Add(new ExpanderEntry(snapshotSpan, size, paffinity));
            InvalidateSpans(new[] { snapshotSpan });
	    }

	    protected override TextExpander CreateAdornment(ExpanderEntry data, SnapshotSpan span)
        {
            return new TextExpander(data.Width);
        }

        protected override bool UpdateAdornment(TextExpander adornment, ExpanderEntry data)
        {
	        adornment.Width = data.Width;

            return true;
        }

        public void ClearSpans(NormalizedSnapshotSpanCollection spans)
        {
            if (!spans.Any())
            {
                return;
            }

            //move spans that come after the timestamp edit...
            _expanders.ForEach(e => e.SnapshotSpan = e.SnapshotSpan.TranslateTo(spans.First().Snapshot, SpanTrackingMode.EdgeExclusive));

            //remove the spans that were changed
            _expanders.RemoveWhere(e => spans.IntersectsWith(new NormalizedSnapshotSpanCollection(e.SnapshotSpan)));

            InvalidateSpans(spans);
        }
        protected override IEnumerable<Tuple<SnapshotSpan, PositionAffinity?, ExpanderEntry>> GetAdornmentData(
            NormalizedSnapshotSpanCollection spans)
        {
            if (spans.Count == 0)
            {
                yield break;
            }
           
            //move spans that come after the timestamp edit...
            _expanders.ForEach(e => e.SnapshotSpan = e.SnapshotSpan.TranslateTo(spans.First().Snapshot, SpanTrackingMode.EdgeExclusive));

            foreach (var expander in _expanders)
            {
                if (spans.IntersectsWith(new NormalizedSnapshotSpanCollection(expander.SnapshotSpan)))
                {
                    yield return Tuple.Create(expander.SnapshotSpan, expander.SnapshotSpan.Length == 0 ? expander.PositionAffinity : null, expander);
                }
            }
        }
    }



    internal class ExpanderEntry
    {
        public ExpanderEntry(SnapshotSpan snapshotSpan, double width, PositionAffinity positionAffinity)
        {
            SnapshotSpan = snapshotSpan;
            Width = width;
            PositionAffinity = positionAffinity;
        }

        public SnapshotSpan SnapshotSpan { get; set; }

        public double Width { get; private set; }

        public PositionAffinity? PositionAffinity { get; set; }
    }

    /// <summary>
    /// Provides one <see cref="TextExpanderTagger"/> per <see cref="IWpfTextView"/>.
    /// </summary>
    [Export]
    [Export(typeof(IViewTaggerProvider))]
    [ContentType("csharp")]
    [TagType(typeof(IntraTextAdornmentTag))]
    internal class HudTextExpanderTaggerFactory : IViewTaggerProvider
    {
        private const string Feature = "HUD";
        /// <summary>
        /// Gets the instance of the tagger for this view.
        /// </summary>
        /// <param name="view">The text view object.</param>
        /// <returns>The text tagger object instance.</returns>
        public TextExpanderTagger GetTagger(ITextView view)
        {
            return GetTagger(view as IWpfTextView, Feature);
        }

        /// <summary>
        /// Creates a tagger for the <paramref name="tv"/> on the <paramref name="b" />.
        /// </summary>
        /// <typeparam name="T">The tag object that the tagger will use.  This must inherit from <see cref="ITag"/> and it must be designated as
        /// a tag type via a <see cref="TagTypeAttribute"/> attribute.</typeparam>
        /// <param name="tv">The text view that will be tagged.</param>
        /// <param name="b">The buffer that will be tagged.</param>
        /// <returns>An <see cref="ITagger{T}"/> for intra-text adornment, or null.</returns>
        public ITagger<T> CreateTagger<T>(ITextView tv, ITextBuffer b) where T : ITag
        {
            try
            {
                if (!(tv is IWpfTextView) || b == null || tv.TextBuffer != b)
                {
                    return null;
                }
                return GetTagger((IWpfTextView) tv, Feature) as ITagger<T>;
            }
            catch (Exception e)
            {
                global::DebuggerShared.Services.ErrorNotification.ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(e.Message, e);
                return null;    
            }
        }

        private static TextExpanderTagger GetTagger(IWpfTextView view, string key)
        {
            return view.Properties.GetOrCreateSingletonProperty(
                key,
                () => new TextExpanderTagger(view));
        }
    }
}
