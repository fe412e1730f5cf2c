/*
 * Starts a WPF drag-and-drop move of the element this behavior is attached to when the left button
 * is pressed on it and the pointer then leaves it. A single pressed flag, set on button down and
 * cleared on button up or on leave, is the only state, and the leave handler is where the drag
 * starts.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Interactivity;

namespace DebuggerShared.Visualizer.QuickAttach
{
    public class DragBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The element is stored in the data object under this key, so a drop target must request
        /// the same key to get it back.
        /// </summary>
        internal static readonly string DraggedElementKey = "myFormat";
        private bool _isMousePressed;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.MouseLeftButtonDown += MouseLeftButtonDownHandler;
            AssociatedObject.MouseLeftButtonUp += MouseLeftButtonUpHandler;
            AssociatedObject.MouseLeave += MouseLeaveHandler;
        }

        private void MouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            _isMousePressed = true;
        }

        private void MouseLeftButtonUpHandler(object sender, MouseButtonEventArgs e)
        {
            _isMousePressed = false;
        }

        private void MouseLeaveHandler(object sender, MouseEventArgs e)
        {
            if (_isMousePressed)
            {
                if (AssociatedObject == null)
                {
                    _isMousePressed = false;
                    return;
                }
                var data = new DataObject(DraggedElementKey, AssociatedObject);
                DragDrop.DoDragDrop(AssociatedObject, data, DragDropEffects.Move);
            }
            // Cleared after every leave, so leaving again without a new press starts no second
            // drag.
            _isMousePressed = false;
        }
    }
}
