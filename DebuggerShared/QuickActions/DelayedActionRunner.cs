/*
 * Runs an action once after a delay on the WPF dispatcher, using a DispatcherTimer that is stopped
 * on its first tick before the action executes. The static Run builds and arms a runner in one
 * step and returns it, so the caller can still call Cancel before the interval elapses. Any
 * exception from the action is logged without showing the error UI.
 */
using System;
using System.Windows.Threading;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.QuickActions {
    public class DelayedActionRunner {
        readonly Action _action;
        readonly DispatcherTimer _timer;

        private DelayedActionRunner(TimeSpan interval, Action action) {
            _timer = new DispatcherTimer { Interval = interval };
            _action = action;
        }

        public static DelayedActionRunner Run(TimeSpan interval, Action action) {
            var actionRunner = new DelayedActionRunner(interval, action);
            actionRunner.Run();

            return actionRunner;
        }

        public void Run() {
            _timer.Tick += OnTick;
            _timer.IsEnabled = true;
        }

        public void Cancel() {
            _timer.IsEnabled = false;
            _timer.Tick -= OnTick;
        }

        private void OnTick(object sender, EventArgs eventArgs) {
            try {
                // Disarming first keeps the timer from ticking again, so the action runs once per
                // Run; the action may itself call Run to re-arm.
                Cancel();
                _action();
            } catch ( Exception exception ) {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI( "OnTick", exception );
            }
        }
    }
}
