/*
 * Two color orderings: alphabetical, or by hue, saturation and brightness.
 */
namespace SolvaVex.Infrastructure.Common.UI.Controls
{
    public enum ColorSortingMode
    {
        Alphabetical,
        HueSaturationBrightness
    }
}
