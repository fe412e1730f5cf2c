/*
 * Fills a Panel's Children from a collection given through an attached property, so the children
 * can be supplied by a binding.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DebuggerShared.Helpers.AttachedProperties
{
    public static class SetCollection
    {
        public static readonly DependencyProperty ChildrenProperty
            = DependencyProperty.RegisterAttached("Children", typeof (ICollection<UIElement>), typeof (SetCollection),
                                                  new UIPropertyMetadata(OnChildrenPropertyChanged));

        public static ICollection<UIElement> GetChildren(DependencyObject obj)
        {
            return (ICollection<UIElement>) obj.GetValue(ChildrenProperty);
        }

        public static void SetChildren(DependencyObject obj, ICollection<UIElement> value)
        {
            obj.SetValue(ChildrenProperty, value);
        }

        /// <summary>
        /// Each assignment clears the panel and adds every element again. Later changes inside the
        /// same collection are not picked up, because only a change of the property value runs this
        /// callback.
        /// </summary>
        private static void OnChildrenPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var panel = sender as Panel;
            var collection = e.NewValue as ICollection<UIElement>;

            panel.Children.Clear();
            if (collection == null)
            {
                return;
            }
            foreach (UIElement child in collection)
            {
                panel.Children.Add(child);
            }
        }
    }
}
