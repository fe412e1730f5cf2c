/*
 * Decorated text block that paints each match of DecoratedText with a background brush. It uses
 * HighlightedBrush when that is set, and otherwise the application resource stored under the theme
 * highlight key. Changing HighlightedBrush rebuilds the inlines at once, not through the
 * dispatcher, so the new runs pick up the brush.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DebuggerShared.Themes;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public class HighlightTextBlock : DecoratedTextBlock
    {
        public static readonly DependencyProperty HighlightedBrushProperty =
            DependencyProperty.Register("HighlightedBrush", typeof(Brush), typeof(HighlightTextBlock),
                new PropertyMetadata(OnHighlightedBrushChanged));


        public Brush HighlightedBrush
        {
            get { return (Brush)GetValue(HighlightedBrushProperty); }
            set { SetValue(HighlightedBrushProperty, value); }
        }

        private static void OnHighlightedBrushChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            ((DecoratedTextBlock)obj).UpdateDecorationEffect();
        }

        protected override Inline GetDecoratedText(string text)
        {
            return new Run
            {
                Text = text,
                Background = HighlightedBrush ?? (Brush)Application.Current.Resources[ThemeResourcesText.HighlightTextBlockBrushBrushKey]
            };
        }
    }
}
