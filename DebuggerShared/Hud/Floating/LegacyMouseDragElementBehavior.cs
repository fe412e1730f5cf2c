using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DebuggerShared.Hud.Floating
{
    /// <summary>
    /// Lets the user drag a floating adornment with the left mouse button. The adornment sits on the
    /// adornment layer's canvas, so a drag moves its Canvas.Left and Canvas.Top by the mouse's travel;
    /// FloatingAdornmentManager leaves the left of such an adornment alone once it has been placed.
    /// </summary>
    internal class LegacyMouseDragElementBehavior : Behavior<FrameworkElement>
    {
        private Point _lastPosition;

        protected override void OnAttached()
        {
            AssociatedObject.MouseLeftButtonDown += OnMouseLeftButtonDown;
            AssociatedObject.MouseMove += OnMouseMove;
            AssociatedObject.MouseLeftButtonUp += OnMouseLeftButtonUp;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            AssociatedObject.MouseMove -= OnMouseMove;
            AssociatedObject.MouseLeftButtonUp -= OnMouseLeftButtonUp;
        }

        private IInputElement Container => AssociatedObject.Parent as IInputElement ?? AssociatedObject;

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _lastPosition = e.GetPosition(Container);
            AssociatedObject.CaptureMouse();
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (!AssociatedObject.IsMouseCaptured)
            {
                return;
            }
            var position = e.GetPosition(Container);
            MoveBy(Canvas.LeftProperty, position.X - _lastPosition.X);
            MoveBy(Canvas.TopProperty, position.Y - _lastPosition.Y);
            _lastPosition = position;
        }

        private void MoveBy(DependencyProperty property, double delta)
        {
            var current = (double)AssociatedObject.GetValue(property);
            AssociatedObject.SetValue(property, (double.IsNaN(current) ? 0 : current) + delta);
        }

        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            AssociatedObject.ReleaseMouseCapture();
        }
    }
}
