using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Text;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.Text.Formatting;

namespace DebuggerShared.Extension_Methods
{
    public static class TextViewExtensions
    {
        public static int GetLineNumberZeroBased(this ITextViewLine line)
        {
            return line.Start.GetContainingLine().LineNumber;
        }

        public static int GetLineNumberOneBased(this ITextViewLine line)
        {
            return line.GetLineNumberZeroBased() + 1;
        }

        /// <summary>
        /// True when the layout change left the viewport's vertical range where it was.
        /// </summary>
        public static bool IsVerticalScrollSameAsBefore(this TextViewLayoutChangedEventArgs e)
        {
            return e.OldViewState.ViewportTop == e.NewViewState.ViewportTop &&
                   e.OldViewState.ViewportBottom == e.NewViewState.ViewportBottom;
        }

        /// <summary>
        /// The text the view shows, from its first to its last visible line.
        /// </summary>
        public static IEnumerable<SnapshotSpan> GetVisibleSnapshotSpans(this ITextView textView)
        {
            var lines = textView.TextViewLines;
            if (lines == null || lines.Count == 0)
            {
                return Enumerable.Empty<SnapshotSpan>();
            }
            return new NormalizedSnapshotSpanCollection(new SnapshotSpan(lines.FirstVisibleLine.Start, lines.LastVisibleLine.EndIncludingLineBreak));
        }

        [CanBeNull]
        public static ITextViewLine GetTextViewLineContainingYPosition(this ITextView textView, double y)
        {
            return textView.TextViewLines.GetTextViewLineContainingYCoordinate(y);
        }

        public static bool LayerExists(this IWpfTextView textView, string layerName)
        {
            try
            {
                return textView.GetAdornmentLayer(layerName) != null;
            }
            catch (ArgumentOutOfRangeException)
            {
                // the editor throws for a layer no AdornmentLayerDefinition declares
                return false;
            }
        }

        /// <summary>
        /// The full path of the document the view shows, or null for a view without a file.
        /// </summary>
        [CanBeNull]
        public static string GetFileName(this ITextView textView)
        {
            ITextDocument document;
            return textView.TextBuffer.Properties.TryGetProperty(typeof(ITextDocument), out document) ? document.FilePath : null;
        }

        public static char CharAt(this ITextSnapshot snapshot, int position)
        {
            return snapshot[position];
        }
    }
}
