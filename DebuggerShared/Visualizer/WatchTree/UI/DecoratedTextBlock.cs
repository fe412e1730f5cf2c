/*
 * A TextBlock that splits its shown text so every occurrence of DecoratedText is drawn by an
 * inline supplied by a subclass, with plain runs between the matches. Setting OriginalText
 * replaces Text. That change, like a change to DecoratedText, queues UpdateDecorationEffect on the
 * dispatcher rather than running it at once. UpdateDecorationEffect rebuilds Inlines from the
 * joined text of the current runs, so each pass starts from whatever the previous pass produced.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using SolvaVex.Infrastructure.Common.Extensions;
using System.Linq;
using System.Text;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public abstract class DecoratedTextBlock : TextBlock
    {
        public static readonly DependencyProperty DecoratedTextProperty;
        public static readonly DependencyProperty OriginalTextProperty;

        static DecoratedTextBlock()
        {
            // Changing the text to decorate triggers the static callback, which schedules a
            // rebuild.
            DecoratedTextProperty = DependencyProperty.Register("DecoratedText", typeof(string), typeof(DecoratedTextBlock),
                new UIPropertyMetadata(
                    string.Empty,
                    UpdateDecorationEffect));

            OriginalTextProperty = DependencyProperty.Register("OriginalText", typeof(string), typeof(DecoratedTextBlock),
                new PropertyMetadata(default(string), OnOriginalTextChanged));

            // Override the metadata of the DefaultStyleKey property.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DecoratedTextBlock),
                new FrameworkPropertyMetadata(typeof(DecoratedTextBlock)));
        }
        
        public string DecoratedText
        {
            get
            {
                return (string)GetValue(DecoratedTextProperty);
            }

            set
            {
                SetValue(DecoratedTextProperty, value);
            }
        }

        public string OriginalText
        {
            get
            {
                return (string)GetValue(OriginalTextProperty);
            }

            set
            {
                SetValue(OriginalTextProperty, value);
            }
        }

        protected abstract Inline GetDecoratedText(string text);

        private static void OnOriginalTextChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            DecoratedTextBlock textBlock = (DecoratedTextBlock)obj;
            textBlock.Text = textBlock.OriginalText;

            void HighlightAction() => textBlock.UpdateDecorationEffect();
            // Deferred through the current thread's dispatcher so the rebuild sees Inlines after
            // the Text assignment has taken effect.
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)HighlightAction);
        }

        private static void UpdateDecorationEffect(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Nothing is scheduled when both the old and the new value are null or empty, for
            // example a change from null to "".
            if (string.IsNullOrEmpty(e.NewValue as string) && string.IsNullOrEmpty(e.OldValue as string))
                return;

            void HighlightAction() => ((DecoratedTextBlock)sender).UpdateDecorationEffect();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, (System.Action)HighlightAction);
        }

        internal void UpdateDecorationEffect()
        {
            // More than one inline means an earlier pass split the text; in that case the rebuild
            // still runs even without a match, so the old decoration is removed.
            var containsDecoratedText = !string.IsNullOrEmpty(DecoratedText) && GetCompleteText().Contains(DecoratedText, false);
            var hasInlines = Inlines.Count > 1;
            if (!containsDecoratedText && !hasInlines)
                return;

            // Only Run inlines contribute to the rebuilt text, and decorated runs are included, so
            // the full string is recovered after earlier splits.
            var completeText = GetCompleteText();
            Inlines.Clear();

            var indexes = string.IsNullOrEmpty(DecoratedText)
                ? Enumerable.Empty<int>() : completeText.IndicesOf(DecoratedText, false);
            if (!indexes.Any())
            {
                // No match left: the split pieces collapse back into a single plain inline.
                Inlines.Add(completeText);
                return;
            }

            var decoratedLen = DecoratedText.Length;

            // Matches that overlap an earlier kept match are dropped, so the substrings below
            // never overlap.
            indexes = RemoveIntersections(indexes, decoratedLen);

            var startIndex = 0;
            foreach (var index in indexes)
            {
                // May add an empty run when a match starts exactly at startIndex, for example a
                // match at index 0.
                Inlines.Add(completeText.Substring(startIndex, index - startIndex));
                Inlines.Add(GetDecoratedText(completeText.Substring(index, DecoratedText.Length)));
                startIndex = index + DecoratedText.Length;
            }

            // Text after the last match; empty when the text ends with a match.
            Inlines.Add(completeText.Substring(startIndex));
        }

        /// <summary>
        /// Greedy and single pass, and it assumes the indices arrive in ascending order. With
        /// length 2 and indices 0, 1, 2: 0 is kept (prev becomes 2), 1 is dropped because 1 &lt; 2,
        /// and 2 is kept because 2 &gt;= 2, giving [0, 2].
        /// </summary>
        private static IEnumerable<int> RemoveIntersections(IEnumerable<int> indicesOfHighlightString, int decoratedLen)
        {
            var res = new List<int>();
            var prev = -1;
            foreach (var index in indicesOfHighlightString)
            {
                if (index >= prev)
                {
                    res.Add(index);
                    prev = index + decoratedLen;
                }
            }

            return res;
        }

        private string GetCompleteText()
        {
            return Inlines.OfType<Run>().Aggregate(new StringBuilder(), (sb, run) => sb.Append(run.Text), sb => sb.ToString());
        }
    }
}
