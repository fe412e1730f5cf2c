/*
 * A Grid that hosts one adornment element; Child yields its first child as a FrameworkElement, or
 * null once Clear has emptied it or when the child is not one.
 */
using System.Windows;
using System.Windows.Controls;

namespace DebuggerShared.Hud.InterLine
{
    public class AdornmentWrapper : Grid
    {
        public AdornmentWrapper(UIElement child)
        {
            Children.Add(child);
        }

        public bool HasAdornment => Children.Count > 0;
        public FrameworkElement Child => HasAdornment ? Children[0] as FrameworkElement : null;

        public void Clear()
        {
            Children.Clear();
        }
    }
}
