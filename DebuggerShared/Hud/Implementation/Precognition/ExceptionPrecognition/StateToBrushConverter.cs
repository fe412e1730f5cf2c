/*
 * A WPF converter that maps ExceptionImminent to a dark orange brush and every other
 * ImminentExceptionState to null. Converting back is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace DebuggerShared.Hud.Implementation.Precognition.ExceptionPrecognition
{
    public class StateToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws when the bound value is null, instead of returning null.
            if ((ImminentExceptionState)value != ImminentExceptionState.ExceptionImminent)
            {
                return null;
            }

            return Brushes.DarkOrange;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
