/*
 * Lets a bindable EventHandler receive the QueryDistinctValue event of one item property of a
 * DataGridCollectionViewSource. The item property is found by matching ItemPropertyName against
 * the source's ItemProperties. The handler is attached on attach and again whenever the name or
 * the handler changes. On a name change, the handler is first removed from the property with the
 * old name.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interactivity;
using Xceed.Wpf.DataGrid;

namespace DebuggerShared.Visualizer.Tracepoints.DataGrid
{
    /// <summary>
    /// The xceed datagrid doesn't seem to expose a way to bind the QueryDistinctValue event to a view model.
    /// This behavior tries to do that
    /// </summary>
    public class QueryDistinctValueMvvmBehavior : Behavior<DataGridCollectionViewSource>
    {
        public static readonly DependencyProperty ItemPropertyNameProperty =
            DependencyProperty.Register(
                "ItemPropertyName",
                typeof(string),
                typeof(QueryDistinctValueMvvmBehavior),
                new PropertyMetadata(null, ItemPropertyNameChanged));
        /// <summary>
        /// A change of handler re-runs the attach step for the current ItemPropertyName.
        /// </summary>
        public static readonly DependencyProperty EventHandlerProperty =
            DependencyProperty.Register("EventHandler", typeof(EventHandler<QueryDistinctValueEventArgs>), typeof(QueryDistinctValueMvvmBehavior), new PropertyMetadata(EventHandlerChanged));

        protected override void OnAttached()
        {
            base.OnAttached();
            // Values bound before attachment had no AssociatedObject to work on, so the handler is
            // attached here.
            UpdateItemProperty(ItemPropertyName);
        }

        /// <summary>
        /// The name of the item property the EventHandler is attached to
        /// </summary>
        public string ItemPropertyName
        {
            get { return (string)GetValue(ItemPropertyNameProperty); }
            set { SetValue(ItemPropertyNameProperty, value); }
        }

        public EventHandler<QueryDistinctValueEventArgs> EventHandler
        {
            get { return (EventHandler<QueryDistinctValueEventArgs>)GetValue(EventHandlerProperty); }
            set { SetValue(EventHandlerProperty, value); }
        }

        private static void ItemPropertyNameChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var behavior = dependencyObject as QueryDistinctValueMvvmBehavior;
            behavior?.UpdateItemProperty(e.NewValue as string, e.OldValue as string);
        }

        private static void EventHandlerChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var behavior = dependencyObject as QueryDistinctValueMvvmBehavior;
            var oldHandler = e.OldValue as EventHandler<QueryDistinctValueEventArgs>;
            if (behavior?.AssociatedObject != null && oldHandler != null)
            {
                DataGridItemPropertyBase oldItemProperty = behavior.AssociatedObject.ItemProperties.FirstOrDefault(p => p.Name == behavior.ItemPropertyName);
                if (oldItemProperty != null) oldItemProperty.QueryDistinctValue -= oldHandler;
            }
            behavior?.UpdateItemProperty(behavior.ItemPropertyName);
        }

        private void UpdateItemProperty(string name, string oldName = null)
        {
            // Before attachment there are no ItemProperties to search, and OnAttached repeats the
            // work later.
            if (AssociatedObject == null)
                return;
            if (oldName != null)
            {
                DataGridItemPropertyBase oldItemProperty = AssociatedObject.ItemProperties.FirstOrDefault(p => p.Name == oldName);
                // Removal uses the current EventHandler value, since only the name changed in this
                // call.
                if (oldItemProperty != null && EventHandler != null) oldItemProperty.QueryDistinctValue -= EventHandler;
            }
            DataGridItemPropertyBase itemProperty = AssociatedObject.ItemProperties.FirstOrDefault(p => p.Name == name);
            // A name with no matching item property, or a null handler, attaches nothing; names
            // are compared with ordinal string equality.
            if (itemProperty != null && EventHandler != null) itemProperty.QueryDistinctValue += EventHandler;
        }
    }
}
