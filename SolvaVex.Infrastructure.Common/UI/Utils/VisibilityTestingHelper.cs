using System.Windows;

namespace SolvaVex.Infrastructure.Common.UI.Utils
{
    /// <summary>
    /// Tells whether an element shows all of itself inside a container, e.g. whether a text is
    /// trimmed or scrolled out of view.
    /// </summary>
    public class VisibilityTestingHelper
    {
        /// <summary>
        /// False when the element is hidden, when it got less room than it desires (measure it
        /// unconstrained first), or when any part of it lies outside the container.
        /// </summary>
        public bool IsFullyVisible(FrameworkElement element, FrameworkElement container)
        {
            if (!element.IsVisible)
            {
                return false;
            }
            if (DoubleUtil.GreaterThan(element.DesiredSize.Width, element.ActualWidth + element.Margin.Left + element.Margin.Right) ||
                DoubleUtil.GreaterThan(element.DesiredSize.Height, element.ActualHeight + element.Margin.Top + element.Margin.Bottom))
            {
                return false;
            }
            if (!element.IsDescendantOf(container))
            {
                return false;
            }
            var bounds = element.TransformToAncestor(container).TransformBounds(new Rect(0, 0, element.ActualWidth, element.ActualHeight));
            return new Rect(0, 0, container.ActualWidth, container.ActualHeight).Contains(bounds);
        }
    }
}
