using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DebuggerShared.Visualizer
{
    public class WindowDragBehavior : Behavior<Window>
    {
        public static readonly DependencyProperty IsDragButtonCheckedProperty = DependencyProperty.Register(
            "IsDragButtonChecked", typeof(bool), typeof(WindowDragBehavior), null);

        /// <summary>
        ///     Gets or sets whether pressing the left mouse button drags the window.
        /// </summary>
        public bool IsDragButtonChecked
        {
            get { return (bool) GetValue(IsDragButtonCheckedProperty); }
            set { SetValue(IsDragButtonCheckedProperty, value); }
        }

        /// <summary>
        ///     Initializes the behavior by registering a handler for the target's MouseDown event.
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseDown += WindowMouseDownHandler;
        }

        private void WindowMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left && IsDragButtonChecked)
            {
                AssociatedObject.DragMove();
            }
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseDown -= WindowMouseDownHandler;
        }
    }
}
