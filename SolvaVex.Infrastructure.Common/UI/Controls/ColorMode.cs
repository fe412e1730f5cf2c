/*
 * Lists two color modes for UI controls: palette or canvas.
 */
namespace SolvaVex.Infrastructure.Common.UI.Controls
{
    public enum ColorMode
    {
        ColorPalette,
        ColorCanvas
    }
}
