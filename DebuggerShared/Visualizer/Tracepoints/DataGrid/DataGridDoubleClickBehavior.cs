/*
 * Turns a double-click on an Xceed DataGridControl into a call on a bindable ICommand. OnAttached
 * subscribes to the grid's MouseDoubleClick event. The handler passes the bound CommandParameter
 * or, if that is null, the grid's selected item. It does nothing when both are null or when
 * CanExecute returns false.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;
using Xceed.Wpf.DataGrid;

// ReSharper disable once CheckNamespace
namespace DebuggerShared.Visualizer.Tracepoints.DataGrid
{
    public class DataGridDoubleClickBehavior : Behavior<DataGridControl>
    {
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), 
                                        typeof(DataGridDoubleClickBehavior), 
                                        new UIPropertyMetadata(null));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand),
                                        typeof(DataGridDoubleClickBehavior),
                                        new UIPropertyMetadata(null));
        
        protected override void OnAttached()
        {
            base.OnAttached();
            // The handler is added here and is not removed anywhere in this class.
            this.AssociatedObject.MouseDoubleClick += AssociatedObjectMouseDoubleClick;
        }

        private void AssociatedObjectMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // An explicit CommandParameter takes priority over the selection, so binding it makes
            // the selected row irrelevant.
            object param = CommandParameter ?? this.AssociatedObject.SelectedItem;

            if (param == null)
            {
                return;
            }

            // Command is read without a null check, so Command must be bound before a double-click
            // with a non-null parameter reaches this line.
            if (Command.CanExecute(param))
            {
                Command.Execute(param);
            }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand) GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
    }
}
