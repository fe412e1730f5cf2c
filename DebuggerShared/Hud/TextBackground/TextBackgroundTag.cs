/*
 * Immutable tag describing one background: its brush, its opacity, how much of the line it covers,
 * and which adornment layer it goes to.
 */
using System.Windows.Media;
using Microsoft.VisualStudio.Text.Tagging;

namespace DebuggerShared.Hud.TextBackground
{
    internal class TextBackgroundTag : ITag
    {
        /// <summary>
        /// Each value maps to the adornment layer of the same name, except HideVSBackground, which
        /// uses the HideYellow layer.
        /// </summary>
        public enum TextBackgroundTagPosition
        {
            HideVSBackground,
            Background,
            Selected,
            Hover,
            Mark
        }

        public TextBackgroundTag(Brush brush, double opacity, TextBackgroundOptions backgroundCoverage, TextBackgroundTagPosition position)
        {
            Brush = brush;
            Opacity = opacity;
            BackgroundCoverage = backgroundCoverage;
            Position = position;
        }

        public Brush Brush { get; private set; }
        public double Opacity { get; private set; }
        public TextBackgroundOptions BackgroundCoverage { get; private set; }
        public TextBackgroundTagPosition Position { get; private set; }
    }
}
