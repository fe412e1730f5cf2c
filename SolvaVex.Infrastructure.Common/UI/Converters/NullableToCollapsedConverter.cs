/*
 * Maps a binding value to Visibility for one-way use: null collapses the element, and any other
 * value, including an empty string or zero, shows it. ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace SolvaVex.Infrastructure.Common.UI.Converters
{
    public class NullableToCollapsedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
