/*
 * A content control whose Show and Hide calls only raise the Direct routed events ShowingToast and
 * HidingToast. The control itself changes no visibility, position or content in those calls, so
 * any visible effect comes from whatever handles the events. ToastAdorner sets Content and then
 * calls Show, and it calls HideIfShown when the mouse leaves the adorned element.
 */
using System.Windows;
using System.Windows.Controls;


namespace SolvaVex.Infrastructure.Common.UI.Controls
{
    /// <summary>
    /// This is the actual control that displays the notofication popup message part.
    /// </summary>
    [TemplatePart(Name = MessagePresenterPart, Type = typeof(ContentPresenter))]
    public class ToastControl : ContentControl
    {
        #region Fields
        public const string MessagePresenterPart = "PART_MessagePresenter";

        /// <summary>
        /// Holds the template's message presenter, or null when the part is missing or is not a
        /// ContentPresenter. It is looked up again on every template application.
        /// </summary>
        private ContentPresenter _content;

        #endregion Fields

        static ToastControl()
        {
            // With the Direct strategy the events neither bubble nor tunnel, so only handlers
            // attached to the raising ToastControl itself receive them.
            ShowingToastEvent = EventManager.RegisterRoutedEvent("ShowingToast", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ToastControl));
            HidingToastEvent = EventManager.RegisterRoutedEvent("HidingToast", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(ToastControl));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ToastControl), new FrameworkPropertyMetadata(typeof(ToastControl)));
        }

        /// <summary>
        /// Handles when the control's style and associated properties are ready and applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _content = GetTemplateChild(MessagePresenterPart) as ContentPresenter;
        }

        /// <summary>
        /// Occurs when the content read for display before displaying it.
        /// </summary>
        public event RoutedEventHandler ShowingToast
        {
            add => AddHandler(ShowingToastEvent, value);
            remove => RemoveHandler(ShowingToastEvent, value);
        }

        /// <summary>
        /// Occurs when the content read for hide before hiding it.
        /// </summary>
        public event RoutedEventHandler HidingToast
        {
            add => AddHandler(HidingToastEvent, value);
            remove => RemoveHandler(HidingToastEvent, value);
        }


        /// <summary>
        /// Internal use.
        /// </summary>
        internal void Show()
        {
            // Content must already be set by the caller, as ToastAdorner.Show does, before
            // handlers of ShowingToast run.
            RaiseShowingToastEvent();
        }

        /// <summary>
        /// This is a routed event that fires just before the content is about to be displayed.
        /// </summary>
        private void RaiseShowingToastEvent()
        {
            var routedEventArgs = new RoutedEventArgs(ShowingToastEvent);

            RaiseEvent(routedEventArgs);
        }

        /// <summary>
        /// Internal use.
        /// </summary>
        internal void HideIfShown()
        {
            // The hiding event is skipped when Visibility is Collapsed or Hidden, so a mouse leave
            // while the toast is not visible raises nothing. Only Visibility is checked, not
            // position or opacity.
            if (Visibility != Visibility.Visible)
                return;
            RaiseHidingToastEvent();
        }

        /// <summary>
        /// Internal use.
        /// </summary>
        internal void Hide()
        {
            // Unlike HideIfShown, this raises HidingToast whatever the current Visibility is.
            RaiseHidingToastEvent();
        }
        /// <summary>
        /// This is a routed event that fires just before the content is about to hide.
        /// </summary>
        private void RaiseHidingToastEvent()
        {
            var routedEventArgs = new RoutedEventArgs(HidingToastEvent);

            RaiseEvent(routedEventArgs);
        }

        public static readonly RoutedEvent ShowingToastEvent;
        public static readonly RoutedEvent HidingToastEvent;
    }
}
