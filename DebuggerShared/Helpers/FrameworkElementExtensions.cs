using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DebuggerShared.Helpers
{
    public static class FrameworkElementExtensions
    {
        /// <summary>
        /// Opens the element's context menu at the mouse and marks the click handled, so nothing
        /// else acts on it.
        /// </summary>
        public static void OpenContextMenuAndHandleMouseButtonEventArgs(this FrameworkElement element, MouseButtonEventArgs e)
        {
            var contextMenu = element.ContextMenu;
            if (contextMenu != null)
            {
                contextMenu.PlacementTarget = element;
                contextMenu.Placement = PlacementMode.MousePoint;
                contextMenu.IsOpen = true;
            }
            e.Handled = true;
        }
    }
}
