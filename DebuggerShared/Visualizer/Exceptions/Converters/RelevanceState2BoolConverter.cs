/*
 * Maps an ExceptionRelevanceState to true only for CurrentSession; every other state gives false.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DebuggerShared.Visualizer.Exceptions.Converters
{
    public class RelevanceState2BoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws when the value is null.
            return ((ExceptionRelevanceState) value) == ExceptionRelevanceState.CurrentSession;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
