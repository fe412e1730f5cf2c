/*
 * WPF converter that unboxes the bound value as bool and boxes it again; a non-bool value throws
 * InvalidCastException, a null one NullReferenceException, and ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    public class TestConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
