/*
 * A WPF Border one unit high, with a caller-given width and a black border brush, used as a spacer
 * element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DebuggerShared.Visualizer.StatementsVisualization
{
    internal class TextExpander : Border
    {
        // Create the border and set its properties
        public TextExpander(double width)
        {
            Height = 1.0;
            Width = width;

            BorderBrush = Brushes.Black;
        }
    }
}
