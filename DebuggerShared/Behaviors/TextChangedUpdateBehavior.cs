/*
 * Pushes a TextBox's Text to its binding source on edits, either at once or after Throttle
 * milliseconds without further changes. Each change restarts the timer, so a burst of typing
 * produces one update. The update itself is queued on the dispatcher.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using System.Windows.Threading;

namespace DebuggerShared.Behaviors
{
    public class TextChangedUpdateBehavior : Behavior<TextBox>
    {
        /// <summary>
        /// In milliseconds. It is read in OnAttached to decide whether to create the timer and what
        /// interval to give it.
        /// </summary>
        public int Throttle { get; set; }

        private DispatcherTimer _timer;

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.TextChanged += AssociatedObject_TextChanged;

            if (Throttle > 0)
            {
                _timer = new DispatcherTimer();
                _timer.Interval = new TimeSpan(0, 0, 0, 0, this.Throttle);
                _timer.Tick += TimerTick;
            }
        }
        /// <summary>
        /// The timer is stopped after each tick so that it acts as a one-shot timer.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            BindIt();
            _timer.Stop();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.TextChanged -= AssociatedObject_TextChanged;
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Tick -= TimerTick;
                _timer = null;
            }
        }
        
        void AssociatedObject_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Throttle > 0)
            {
                // Stop and then Start restarts the countdown. With Throttle 300 and a keystroke
                // every 100 ms, the update comes 300 ms after the last key.
                _timer.Stop();
                _timer.Start();
            }
            else
            {
                BindIt();
            }
        }

        /// <summary>
        /// Runs at Normal priority. If Text has no binding, it does nothing.
        /// </summary>
        private void BindIt()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new ThreadStart(
                    () =>
                    {
                        var expression = AssociatedObject.GetBindingExpression(TextBox.TextProperty);
                        if (expression == null)
                            return;
                        expression.UpdateSource();
                    }
                ));
        }
    }
}
