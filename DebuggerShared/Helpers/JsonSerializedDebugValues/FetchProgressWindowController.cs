/*
 * Runs the fetch progress window on a separate background STA thread with its own dispatcher loop
 * and closes it through a shared AutoResetEvent. The first ShowOrUpdateProgressWindow call
 * captures the main window handle and the active window's center on the calling thread, then
 * starts that thread. Later calls while the window exists only swap the operation. CloseWindow
 * signals the event and resets the flags so the next show starts a new thread; if the window is
 * not yet assigned, the signal stays set and the window closes itself on Show.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    public class FetchProgressWindowController
    {
        private FetchProgressWindow _window;
        private readonly AutoResetEvent _windowShouldBeClosedEvent = new AutoResetEvent(false);
        /// <summary>
        /// Prevents a second thread from starting in the gap before the new thread assigns _window.
        /// </summary>
        private bool _windowThreadStarted;

        public void ShowOrUpdateProgressWindow(SerializeObjectGraphOperation operation)
        {
            if (_window != null)
                _window.CurrentOperation = operation;
            else if (!_windowThreadStarted)
            {
                _windowThreadStarted = true;
                var mainWindowHandle = VisualStudioServices.Dte.Application.MainWindow.HWnd;
                var ownerCenter = GetCenterOfWatchWindow();
                StartAnotherUIThread(() => ShowOrUpdateProgressWindow(operation,ownerCenter, mainWindowHandle));
            }
        }

        private static Point GetCenterOfWatchWindow()
        {
            var debuggee = SolvaVexWindowBase.ActiveSolvaVexWindow;
            // With no active window, or when the progress window itself is active, default(Point)
            // is returned, which the window treats as "do not center".
            if (debuggee == null || debuggee is FetchProgressWindow)
                return default(Point);

            return debuggee.GetCenter();
        }

        private void StartAnotherUIThread(ThreadStart threadFunc)
        {
            var thread = new Thread(threadFunc);
            // WPF windows need an STA thread; as a background thread it does not keep the process
            // alive.
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private void ShowOrUpdateProgressWindow(SerializeObjectGraphOperation operation,Point centerPosition, IntPtr owner)
        {
            try
            {
                _window = new FetchProgressWindow(operation, centerPosition, _windowShouldBeClosedEvent);
                _window.Message = "Fetching data...";
                new WindowInteropHelper(_window).Owner = owner;

                _window.Show();

                // Blocks this thread running its message loop until the window's Closed handler
                // calls InvokeShutdown.
                System.Windows.Threading.Dispatcher.Run();
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Exception caused 2nd UI thread to abort.", ex);
            }
        }

        public void CloseWindow()
        {
            _windowShouldBeClosedEvent.Set();
            _windowThreadStarted = false;
            if (_window != null)
            {
                Logger.SolvaVex.Info("Closing Fetch Progress window.");
                // Consumes the signal just set and closes the window on its own thread, waiting
                // for that to finish.
                _window.CloseWindowIfRequested();
                _window = null;
            }
        }
    }
}
