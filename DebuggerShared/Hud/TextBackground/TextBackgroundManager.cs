/*
 * Draws coloured borders behind tagged text in one text view. The constructor subscribes to layout
 * changes, batched tag changes and view closing. On each layout change the new or reformatted
 * lines are cleared on every mapped layer, then each tag on them is turned into WPF borders sized
 * and placed by its coverage option. The tag's Position picks the layer, so layer order decides
 * which background shows where tags overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;
using Microsoft.VisualStudio.Text.Tagging;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Hud.TextBackground
{
    internal partial class TextBackgroundManager
    {
        /// <summary>
        /// Full-line borders are the viewport width times this: an 800-pixel viewport gives 40,000
        /// pixels, so the border reaches past the right edge after horizontal scrolling.
        /// </summary>
        private const double MaxExpectedLineLengthInCharacters = 50;
        private const double TopOffset = 1;
        private const double BottomOffset = 1;
        private const double HeightDifferenceForCoveringTextAndLine = 1;
        private const double BackgroundMargin = 2;

        private readonly IWpfTextView _view;
        private readonly ITagAggregator<TextBackgroundTag> _tagAggregator;
        /// <summary>
        /// Lookups throw for a tag position with no entry.
        /// </summary>
        private readonly Dictionary<TextBackgroundTag.TextBackgroundTagPosition, IAdornmentLayer> _orderToAdornmentLayerMapping;

        public TextBackgroundManager(IWpfTextView view, ITagAggregator<TextBackgroundTag> tagAggregator,
            Dictionary<TextBackgroundTag.TextBackgroundTagPosition, IAdornmentLayer> orderToAdornmentLayerMapping)
        {
            _tagAggregator = tagAggregator;
            _orderToAdornmentLayerMapping = orderToAdornmentLayerMapping;
            _view = view;

            _view.LayoutChanged += HandleLayoutChanged;
            _tagAggregator.BatchedTagsChanged += HandleBatchedTagsChanged;
            _view.Closed += HandleClosed;
        }

        private void HandleLayoutChanged(object sender, TextViewLayoutChangedEventArgs e)
        {
            try
            {
                DrawAdornments(e.NewOrReformattedLines);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Layout changed failed", ex);
            }
        }

        private IAdornmentLayer GetAdornmentLayer(TextBackgroundTag textBackgroundTag)
        {
            return _orderToAdornmentLayerMapping[textBackgroundTag.Position];
        }

        private void DrawAdornments(IEnumerable<ITextViewLine> lines)
        {
            var linesAsList = lines.ToList();
            // All stale adornments on these lines are removed before any new one is added, so a
            // redraw does not stack onto old borders.
            foreach (var line in linesAsList)
            {
                if (line == null || !line.IsValid) continue;

                foreach (var adornmentLayer in _orderToAdornmentLayerMapping.Values)
                {
                    adornmentLayer.RemoveAdornmentsByVisualSpan(line.Extent);
                }
            }

            foreach (var line in linesAsList)
            {
                if (line == null || !line.IsValid) continue;

                var tagsInLine = _tagAggregator.GetTags(line.Extent);

                foreach (var entry in tagsInLine)
                {
                    // Single throws unless the tag maps to exactly one snapshot span, and Value
                    // throws if that span misses the line; HandleLayoutChanged catches both.
                    var intersection = entry.Span.GetSpans(_view.TextSnapshot).Single().Intersection(line.Extent);
                    var start = intersection.Value.Start;
                    var end = intersection.Value.End;

                    // Left edge: the right edge of the character before the span, or 0 when the
                    // span starts the buffer or that character is on another line; a span starting
                    // at 10 takes character 9's right edge.
                    var startXCoordinate = start.Position > 0 && line.ContainsBufferPosition(start - 1) ? line.GetCharacterBounds(start - 1).Right : 0;
                    // Right edge: the left edge of the span's end position while its last
                    // character is on this line, otherwise the line's right edge.
                    var endXCoordinate = line.ContainsBufferPosition(end - 1) ? line.GetCharacterBounds(end).Left : line.Right;

                    var coverEntireLine = entry.Tag.BackgroundCoverage != TextBackgroundOptions.CoverTextItself;
                    
                    // Drawn once for the area above the text and once for the area below; isAbove
                    // only matters for interline coverage.
                    AddToAdornmentLayer(entry, line, coverEntireLine, endXCoordinate, startXCoordinate, intersection.Value, true);
                    AddToAdornmentLayer(entry, line, coverEntireLine, endXCoordinate, startXCoordinate, intersection.Value, false);
                }
            }
        }

        private void AddToAdornmentLayer(IMappingTagSpan<TextBackgroundTag> entry, ITextViewLine l, bool coverEntireLine, double right, double left, SnapshotSpan span, bool isAbove)
        {
            var adornment = new System.Windows.Controls.Border
            {
                Height = GetBackgroundHeight(entry, l, isAbove),
                Width = coverEntireLine ? _view.ViewportWidth * MaxExpectedLineLengthInCharacters : right - left,
                Background = entry.Tag.Brush,
                Opacity = entry.Tag.Opacity
            };

            // Zero, negative and NaN heights are skipped, so an interline gap under the margin
            // draws nothing.
            if (!(adornment.Height > 0)) return;

            System.Windows.Controls.Canvas.SetLeft(adornment, coverEntireLine ? 0 : left);
            System.Windows.Controls.Canvas.SetTop(adornment, GetBorderTop(l, isAbove, entry.Tag.BackgroundCoverage));

            // Text-relative placement keeps the border moving with the text during scrolling.
            GetAdornmentLayer(entry.Tag).AddAdornment(AdornmentPositioningBehavior.TextRelative, span, null, adornment, null);
        }

        /// <summary>
        /// With line Top 100, TextTop 110, TextBottom 126 and Bottom 130: text-only starts at 111,
        /// full-line at 100, and interline at 99 above or 125 below.
        /// </summary>
        private double GetBorderTop(ITextViewLine l, bool isAbove, TextBackgroundOptions backgroundOptions)
        {
            switch (backgroundOptions)
            {
                case TextBackgroundOptions.CoverTextItself:
                    return l.TextTop + TopOffset;
                case TextBackgroundOptions.CoverEntireLine:
                    return l.Top;
                case TextBackgroundOptions.CoverInterlineAdornmentAreaOnly:
                    return isAbove ? l.Top - BottomOffset : l.TextBottom - TopOffset;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static double GetBackgroundHeight(IMappingTagSpan<TextBackgroundTag> entry, ITextViewLine l, bool isAbove)
        {
            switch (entry.Tag.BackgroundCoverage)
            {
                case TextBackgroundOptions.CoverTextItself:
                    // Same example: text-only is 15 high, from 111 to 126; full-line is 31, one
                    // pixel more than the line.
                    return l.TextHeight - HeightDifferenceForCoveringTextAndLine;
                case TextBackgroundOptions.CoverEntireLine:
                    return l.Height + HeightDifferenceForCoveringTextAndLine;
                case TextBackgroundOptions.CoverInterlineAdornmentAreaOnly:
                    return isAbove ? GetBackgroundHeightAbove(l) : GetBackgroundHeightBelow(l);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static double GetBackgroundHeightAbove(ITextViewLine l)
        {
            // Same example: 10 pixels above the text gives a 12-pixel border from 99 to 111; a gap
            // under 2 gives 0.
            var differenceTop = l.TextTop - l.Top;

            // Cannot have a negative height
            return differenceTop < BackgroundMargin ? 0 : differenceTop + BackgroundMargin;
        }

        private static double GetBackgroundHeightBelow(ITextViewLine l)
        {
            // Same example: 4 pixels below gives 6, a border from 125 to 131.
            var differenceBottom = l.Bottom - l.TextBottom;

            // Cannot have a negative height
            return differenceBottom < BackgroundMargin ? 0 : differenceBottom + BackgroundMargin;
        }

        private void HandleClosed(object sender, EventArgs e)
        {
            try
            {
                // Removing the handlers stops redrawing after close and drops the references that
                // kept this manager alive.
                _view.LayoutChanged -= HandleLayoutChanged;
                _tagAggregator.BatchedTagsChanged -= HandleBatchedTagsChanged;
                _view.Closed -= HandleClosed;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("handle closed failed", ex);
            }
        }

        private IEnumerable<SnapshotSpan> GetSnapshotSpans(IMappingSpan ms)
        {
            return ms.GetSpans(_view.TextSnapshot);
        }

        private void ClearInvalidatedAdornments(SnapshotSpan s)
        {
            foreach (var adornmentLayer in _orderToAdornmentLayerMapping.Values)
            {
                adornmentLayer.RemoveAdornmentsByVisualSpan(s);
            }
        }
    }
}
