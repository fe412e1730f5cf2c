/*
 * A WPF converter that shows an element only for ExceptionImminent. Other states give Hidden
 * rather than Collapsed, so the element keeps its layout space.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    public class StateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws on unboxing instead of mapping to Hidden.
            return (ImminentExceptionState)value ==
                   ImminentExceptionState.ExceptionImminent
                ? Visibility.Visible
                : Visibility.Hidden;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
