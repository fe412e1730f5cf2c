/*
 * Decorated text block that renders each match of DecoratedText as a bold run.
 */
using System.Windows;
using System.Windows.Documents;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public class BoldedTextBlock : DecoratedTextBlock
    {

        protected override Inline GetDecoratedText(string text)
        {
            return new Run { Text = text, FontWeight = FontWeights.Bold };
        }
    }
}
