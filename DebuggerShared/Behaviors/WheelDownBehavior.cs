/*
 * Runs the bound Command with CommandParameter when the middle mouse button is released over the
 * attached element.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DebuggerShared.Behaviors
{
    public class WheelDownBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The default is null; the handler uses the value without checking it.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(WheelDownBehavior), new PropertyMetadata(null));

        /// <summary>
        /// The default is null; it is passed to Execute as given.
        /// </summary>
        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(WheelDownBehavior), new PropertyMetadata(null));

        protected override void OnAttached()
        {
            AssociatedObject.MouseUp += OnMouseUp;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseUp -= OnMouseUp;
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Only a middle-button release matches; other buttons pass through. Execute is called
        /// directly and the event is not marked handled.
        /// </summary>
        private void OnMouseUp(object sender, MouseButtonEventArgs mouseButtonEventArgs)
        {
            if (mouseButtonEventArgs.ChangedButton == MouseButton.Middle)
            {
                Command.Execute(CommandParameter);
            }
        }
    }
}
