/*
 * A WPF behavior attached to a WrapPanel that shows a tracepoint message as a run of text blocks,
 * one per segment, with value segments in bold. The panel is rebuilt from scratch when the
 * behavior attaches and again whenever Segments changes. TracepointMessageSegment is the plain
 * data item that holds a piece of text and whether it is a value.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interactivity;
using System.Windows.Controls;
using DebuggerShared.Visualizer.WatchTree.UI;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public class TracepointMessageFormattingBehavior : Behavior<WrapPanel>
    {
        /// <summary>
        /// The change callback calls SetText, so assigning a new segment sequence rebuilds the
        /// panel.
        /// </summary>
        public static readonly DependencyProperty SegmentsProperty = DependencyProperty.Register("Segments",
                                                         typeof(IEnumerable<TracepointMessageSegment>), typeof(TracepointMessageFormattingBehavior), new UIPropertyMetadata(null, new PropertyChangedCallback(SegmentsChanged)));


        protected override void OnAttached()
        {
            base.OnAttached();
            // Covers segments that were set before the behavior was attached, when the change
            // callback had no panel to fill.
            SetText();
        }

        public IEnumerable<TracepointMessageSegment> Segments
        {
            get { return (IEnumerable<TracepointMessageSegment>)GetValue(SegmentsProperty); }
            set { SetValue(SegmentsProperty, value); }
        }

        private static void SegmentsChanged(DependencyObject dependencyObject,
                                     DependencyPropertyChangedEventArgs e)
        {
            var behavior = dependencyObject as TracepointMessageFormattingBehavior;
            // The callback is static, so it casts the sender back to the behavior; the
            // null-conditional guards a sender of another type.
            behavior?.SetText();
        }

        private void SetText()
        {
            // Nothing happens until both the segments and the panel exist; a null Segments leaves
            // the existing children in place.
            if (this.Segments != null && this.AssociatedObject != null)
            {
                // Clearing first means each rebuild replaces the old blocks instead of appending
                // to them.
                this.AssociatedObject.Children.Clear();
                foreach (var messageSegment in Segments)
                {
                    var highlightTextBlock = new HighlightTextBlock { OriginalText =  messageSegment.Text };
                    if (messageSegment.IsValue)
                    {
                        highlightTextBlock.FontWeight = FontWeights.Bold;
                    }
                    this.AssociatedObject.Children.Add(highlightTextBlock);
                }
            }
        }

    }

    public class TracepointMessageSegment
    {
        public string Text { get; set; }
        public bool IsValue { get; set; }

        public TracepointMessageSegment(string text, bool isValue)
        {
            this.Text = text;
            this.IsValue = isValue;
        }
    }
}
