/*
 * A small WPF toast that shows the first line of a logged error at the bottom centre of the IDE
 * main window and then closes itself. ShowIfNotAlreadyOpen opens one only while no other is
 * showing, and Window_Closed clears that flag. A timer closes the toast after five seconds unless
 * the mouse is over it or it is activated; moving the mouse off restarts the timer at 2.5 seconds.
 * Every close first runs the FormFadeOut storyboard, and the storyboard's completion performs the
 * real close.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using DebuggerShared.Visualizer.Dialogs.ErrorReportSubmissionWindow;
using JetBrains.Annotations;
using log4net.Core;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Services.EventArgs;

namespace DebuggerShared.Services.ErrorNotification {
    public class LoggingEventArgs : System.EventArgs
    {
        public LoggingEventArgs(LoggingEvent loggingEvent) { LoggingEvent = loggingEvent; }

        public LoggingEvent LoggingEvent { get; set; }
    }

    public partial class ErrorNotificationWindow {
        private readonly LoggingEvent _loggingEvent;

        //This is the time the window will stay on screen at the beginning
        private const int INITIAL_TIME_MS = 5000;
        //This is the time the window will stay on screen after the mose has hovered over it
        private const int SHORT_TIME_MS = 2500;

        private readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer();
        private bool closeCompleted;

        /// <summary>
        /// This is shared by all instances. It is true from ShowIfNotAlreadyOpen until
        /// Window_Closed.
        /// </summary>
        private static bool isWindowShowing;

        #region Contructors

        public ErrorNotificationWindow(LoggingEvent loggingEvent) {
            _loggingEvent = loggingEvent;
            InitializeComponent();

            VisualStudioEvents.WindowMoved += VisualStudioEvents_WindowMoved;

            // Initialize the timer that will close the window after the specified amount of time
            _timer.Interval = INITIAL_TIME_MS;
            _timer.Tick += Timer_Tick;

            // Only the text before the first newline is shown; the full event stays in
            // _loggingEvent for the report window. MaxHeight caps the toast at 30 units.
            string message = loggingEvent.RenderedMessage.Split('\n')[0];
            ErrorMessageText.Text = message;
            MaxHeight = 30;
        }

        void VisualStudioEvents_WindowMoved(object sender, WindowMovedEventArgs e) {
            // position the window if it is IDE host root window
            if (e.MovedWindow.HWnd == VisualStudioServices.Dte.Application.MainWindow.HWnd)
                Dispatcher.BeginInvoke(new Action(PositionWindow), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
        #endregion

        private void Timer_Tick(object sender, System.EventArgs e) { CloseWindow(); }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) { PositionWindow(); }

        private void PositionWindow() {
            // The anchor is the bottom centre of the IDE client area, and the width is capped at
            // half the client width. For example, a client area with Left 100, Right 1300 and
            // Bottom 900 gives an anchor of (700, 900) and a MaxWidth of 600, so a 400×30 toast
            // lands at Left 500, Top 870.
            Point rightBottomAnchor = default(Point);
            int maxWidth = 500;
            try {
                var clientInScreen = NativeMethods.GetClientInScreenRect(VisualStudioServices.Dte.MainWindow.HWnd);
                rightBottomAnchor.Y = clientInScreen.Bottom;
                rightBottomAnchor.X = (clientInScreen.Left + clientInScreen.Right) / 2;
                maxWidth = (int)clientInScreen.Width / 2;
            }
            catch (System.Exception) {
                // If the IDE window cannot be read, the bottom centre of the primary monitor is
                // used and maxWidth stays 500.
                var screenSize = System.Windows.Forms.SystemInformation.PrimaryMonitorSize;
                rightBottomAnchor = new Point(screenSize.Width / 2.0, screenSize.Height);
            }

            Top = rightBottomAnchor.Y - ActualHeight;
            Left = rightBottomAnchor.X - ActualWidth / 2;
            MaxWidth = maxWidth;
        }

        #region Form Actions

        private void Window_Loaded(object sender, RoutedEventArgs e) { _timer.Start(); }

        private void Window_Closed(object sender, System.EventArgs e) {
            VisualStudioEvents.WindowMoved -= VisualStudioEvents_WindowMoved;
            _timer.Tick -= Timer_Tick;
            _timer.Dispose();
            isWindowShowing = false;
        }

        /// <summary>
        /// Activation stops the timer, so a clicked toast stays open until it loses focus and
        /// Window_Deactivated closes it.
        /// </summary>
        private void Window_Activated(object sender, System.EventArgs e) { _timer.Enabled = false; }

        private void Window_Deactivated(object sender, System.EventArgs e) { CloseWindow(); }

        #endregion

        private void CloseWindow() { if (IsLoaded) Close(); }

        private void ReportButton_Click(object sender, RoutedEventArgs e)
        {
            UserReportSubmissionWindow reporterWindow =
                new UserReportSubmissionWindow(new UserReportSubmissionWindowViewModel(_loggingEvent));
            // Activating the IDE main window deactivates this toast, so Window_Deactivated starts
            // closing it while the report window opens.
            NativeMethods.SetActiveWindow(VisualStudioServices.Dte.MainWindow.HWnd);
            reporterWindow.Show();

        }

        private void ErrorNotificationWindow_OnMouseEnter(object sender, MouseEventArgs e)
        { _timer.Enabled = false; }

        private void ErrorNotificationWindow_OnMouseLeave(object sender, MouseEventArgs e)
        { _timer.Interval = SHORT_TIME_MS; _timer.Enabled = true;}

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // The first Close is cancelled and replaced by the fade-out. FormFadeOut_Completed
            // then sets closeCompleted and calls Close again, which goes through.
            if (!closeCompleted) {
                ((System.Windows.Media.Animation.Storyboard)FindResource("FormFadeOut")).Begin(this);
                e.Cancel = true;
            }
        }

        private void FormFadeOut_Completed(object sender, System.EventArgs eventArgs) {
            closeCompleted = true;
            Close();
        }

        public static void ShowIfNotAlreadyOpen(LoggingEvent loggingEvent)
        {
            if (!isWindowShowing)
            {
                isWindowShowing = true;
                var message = new ErrorNotificationWindow(loggingEvent);
                message.Show();
            }
        }
    }
}
