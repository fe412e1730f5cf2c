/*
 * Closes a dialog from a binding: when the attached DialogResult value changes, it is copied to
 * the window's DialogResult.
 */
using System.Windows;

namespace DebuggerShared.Helpers.AttachedProperties
{
    public static class DialogCloser
    {
        public static readonly DependencyProperty DialogResultProperty = DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(DialogCloser), new PropertyMetadata(DialogResultChanged));

        private static void DialogResultChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = d as Window;
            // Changes made before the window has loaded are ignored. Only a window shown with
            // ShowDialog accepts a DialogResult.
            if (window != null && window.IsLoaded)
            {
                window.DialogResult = e.NewValue as bool?;
            }
        }

        public static void SetDialogResult(Window target, bool? value)
        {
            target.SetValue(DialogResultProperty, value);
        }
    }
}
