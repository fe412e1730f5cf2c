/*
 * One-way WPF converter that gives true when the bound value is a QuickWatchViewModelBase or
 * derives from it, and false for null or any other type; ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using DebuggerShared.Visualizer.WatchTree.UI.ViewModels;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public class QuickWatchViewModelBaseToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && typeof(QuickWatchViewModelBase).IsInstanceOfType(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
