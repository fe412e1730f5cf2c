using System.Windows;
using System.Windows.Controls.Primitives;

namespace DebuggerShared.Hud
{
    public enum VerticalPlacement
    {
        Top,
        Bottom
    }

    public enum HorizontalPlacement
    {
        Left,
        Center,
        Right
    }

    /// <summary>
    /// Places a popup relative to its target: above or below it, and aligned to its left edge,
    /// its center or its right edge; the offset WPF passes in is added.
    /// </summary>
    public static class PopupPlacement
    {
        public static CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset,
            VerticalPlacement verticalPlacement, HorizontalPlacement horizontalPlacement)
        {
            double x;
            switch (horizontalPlacement)
            {
                case HorizontalPlacement.Center:
                    x = (targetSize.Width - popupSize.Width) / 2;
                    break;
                case HorizontalPlacement.Right:
                    x = targetSize.Width - popupSize.Width;
                    break;
                default:
                    x = 0;
                    break;
            }
            var y = verticalPlacement == VerticalPlacement.Top ? -popupSize.Height : targetSize.Height;
            return new[] { new CustomPopupPlacement(new Point(x + offset.X, y + offset.Y), PopupPrimaryAxis.Horizontal) };
        }
    }
}
