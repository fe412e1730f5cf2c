/*
 * Converts a bool into Visible for true and Collapsed for false, for WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DebuggerShared.Visualizer.Exceptions.Converters
{
    public class Bool2VisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Collapsed, not Hidden, so a false value frees the element's layout space. The cast
            // throws for null or non-bool input.
            return ((bool) value) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
