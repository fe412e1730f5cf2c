using System.Windows;
using System.Windows.Controls.Primitives;

namespace DebuggerShared.Visualizer.Pinned.Control
{
    /// <summary>
    /// Visual Studio styles every scroll bar below it; a pinned window floats outside the themed editor, so it
    /// keeps the system's scroll bars.
    /// </summary>
    public static class ThemingHack
    {
        public static void SetUnthemedScrollbars(FrameworkElement element)
        {
            element.Resources[typeof(ScrollBar)] = new Style(typeof(ScrollBar));
        }
    }
}
