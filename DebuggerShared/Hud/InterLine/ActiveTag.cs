/*
 * Holds the layout state of one inter-line adornment tag: its tracking span, its wrapped adornment
 * and the widths that size it. UpdateWidth(view) measures the covered text, column-aligned to the
 * span's first line, into ExpressionWidth. The leveled overload also copies a horizontal offset
 * and sums WidthPadding from previous-level tags inside this span. It then sets _maxWidth and
 * pushes min and max widths to the adornment through UpdateChildSizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Services;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

namespace DebuggerShared.Hud.InterLine
{
    public class ActiveTag
    {
        public readonly InterLineAdornmentTag Tag;
        public bool DelayTagCreation;
        public double Height;
        public bool IsAddedToAdornmentLayer;
        public bool NeedsToBeDeleted;
        public ITrackingSpan TrackingSpan;
        /// <summary>
        /// Upper width bound set by the leveled UpdateWidth as padding plus ExpressionWidth;
        /// MaxWidth never lets it fall below ExpressionWidth.
        /// </summary>
        public double _maxWidth;

        public ActiveTag(InterLineAdornmentTag tag)
        {
            Tag = tag;
        }

        public AdornmentWrapper Adornment { get; set; }
        public double ExpressionWidth { get; set; }
        public double? WidthPadding { get; set; }
        private double MaxWidth => Math.Max(_maxWidth, ExpressionWidth);
        /// <summary>
        /// Example: ExpressionWidth 40 and WidthPadding 10 give MinWidth 50; a null padding counts
        /// as 0.
        /// </summary>
        private double MinWidth => ExpressionWidth + (WidthPadding ?? 0);
        public double AvailableEmptySpace { get; set; }
        public double ExpansionWidth { get; set; }

        public void UpdateChildSizes()
        {
            if (Adornment == null || Adornment.Child == null)
            {
                return;
            }

            Adornment.MaxWidth = MaxWidth;

            Adornment.MinWidth = MinWidth;

        }

        public static IEnumerable<ITextViewLine> GetLines(ITextView v, SnapshotSpan ss)
        {
            // Visits every position from start to end inclusive, so span 10..14 queries 10 to 14;
            // Distinct keeps each view line once.
            return Enumerable.Range(ss.Start.Position, ss.End - ss.Start + 1)
                .Select(i => v.GetTextViewLineContainingBufferPosition(new SnapshotPoint(ss.Snapshot, i)))
                .Distinct();
        }

        public void UpdateWidth(ITextView view)
        {
            try
            {
                var snapshotSpan = TrackingSpan.GetSpan(view.TextSnapshot);
                var lines = GetLines(view, snapshotSpan).ToList();
                var firstLine = lines.First();
                if (!firstLine.IsValid)
                {
                    return;
                }
                // Column of the span start on its first line; later lines are measured from this
                // same column so multi-line expressions line up.
                var firstLineStartColumn = snapshotSpan.Start - firstLine.Start;

                ExpressionWidth = lines.Max(
                    l =>
                    {
                        var span = GetIntersectingSpanWithinLine(snapshotSpan, l);


                        var start = Max(span.Start, l.Start);
                        // The aligned column is used only while it stays inside the snapshot.
                        // Example: a span starting at column 4 measures line two from column 4, or
                        // from the span start if that is later.
                        if (l.Start.Position + firstLineStartColumn <= l.Start.Snapshot.Length)
                        {
                            start = Max(span.Start, l.Start + firstLineStartColumn);
                        }

                        var end = Min(start, span.End);
                        var spanEnd = span.End;

                        // Width from the chosen start to the span's end on this line; the widest
                        // line becomes ExpressionWidth.
                        return GetTextWidthWithoutExpansions(l, new SnapshotSpan(end, spanEnd));
                    });
            }
            catch (ObjectDisposedException)
            {
                // nothing to do
            }
        }

        public IInterlineViewModel GetDataContext()
        {
            return (IInterlineViewModel)Adornment.Child.DataContext;
        }

        private SnapshotPoint Min(SnapshotPoint a, SnapshotPoint b)
        {
            return a < b ? a : b;
        }

        private SnapshotPoint Max(SnapshotPoint a, SnapshotPoint b)
        {
            return a > b ? a : b;
        }

        private static SnapshotSpan GetIntersectingSpanWithinLine(SnapshotSpan snapshotSpan, ITextViewLine line)
        {
            // Single requires the line extent to map to exactly one span in this snapshot, and
            // Value requires it to overlap the tag span.
            return snapshotSpan.Intersection(line.ExtentAsMappingSpan.GetSpans(snapshotSpan.Snapshot).Single()).Value;
        }

        public static double GetTextWidthWithoutExpansions(ITextViewLine line, SnapshotSpan snapshotSpan)
        {
            // GetCharacterBounds, unlike GetExtendedCharacterBounds, leaves out space added by
            // adornments, so space from the expander is not counted.
            return Enumerable.Range(0, snapshotSpan.Length).Sum(i => line.GetCharacterBounds(snapshotSpan.Start + i).Width);
        }

        public void UpdateWidth(IWpfTextView view, int level, IEnumerable<ActiveTag> previousLevel)
        {
            var snapshot = view.TextSnapshot;
            // Tags from the previous level whose spans lie inside this tag's span, ordered by
            // start; at least one must exist because First is taken below.
            var parents =
                previousLevel.Where(t => GetSpan(snapshot).Contains(t.GetSpan(snapshot))).OrderBy(t => t.GetSpan(snapshot).Start).ToList();

            UpdateWidth(view);

            var directParent = parents.First();
            if (GetSpan(snapshot).Start >= directParent.GetSpan(snapshot).Start)
            {
                Tag.HorizontalOffset = directParent.Tag.HorizontalOffset;
            }
            if (level >= 1)
            {
                // From level 1 on, padding sums each contained tag's padding or, when it has none,
                // its expansion width. Example: paddings null and 8 with expansions 12 and 3 give
                // 20.
                WidthPadding = parents.Sum(t => t.WidthPadding ?? t.ExpansionWidth);
            }
            _maxWidth = (WidthPadding ?? 0) + ExpressionWidth;

            UpdateChildSizes();
        }

        public SnapshotSpan GetSpan(ITextSnapshot snapshot)
        {
            return TrackingSpan.GetSpan(snapshot);
        }

        public bool ShouldConserveVerticalSpace()
        {
            // A missing adornment or child passes null as the data context.
            return Tag.ConserveVerticalSpace((ObservableObject)Adornment?.Child?.DataContext);
        }
    }
}
