/*
 * Shows the compare button only for a WatchContextData whose selection holds exactly one node in
 * compare mode. That node must show different text across its columns and at most two values; any
 * other input, including a non-WatchContextData value, collapses the button.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Visualizer.WatchTree.UI.Converters
{
  public class CompareButtonVisibilityConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      var vm = value as WatchContextData;
      if (vm == null)
        return Visibility.Collapsed;

      var selectedNodes = vm.SelectedNodes.Select(node => node)
                                      .Where(node => node.IsInCompareMode)
                                      .ToList();

      // Zero matching nodes and two or more matching nodes are both rejected here.
      if (selectedNodes.Count != 1)
        return Visibility.Collapsed;

      var selectedNode = selectedNodes[0];

      if (!selectedNode.HasDifferentTextInColumns)
        return Visibility.Collapsed;

      // Three or more shown values hide the button, while one or two pass.
      if (selectedNode.GetValuesShownInNode().Count() > 2)
        return Visibility.Collapsed;

      return Visibility.Visible;

    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
