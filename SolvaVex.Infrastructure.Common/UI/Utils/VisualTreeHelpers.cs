/*
 * Walks the WPF element tree: up through visual parents (logical parents where an element has no
 * visual one, e.g. a popup's root or a Hyperlink), down through visual children.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace SolvaVex.Infrastructure.Common.UI.Utils
{
    public static class VisualTreeHelpers
    {
        /// <summary>
        /// The nearest ancestor of type T, not the element itself; null when there is none.
        /// </summary>
        public static T TryFindParent<T>(this object child) where T : class
        {
            return TryFindParent<T>(child, null);
        }

        /// <summary>
        /// The nearest ancestor of type T that the predicate (if any) accepts.
        /// </summary>
        public static T TryFindParent<T>(this object child, Func<T, bool> predicate) where T : class
        {
            foreach (var parent in GetParents(child as DependencyObject))
            {
                var typed = parent as T;
                if (typed != null && (predicate == null || predicate(typed)))
                {
                    return typed;
                }
            }
            return null;
        }

        /// <summary>
        /// The farthest ancestor of type T, not the element itself; null when there is none.
        /// </summary>
        public static T TryFindTopParent<T>(this object child) where T : class
        {
            T top = null;
            foreach (var parent in GetParents(child as DependencyObject))
            {
                top = parent as T ?? top;
            }
            return top;
        }

        public static IEnumerable<DependencyObject> GetSelfAndParents(this DependencyObject element)
        {
            if (element == null)
            {
                yield break;
            }
            yield return element;
            foreach (var parent in GetParents(element))
            {
                yield return parent;
            }
        }

        /// <summary>
        /// The nearest descendant of type T, searching level by level.
        /// </summary>
        public static T FindFirstChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }
            var queue = new Queue<DependencyObject>(GetChildren(parent));
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                var typed = current as T;
                if (typed != null)
                {
                    return typed;
                }
                foreach (var child in GetChildren(current))
                {
                    queue.Enqueue(child);
                }
            }
            return null;
        }

        /// <summary>
        /// The visual children of type T, or with recursive all such descendants, in tree order.
        /// </summary>
        public static List<T> FindVisualChildren<T>(this DependencyObject parent, bool recursive) where T : DependencyObject
        {
            var result = new List<T>();
            if (parent != null)
            {
                CollectChildren(parent, recursive, result);
            }
            return result;
        }

        private static void CollectChildren<T>(DependencyObject parent, bool recursive, List<T> result) where T : DependencyObject
        {
            foreach (var child in GetChildren(parent))
            {
                var typed = child as T;
                if (typed != null)
                {
                    result.Add(typed);
                }
                if (recursive)
                {
                    CollectChildren(child, true, result);
                }
            }
        }

        private static IEnumerable<DependencyObject> GetChildren(DependencyObject parent)
        {
            if (!(parent is Visual || parent is Visual3D))
            {
                yield break;
            }
            var count = VisualTreeHelper.GetChildrenCount(parent);
            for (var i = 0; i < count; i++)
            {
                yield return VisualTreeHelper.GetChild(parent, i);
            }
        }

        private static IEnumerable<DependencyObject> GetParents(DependencyObject element)
        {
            for (var parent = GetParent(element); parent != null; parent = GetParent(parent))
            {
                yield return parent;
            }
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element == null)
            {
                return null;
            }
            if (element is Visual || element is Visual3D)
            {
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            }
            var contentElement = element as ContentElement;
            if (contentElement != null)
            {
                return ContentOperations.GetParent(contentElement) ?? LogicalTreeHelper.GetParent(contentElement);
            }
            return null;
        }
    }
}
