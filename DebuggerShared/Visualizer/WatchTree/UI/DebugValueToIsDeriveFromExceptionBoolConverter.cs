/*
 * One-way WPF converter that gives true only for a DebugValue whose concrete type name is exactly
 * ExceptionWrapper's full name. Any other value, including null, gives false, and ConvertBack is
 * unsupported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using GALTEZA.Debugger.Probe;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public class DebugValueToIsDeriveFromExceptionBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var debugValue = value as DebugValue;
            if (debugValue == null)
            {
                return false;
            }

            // Type names are compared as strings, so a type that derives from ExceptionWrapper
            // does not match.
            return debugValue.ConcreteTypeReference == typeof(ExceptionWrapper).FullName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // not needed
            throw new NotSupportedException();
        }
    }
}
