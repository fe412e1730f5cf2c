using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace AutoSizingGridView.Helpers
{
    internal static class VisualTreeHelpers
    {
        /// <summary>
        /// The nearest ancestor of type T, not the element itself; logical parents are followed
        /// where there is no visual one. Null when there is none.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject child) where T : DependencyObject
        {
            var parent = GetParent(child);
            while (parent != null && !(parent is T))
            {
                parent = GetParent(parent);
            }
            return (T)parent;
        }

        /// <summary>
        /// The nearest visual descendant of type T, searching level by level.
        /// </summary>
        public static T FindFirstChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            var queue = new Queue<DependencyObject>();
            queue.Enqueue(parent);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var count = current is Visual ? VisualTreeHelper.GetChildrenCount(current) : 0;
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T)
                    {
                        return (T)child;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        private static DependencyObject GetParent(DependencyObject child)
        {
            if (child == null)
            {
                return null;
            }
            return (child is Visual ? VisualTreeHelper.GetParent(child) : null) ?? LogicalTreeHelper.GetParent(child);
        }
    }
}
