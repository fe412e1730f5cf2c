/*
 * Shows a window from WindowProvider while the mouse hovers over the element. Entering the element
 * starts a timer using the element's ToolTipService BetweenShowDelay. Either the tick or a mouse
 * move while the timer is not running tries to show the window. _showingToolTip blocks further
 * attempts until the provider raises Closed. Leaving the element only stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Input;
using System.Windows.Threading;
using DebuggerShared.Behaviors;
using DebuggerShared.Commands.Menus;

namespace DebuggerShared.Behaviors
{
    public class ToolTipBehavior : Behavior<FrameworkElement>
    {
        /// <summary>
        /// The default is one DummyWindowProvider instance, set once in the metadata and therefore
        /// shared by every behavior that does not set its own provider.
        /// </summary>
        public static readonly DependencyProperty WindowProviderProperty =
            DependencyProperty.Register("WindowProvider",
                typeof(IShowWindowProvider), typeof(ToolTipBehavior),
                new PropertyMetadata(new DummyWindowProvider(), OnWindowProviderChanged));

        private static void OnWindowProviderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var behavior = (ToolTipBehavior) d;
            if (behavior.AssociatedObject == null)
            {
                return;
            }
            var oldProvider = e.OldValue as IShowWindowProvider;
            if (oldProvider != null)
            {
                oldProvider.Closed -= behavior.OnProvidedWindowClosed;
            }
            var newProvider = e.NewValue as IShowWindowProvider;
            if (newProvider != null)
            {
                newProvider.Closed += behavior.OnProvidedWindowClosed;
            }
            behavior._showingToolTip = false;
        }

        private DispatcherTimer _toolTipTimer;

        /// <summary>
        /// Set only when ShowWindowOn returns true, and cleared only by the provider's Closed
        /// event.
        /// </summary>
        private bool _showingToolTip;


        public IShowWindowProvider WindowProvider
        {
            get { return (IShowWindowProvider) GetValue(WindowProviderProperty); }
            set
            {
                SetValue(WindowProviderProperty, value);
            }
        }

        protected override void OnAttached()
        {
            AssociatedObject.MouseEnter += OnMouseEnter;
            AssociatedObject.MouseLeave += OnMouseLeave;
            AssociatedObject.MouseMove += OnMouseMove;
            _toolTipTimer = new DispatcherTimer(DispatcherPriority.Normal);
            _toolTipTimer.Tick += ToolTipTimerOnTick;
            _showingToolTip = false;
            // Subscribes to the provider that is set at the moment of attaching; later changes
            // move the subscription in OnWindowProviderChanged.
            WindowProvider.Closed += OnProvidedWindowClosed;
        }


        /// <summary>
        /// Moves while the delay is still running wait for the tick. Once the timer has stopped,
        /// any move shows the window again after it has closed.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs mouseEventArgs)
        {
            if (!_toolTipTimer.IsEnabled)
            {
                ShowToolTipWindow();
            }
        }

        private void ToolTipTimerOnTick(object sender, EventArgs eventArgs)
        {
            ShowToolTipWindow();
        }

        private void ShowToolTipWindow()
        {
            if (!_showingToolTip)
            {
                // DispatcherTimer repeats unless stopped, so it is stopped before the show
                // attempt.
                _toolTipTimer.Stop();

                // If the provider returns false, the flag stays false, so a later move can retry.
                if (WindowProvider.ShowWindowOn(AssociatedObject))
                {
                    _showingToolTip = true;
                }
            }
        }

        private void OnProvidedWindowClosed(object sender, EventArgs eventArgs)
        {
            _showingToolTip = false;
        }
        
        private void OnMouseEnter(object sender, MouseEventArgs mouseEventArgs)
        {
            // Example: a BetweenShowDelay of 100 makes the first show attempt come 100 ms after
            // entering.
            int betweenShowDelay = ToolTipService.GetBetweenShowDelay(AssociatedObject);
            _toolTipTimer.Interval = TimeSpan.FromMilliseconds(betweenShowDelay);
            _toolTipTimer.Start();
        }

        private void OnMouseLeave(object sender, MouseEventArgs mouseEventArgs)
        {
            _toolTipTimer.Stop();
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseEnter -= OnMouseEnter;
            AssociatedObject.MouseLeave -= OnMouseLeave;
            AssociatedObject.MouseMove -= OnMouseMove;
            _toolTipTimer.Tick -= ToolTipTimerOnTick;
            _toolTipTimer.Stop();
            _toolTipTimer = null;
            WindowProvider.Closed -= OnProvidedWindowClosed;
        }
    }
}
