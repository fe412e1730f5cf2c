/*
 * Lets global toast calls reach one WPF element: attaching registers the behavior with
 * ToastManager, and detaching unregisters it. Each Toast call first checks that the location key
 * points at this element, then wraps the text in a ToastMessage of the right severity. It hands
 * that message to one adorner, created lazily on the element's adorner layer, through the
 * dispatcher.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace SolvaVex.Infrastructure.Common.UI.Controls.Toast
{
    /// <summary>
    /// If you need to toast from a hosting element, add this behavior that will Add an
    /// adorner at first Toast request and will remove it if error occurs during AdornerLayer.Add
    /// </summary>
    public class ShowToastBehavior : Behavior<FrameworkElement>
    {
        public static readonly DependencyProperty CustomComparerProperty =
            DependencyProperty.Register("CustomComparer", typeof(object), typeof(ShowToastBehavior), new PropertyMetadata(null));

        /// <summary>
        /// Created on the first toast that finds an adorner layer and reused after that; it stays
        /// null while the element has no layer.
        /// </summary>
        private ToastAdorner _toastAdorner;

        protected override void OnAttached()
        {
            base.OnAttached();

            ToastManager.AddBehavior(this);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            ToastManager.RemoveBehavior(this);
        }

        public object CustomComparer
        {
            get { return GetValue(CustomComparerProperty); }
            set { this.SetValue(CustomComparerProperty, value); }
        }

        internal void Toast(string message, object locationKey)
        {
            if (ShouldShowMessage(message, locationKey))
            {
                Show(new ToastMessage(ToastMessageType.Information, message));
            }
        }

        internal void ToastWarning(string message, object locationKey)
        {
            if (ShouldShowMessage(message, locationKey))
            {
                Show(new ToastMessage(ToastMessageType.Warning, message));
            }
        }

        internal void ToastError(string message, object locationKey)
        {
            if (ShouldShowMessage(message, locationKey))
            {
                Show(new ToastMessage(ToastMessageType.Error, message));
            }
        }

        private bool ShouldShowMessage(string message, object locationKey)
        {
            if (message == null)
            {
                return false;
            }

            if (locationKey == null)
            {
                return false;
            }

            if (AssociatedObject == null)
            {
                return false;
            }

            // A key matches when it is the element itself, its DataContext, or the CustomComparer
            // value, compared by reference. So a broadcast from ToastManager shows only on the
            // behaviors whose element matches.
            if (AssociatedObject == locationKey || AssociatedObject?.DataContext == locationKey ||
                CustomComparer == locationKey)
            {
                return true;
            }

            return false;
        }

        private void Show(object objectToShow)
        {
            // This is null when no adorner decorator sits above the element, for example before it
            // joins a visual tree; the toast is then dropped silently.
            var layer = AdornerLayer.GetAdornerLayer(AssociatedObject);

            if (layer == null)
            {
                return;
            }

            if (_toastAdorner == null)
            {
                _toastAdorner = new ToastAdorner(AssociatedObject);
                layer.Add(_toastAdorner);
            }

            System.Action action = () => _toastAdorner.Show(objectToShow);

            // Queued at Normal priority rather than run inline, so the adorner shows once the
            // current dispatcher work has finished.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, action);
        }
    }
}
