/*
 * Keeps one text view's inter-line panel tags, keyed by the text span each panel belongs to, and
 * hands them to the editor when it asks. Visualize, Clear and ClearAll change the set and raise
 * TagsChanged for each span they touch. Stored keys are moved to the snapshot in use before they
 * are compared or returned, because spans from different snapshots never match.
 */
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DataValueSharedInterfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using System.Runtime.CompilerServices;
using DebuggerShared.Visualizer;
using Microsoft.VisualStudio.Text.Tagging;
using Microsoft.VisualStudio.Text.Editor;

namespace DebuggerShared.Hud.InterLine
{
public class InterLineHudAdornmentTagger : ITagger<InterLineAdornmentTag>, ITextViewVisualization<InterLineAdornmentTag>
{
    readonly ITextView _textView;

    public event EventHandler<SnapshotSpanEventArgs> TagsChanged = (a, b) => { };

    /// <summary>
    /// All keys are expected to sit on one snapshot, because UpdateSpansToSnapshot checks only the
    /// first key before it translates them all.
    /// </summary>
    Dictionary<SnapshotSpan, InterLineAdornmentTag> _tags = new Dictionary<SnapshotSpan, InterLineAdornmentTag>();

    public InterLineHudAdornmentTagger(ITextView textView)
    {
        _textView = textView;
    }

    public IEnumerable<ITagSpan<InterLineAdornmentTag>> GetTags(NormalizedSnapshotSpanCollection spans)
    {
        try
        {
            if (!_tags.Any() || spans.Count == 0)
                return Enumerable.Empty<ITagSpan<InterLineAdornmentTag>>();

            // After edits, stored spans may belong to an older snapshot, so they are translated to
            // the requested one before the intersection test.
            UpdateSpansToSnapshot(spans.First().Snapshot);

            return _tags.Where(t => spans.IntersectsWith(new NormalizedSnapshotSpanCollection(t.Key))).Select(t => new TagSpan<InterLineAdornmentTag>(t.Key, t.Value));
        }
        catch (Exception e)
        {
            ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to get tags for hud items", e);
            return Enumerable.Empty<ITagSpan<InterLineAdornmentTag>>();
        }
    }

    public void Clear(IEnumerable<VisualizationTarget> targets)
    {

        // Each target's span is built on the view's current snapshot, so a key matches only if it
        // is on that snapshot with the same start and length.
        UpdateSpansToSnapshot(_textView.TextSnapshot);
        var snapshotSpans = new List<SnapshotSpan>(_tags.Keys.Where(t => targets.Select(target => TranslateToSnapshotSpan(target.TextSpan)).Any(s => s.Equals(t))));
        ClearTags(snapshotSpans);
    }

    public void ClearAll()
    {
        ClearTags(_tags.Keys.ToList());
    }

    public void Visualize(IEnumerable<KeyValuePair<VisualizationTarget, InterLineAdornmentTag>> targets)
    {
        if (!targets.Any()) return;
        if (_textView.TextSnapshot.Length == 0) return;

        // Existing keys are moved to the current snapshot first, so they line up with the new keys
        // built on that snapshot.
        UpdateSpansToSnapshot(_textView.TextSnapshot);

        var newTags = new Dictionary<SnapshotSpan, InterLineAdornmentTag>();

        foreach (var target in targets)
        {
            InterLineAdornmentTag currentValue;
            newTags.TryGetValue(TranslateToSnapshotSpan(target.Key.TextSpan), out currentValue);

            // When two targets share a span, the first target's tag is kept and later ones are
            // skipped.
            if (currentValue == null)
            {
                newTags[TranslateToSnapshotSpan(target.Key.TextSpan)] = target.Value;
            }
        }


        _tags = _tags.Merge(newTags);
        RaiseTagsChanged(newTags.Keys);
    }

    private void ClearTags(List<SnapshotSpan> affectedTags)
    {
        affectedTags.ForEach(ss => _tags.Remove(ss));
        RaiseTagsChanged(affectedTags);
    }

    private SnapshotSpan TranslateToSnapshotSpan(Microsoft.CodeAnalysis.Text.TextSpan span)
    {
        return new SnapshotSpan(_textView.TextSnapshot, span.ToVsSpan());
    }

    private void UpdateSpansToSnapshot(ITextSnapshot targetSnapshot)
    {
        if (_tags.Any())
        {
            if (_tags.First().Key.Snapshot != targetSnapshot)
            {
                // EdgeExclusive keeps text typed at either end of a span outside it. For example,
                // a span 10..15 with two characters inserted at offset 10 becomes 12..17.
                _tags = _tags.GroupBy(kvp => kvp.Key.TranslateTo(targetSnapshot, SpanTrackingMode.EdgeExclusive)).ToDictionary(g => g.Key, g => g.First().Value);
            }
        }
    }

    private void RaiseTagsChanged(IEnumerable<SnapshotSpan> snapshotSpans)
    {
        foreach (var span in snapshotSpans)
            TagsChanged(this, new SnapshotSpanEventArgs(span));
    }
}

}
