/*
 * Hosts a ToastControl as the only visual and logical child of an adorner laid over another
 * element, and sizes the adorner to the toast plus an OffsetFromTopLeft margin. Show puts the
 * given object into the toast, has the toast raise its showing event, and re-measures the adorner.
 * When the mouse leaves the adorned element, the toast is asked to hide if it is visible. The
 * toast is arranged above the adorner's own area, and ToastAdorner itself never moves it into
 * view.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using JetBrains.Annotations;


namespace SolvaVex.Infrastructure.Common.UI.Controls
{
    /// <summary>
    /// A 'toast' style notification popup adorner that will display from the top left corner of its adorned element.
    /// </summary>
    public class ToastAdorner : Adorner
    {
        #region Fields

        private readonly ToastControl _toastControl;

        #endregion Fields

        static ToastAdorner()
        {
            // The default offset of 10 by 10 is added to the toast's desired size in measure. In
            // arrange it becomes the toast's left inset and is taken off its width and height.
            OffsetFromTopLeftProperty = DependencyProperty.Register("OffsetFromTopLeft", typeof(Size), typeof(ToastAdorner), new PropertyMetadata(new Size(10, 10)));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToastAdorner), new FrameworkPropertyMetadata(typeof(ToastAdorner)));
        }

        #region Ctor

        public ToastAdorner([NotNull] UIElement adornedElement)
            : base(adornedElement)
        {
            _toastControl = new ToastControl();
            // Registering the toast as both a logical and a visual child lets it be rendered and
            // laid out through the overrides below and take part in the logical tree.
            AddLogicalChild(_toastControl);
            AddVisualChild(_toastControl);

            // Mouse leave on the adorned element is the only hide trigger here. HideIfShown does
            // nothing unless the toast's Visibility is Visible.
            AdornedElement.MouseLeave += AdornedElement_MouseLeave;
        }

        #endregion Ctor

        #region Props

        public static readonly DependencyProperty OffsetFromTopLeftProperty;

        public Size OffsetFromTopLeft
        {
            get => (Size)GetValue(OffsetFromTopLeftProperty);
            set => SetValue(OffsetFromTopLeftProperty, value);
        }

        #endregion Props

        #region Event Handlers

        private void AdornedElement_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            _toastControl.HideIfShown();
        }
        #endregion Event Handlers


        /// <summary>
        /// Convenience property to return the control of this <see cref="Adorner"/>.
        /// </summary>
        public ToastControl Toast => _toastControl;

        /// <summary>
        /// Handles measuring the mandatory <see cref="Adorner"/> and the offset 'notification' part.
        /// </summary>
        /// <param name="constraint">The given size that the framework claims is available for this adorner.</param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            // The toast is measured against the full constraint. For example, a toast that wants
            // 200 by 50 with the default offset makes the adorner ask for 210 by 60.
            _toastControl.Measure(constraint);

            return new Size(_toastControl.DesiredSize.Width + OffsetFromTopLeft.Width, _toastControl.DesiredSize.Height + OffsetFromTopLeft.Height);
        }

        /// <summary>
        /// Handles arranging the mandatory <see cref="Adorner"/> and the offset 'notification' part.
        /// </summary>
        /// <param name="finalSize">The given size that the framework claims is available for this adorner.</param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            //move the notification content off screen so that we can slide into place when we are ready to show it
            _toastControl.Arrange(new Rect(OffsetFromTopLeft.Width, -finalSize.Height, finalSize.Width - OffsetFromTopLeft.Width, finalSize.Height - OffsetFromTopLeft.Height));

            // With the 210 by 60 size from the measure example, the toast is arranged at x 10, y
            // -60 with size 200 by 50, one full adorner height above the adorner's top edge. The
            // adorner still reports the full 210 by 60.
            return finalSize;
        }

        /// <summary>
        /// Allows the override-er the ability to return a warpped adorner child by index.
        /// </summary>
        /// <param name="index">The index of the adorner.</param>
        /// <returns></returns>
        protected override Visual GetVisualChild(int index)
        {
            // Every index returns the toast. Because VisualChildrenCount is 1, only index 0 is
            // ever asked for.
            return _toastControl;
        }

        /// <summary>
        /// Gets the warpped <see cref="Adorner"/> count as an integer.
        /// </summary>
        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// Facilitates the ability to show an object of any type in the context of this <see cref="Adorner"/>.
        /// </summary>
        /// <param name="objectToShow">Any type 'T' instance.</param>
        public void Show(object objectToShow)
        {
            _toastControl.Content = objectToShow;

            _toastControl.Show();

            // Re-measuring resizes the adorner to the new content's desired size plus the offset.
            InvalidateMeasure();
        }
    }
}
