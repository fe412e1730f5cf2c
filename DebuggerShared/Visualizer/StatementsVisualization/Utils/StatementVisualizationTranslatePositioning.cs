/*
 * Multi-value WPF converter that turns a visibility flag and a length into an offset: values[0]
 * Visible with values[1] 30.0 gives -30.0, and any other visibility gives 0.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DebuggerShared.Visualizer.StatementsVisualization.Utils
{
    internal class StatementVisualizationTranslatePositioning : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter,
            CultureInfo culture)
        {
                double result;
                // Both values are unboxed directly, so values[1] must be a boxed double or the
                // cast throws.
                if ((Visibility)values[0] == Visibility.Visible)
                    result = -(double)values[1];
                else
                    result = 0;

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
