/*
 * Sets a watch tree node's opacity by whether its first value can be compared with a chosen value.
 * Binding slot 0 must hold the WatchTreeNode and slot 1 the value to compare against. The result
 * is 0.5 when the node's value stands for a type or the two concrete types are not comparable, and
 * 1 otherwise; only the forward direction is implemented.
 */
using System;
using System.Linq;
using System.Globalization;
using System.Windows.Data;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Visualizer.WatchTree.UI.Converters
{
  public class ComapreCandidatesOpacityConverter : IMultiValueConverter
  {
    public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
      return Convert(values);
    }

    static double Convert(object[] values)
    {
      // A null comparison target means no comparison is in progress, so the node stays fully
      // opaque.
      var valueToBeCompared = (ProfilingServerShared.IDataValue)values[1];
      if (valueToBeCompared == null)
        return 1;

      var dataValue =((WatchTreeNode)values[0]).Values.FirstOrDefault();
      // A node with no values has nothing to compare and also stays at 1.
      if (dataValue == null)
        return 1;

      if (dataValue.ObjectValue.RepresentsType)
        return 0.5;

      if (!ComparisonCandidateFinder.AreTypesComparable(new [] { dataValue.ObjectValue.GetConcreteType(), valueToBeCompared.GetConcreteType() }))
        return 0.5;

      return 1;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
