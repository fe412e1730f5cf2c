/*
 * Describes one run of text with its weight, colour, wrapping and tooltip. The constructors differ
 * in whether the default colour is used. Only the text-only constructor, and the text-and-weight
 * one that chains to it, set UseDefaultColor. The constructors that take a brush leave it false
 * and store the brush.
 */
using System.Windows;
using System.Windows.Media;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.ContextActions
{
    public class RichTextFragment : ObservableObject
    {
        /// <summary>
        /// See http://msdn.microsoft.com/en-us/library/system.windows.textwrapping(v=VS.110).aspx
        /// </summary>
        public TextWrapping TextWrapping { get; set; } = TextWrapping.NoWrap;

        /// <summary>
        /// Chains to the text-only constructor, so this fragment also keeps the default colour.
        /// </summary>
        public RichTextFragment(string text, FontWeight fontWeight) : this(text)
        {
            FontWeight = fontWeight;
        }

        /// <summary>
        /// Uses regular weight, and because a colour is given, UseDefaultColor stays false.
        /// </summary>
        public RichTextFragment(string text, Brush foregroundColor) : this(text, foregroundColor, FontWeights.Regular)
        {
        }

        public static implicit operator RichTextFragment(string text)
        {
            return new RichTextFragment(text, FontWeights.Regular);
        }

        public RichTextFragment(string text, Brush foregroundColor, FontWeight weight)
        {
            Text = text;
            ForegroundColor = foregroundColor;
            FontWeight = weight;
        }

        /// <summary>
        /// Leaves ForegroundColor null and FontWeight at its default value.
        /// </summary>
        public RichTextFragment(string text)
        {
            UseDefaultColor = true;
            Text = text;
        }

        public bool UseDefaultColor { get; set; }
        public string Text { get; set; }
        public Brush ForegroundColor { get; set; }
        public FontWeight FontWeight { get; set; }
        public bool SuppressMnemonicsSupport { get; set; }
        public object ToolTip { get; set; }

        public override string ToString()
        {
            // Returns null when the fragment was created with null text.
            return Text;
        }

    }

}
