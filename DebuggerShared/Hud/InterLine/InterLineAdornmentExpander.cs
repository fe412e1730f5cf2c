/*
 * Makes room in the text for inter-line adornments by asking a TextExpanderTagger for zero-width
 * spans of given widths at buffer points. It then shifts each tag's horizontal offset so the
 * adornment sits over the room made.
 */
using DebuggerShared.Visualizer.StatementsVisualization;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace DebuggerShared.Hud.InterLine
{
    internal class InterLineAdornmentExpander
    {
        private readonly ITextView _view;
        private readonly TextExpanderTagger _tagger;

        public InterLineAdornmentExpander(ITextView view, TextExpanderTagger tagger)
        {
            _view = view;
            _tagger = tagger;
        }

        public void Expand(ActiveTag tag, ExpantionMode expantionMode)
        {
            // Works only on tags already in the adornment layer with a child, and only on spans
            // within one view line.
            if (!tag.IsAddedToAdornmentLayer || tag.Adornment.Children.Count == 0)
            {
                return;
            }

            var span = tag.TrackingSpan.GetSpan(_view.TextSnapshot);
            ITextViewLine firstLine = _view.TextViewLines.GetTextViewLineContainingBufferPosition(span.Start);
            ITextViewLine lastLine = _view.TextViewLines.GetTextViewLineContainingBufferPosition(span.End);

            if (firstLine != lastLine)
            {
                return;
            }

            // On-screen width of the span, from the left edge of its first character to the right
            // edge of its last.
            var viewWidthOfSpan = firstLine.GetCharacterBounds(span.End - 1).Right - firstLine.GetCharacterBounds(span.Start).Left;

            // Earlier space over the span is cleared in every mode before new space is added;
            // modes other than Both and Right stop here.
            _tagger.ClearSpans(new NormalizedSnapshotSpanCollection(span));

            if (expantionMode == ExpantionMode.Both)
            {
                // Extra width is split evenly around the span and the adornment moves left by
                // half. Example: a 100-wide adornment over a 60-wide span adds 20 before and 20
                // after and shifts the offset by -20.
                if (tag.Adornment.Child.DesiredSize.Width > viewWidthOfSpan)
                {
                    tag.ExpansionWidth = tag.Adornment.Child.DesiredSize.Width - viewWidthOfSpan;
                    CreateSpace(span.Start, tag.ExpansionWidth / 2, PositionAffinity.Predecessor);
                    CreateSpace(span.End, tag.ExpansionWidth / 2, PositionAffinity.Successor);
                    SetHorizonalOffset(tag, tag.Tag.HorizontalOffset - tag.ExpansionWidth / 2);
                }
                else
                {
                    tag.ExpansionWidth = 0;
                    SetHorizonalOffset(tag, 0);
                }
            }
            else if (expantionMode == ExpantionMode.Right)
            {
                ExpandRight(tag, span);
            }
        }

        private void ExpandRight(ActiveTag tag, SnapshotSpan span)
        {
            tag.ExpansionWidth = tag.Adornment.Child.DesiredSize.Width;
            // Adds the whole adornment width plus 5 after the span and shifts the offset left by
            // that width.
            CreateSpace(span.End, tag.ExpansionWidth + 5, PositionAffinity.Successor);
            SetHorizonalOffset(tag, tag.Tag.HorizontalOffset - tag.ExpansionWidth);
        }

        public void CreateSpace(SnapshotPoint point, double expansionSize, PositionAffinity positionAffinity)
        {
            _tagger.CreateSpace(new SnapshotSpan(point, 0), expansionSize, positionAffinity);
        }

        public void RemoveSpace(SnapshotSpan snapshotSpan)
        {
            _tagger.ClearSpans(new NormalizedSnapshotSpanCollection(snapshotSpan));
        }

        public void UnExpand(ActiveTag tag)
        {
            RemoveSpace(tag.TrackingSpan.GetSpan(_view.TextSnapshot));
        }

        private static void SetHorizonalOffset(ActiveTag tag, double value)
        {
            // Skips the write when the new offset is within floating-point tolerance of the
            // current one.
            if (DoubleUtil.AreClose(tag.Tag.HorizontalOffset, value))
            {
                return;
            }
            tag.Tag.HorizontalOffset = value;
        }
    }
}
