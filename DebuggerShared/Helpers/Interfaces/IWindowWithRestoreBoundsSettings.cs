/*
 * A window that keeps its last bounds in settings (StoredRestoreBounds), so RememberRestoreBounds
 * can put it back where the user left it. The other members are the window's own.
 */
using System.ComponentModel;
using System.Windows;

namespace DebuggerShared.Helpers.Interfaces
{
    public interface IWindowWithRestoreBoundsSettings
    {
        Rect StoredRestoreBounds { get; set; }

        event RoutedEventHandler Loaded;

        event CancelEventHandler Closing;

        double Left { get; set; }

        double Top { get; set; }

        double Width { get; set; }

        double Height { get; set; }

        double ActualWidth { get; }

        double ActualHeight { get; }

        double MinWidth { get; set; }

        double MinHeight { get; set; }

        WindowStartupLocation WindowStartupLocation { get; set; }

        object GetValue(DependencyProperty dp);

        void SetValue(DependencyProperty dp, object value);
    }
}
