/*
 * Builds a text decoration collection holding one black line, one pixel thick, drawn at the
 * requested location (over, through or under the text).
 */
using System.Windows;
using System.Windows.Media;

/// <summary>
/// Helper class for TextDecorators
/// </summary>
internal static class TextDecorationsHelper
{
    /// <summary>
    /// Creates a new TextDecorationCollection with a thin line.
    /// </summary>
    /// <param name="typeOfLine">type of the line to create (Overline, Strikethrough, Underline)</param>
    /// <returns>the new TextDecorationCollection</returns>
    public static TextDecorationCollection CreateLine(TextDecorationLocation typeOfLine)
    {
        return new TextDecorationCollection
        {
            new TextDecoration
            {
                // Pixel units keep the thickness at 1 whatever the font size, instead of scaling
                // it with the text.
                Pen = new Pen(Brushes.Black, 1),
                PenThicknessUnit = TextDecorationUnit.Pixel,
                Location = typeOfLine,
            }
        };
    }
}
