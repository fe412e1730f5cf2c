/*
 * Value converter that finds the GridViewColumn a visual element belongs to. It walks up the
 * visual tree to the nearest GridViewRowPresenter and uses the index of the presenter's direct
 * child on that path as the column index. When no column is found it returns Binding.DoNothing, so
 * the binding target keeps its current value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace DebuggerShared.Visualizer.WatchTree.UI
{
    public class FindColumnAncestor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return TryFindColumnAncestor(value) ?? Binding.DoNothing;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        /// <summary>
        /// Returns null when the input is not a DependencyObject, when no presenter is an ancestor,
        /// or when the child index has no matching column; only the nearest presenter is checked.
        /// </summary>
        public static GridViewColumn TryFindColumnAncestor(object dependencyObject)
        {
            var child = dependencyObject as DependencyObject;
            if (child != null)
            {
                var parent = VisualTreeHelper.GetParent(child);
                while (parent != null)
                {
                    var p = parent as GridViewRowPresenter;
                    if (p != null)
                    {
                        // At this point child is the presenter's direct child on the path up,
                        // because child moves up one level with each step of the loop.
                        var index = FindChildIndex(p, child);
                        if (index >= 0 && p.Columns.Count > index)
                        {
                            return p.Columns[index];
                        }
                        return null;
                    }
                    child = parent;
                    parent = VisualTreeHelper.GetParent(child);
                }
            }
            return null;
        }
        /// <summary>
        /// Linear scan over the visual children; returns -1 when child is not a direct child of
        /// parent.
        /// </summary>
        private static int FindChildIndex(DependencyObject parent, DependencyObject child)
        {
            var childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < childCount; i++)
            {
                if (VisualTreeHelper.GetChild(parent, i) == child)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
