/*
 * Turns a bound element into the current search text of the topmost GenericWatchControl above it
 * in the visual tree. Text inside the watch control can bind to this to highlight that search. A
 * value that is not a FrameworkElement, or has no such ancestor, yields null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DebuggerShared;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace DebuggerShared.Visualizer.WatchTree.UI.Converters
{
  public class Self2HighlightedTextConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var frameworkElement = value as FrameworkElement;
      if (frameworkElement == null)
        return null;

      var parent = VisualTreeHelpers.TryFindTopParent<GenericWatchControl>(frameworkElement);
      if (parent == null)
        return null;

      return parent.SearchTextBoxContent;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
