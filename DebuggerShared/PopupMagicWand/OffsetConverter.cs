/*
 * One-way binding converter that turns a positive width into a negative offset of half that width
 * plus ten, and anything else into zero.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows;

namespace PopupMagicWand
{
    class OffsetConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null and any value that is not a double count as 0.
            double place = value is double ? (double)value : 0;
            // For 200 the result is -200 / 2 + 10 = -90; zero or a negative input gives 0.
            if (place > 0)
                return (-1 * place / 2) + 10;
            return 0;
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
