/*
 * Shows a progress window for a running SerializeObjectGraphOperation, lets the user cancel it or
 * skip the property being inspected, and closes itself when a shared AutoResetEvent is signalled.
 * Show checks that event first, then subscribes to the operation's CurrentMessageChanged, whose
 * handler queues text updates onto the window's dispatcher. Each property message restarts a
 * two-second timer that reveals the skip notification if no newer property arrives. Plain messages
 * and skip clicks hide it again. On close the window queues MessageInfo.Finish on the operation
 * and shuts down its dispatcher, ending the message loop that keeps its thread alive.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    /// <summary>
    /// Interaction logic for FetchProgressWindow.xaml
    /// </summary>
    public partial class FetchProgressWindow : SolvaVexWindowBase
    {
        private readonly Point _centerPosition;
        /// <summary>
        /// Shared with the controller, which sets it to request closing; being auto-reset, one
        /// successful WaitOne consumes the signal.
        /// </summary>
        private readonly AutoResetEvent _windowShouldBeClosedEvent;
        private static readonly TimeSpan _notificationDelay = TimeSpan.FromSeconds(2);
        /// <summary>
        /// Marks "no center supplied"; a real center at exactly (0,0) is also treated as none.
        /// </summary>
        private static readonly Point EmptyPoint = default(Point);
        /// <summary>
        /// Created in the constructor, so it is bound to the dispatcher of the thread building the
        /// window and ticks there.
        /// </summary>
        private readonly DispatcherTimer _skipNotificationTimer;

        /// <summary>
        /// Can be swapped by the controller, but the CurrentMessageChanged handler added in Show
        /// stays on the operation current at that moment; the handler itself reads CurrentMessage
        /// from whatever operation is current.
        /// </summary>
        public SerializeObjectGraphOperation CurrentOperation { get; set; }

        public FetchProgressWindow(SerializeObjectGraphOperation operation, Point centerPosition, AutoResetEvent windowShouldBeClosedEvent)
        {
            CurrentOperation = operation;

            _centerPosition = centerPosition;
            _windowShouldBeClosedEvent = windowShouldBeClosedEvent;
            _skipNotificationTimer = new DispatcherTimer();
            _skipNotificationTimer.Interval = _notificationDelay;
            _skipNotificationTimer.Tick += ShowSkipNotification;
            InitializeComponent();
        }


        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        public static readonly DependencyProperty MessageProperty =
            DependencyProperty.Register("Message", typeof(string), typeof(FetchProgressWindow), new PropertyMetadata(string.Empty));

        /// <summary>
        /// HideSkipNotification stops the timer first, so Start begins a fresh two-second countdown
        /// and the skip option appears only if one property takes longer than that.
        /// </summary>
        private void OnCurrentPropertyChanged()
        {
            HideSkipNotification();
            _skipNotificationTimer.Start();
        }

        private void HideSkipNotification()
        {
            // The visibility change is queued on the window's dispatcher so it happens on the UI
            // thread whatever thread calls this; stopping the timer happens immediately.
            Dispatcher.BeginInvoke(new Action(() => { SkipBorder.Visibility = Visibility.Hidden; }));
            _skipNotificationTimer.Stop();
        }

        private void ShowSkipNotification(object sender, EventArgs e)
        {
            // Stopping here makes each countdown fire only once.
            _skipNotificationTimer.Stop();
            Dispatcher.BeginInvoke(new Action(() => { SkipBorder.Visibility = Visibility.Visible; }));
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The button is disabled only if Cancel returns normally; on an exception it stays
                // enabled and the error is just logged.
                CurrentOperation.Cancel();
                CancelButton.IsEnabled = false;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        private void FetchProgressWindow_OnSourceInitialized(object sender, EventArgs e)
        {

            try
            {
                // SourceInitialized is when the native handle exists but before the window is
                // shown; a failure is logged and the window still opens.
                NativeMethods.RemoveAllControlButtons(this);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }

        }

        public void Show()
        {
            // If closing was already requested, the window is closed without ever being shown or
            // subscribing to messages.
            if (CloseWindowIfRequested())
            {
                Logger.SolvaVex.Info("Operation was finished before Fetch Progress window had time to show itself.");
                return;
            }

            
            CurrentOperation.CurrentMessageChanged += (sender, args) =>
                {
                    HandleNewMessageReceivedFromDebuggee();
                };

            base.Show();
        }

        private void HandleNewMessageReceivedFromDebuggee()
        {
                        // The message is read once and captured, so the queued lambdas show this
                        // message even if CurrentMessage changes before they run.
                        var info = CurrentOperation.CurrentMessage;
            if (info.IsProperty)
            {
                OnCurrentPropertyChanged();
                Dispatcher.BeginInvoke(new Action(() => ShowPropertyName(info.MessageBody)));
            }
            else
            {
                Dispatcher.BeginInvoke(
                    new Action(() => ShowMessage(info.MessageBody)));
            }
        }

        private void ShowMessage(string messageText)
        {
            HideSkipNotification();
            // A status message replaces the property display, so the skip option no longer applies
            // and is hidden.
            CaptionTextControl.Content = new RichText(new RichTextFragment(messageText, FontWeights.Bold));
        }

        private void ShowPropertyName(string propertyName)
        {
            CaptionTextControl.Content = new RichText(new RichTextFragment("Inspecting: ", FontWeights.Bold),propertyName);
        }

        private void FetchProgressWindow_OnLoaded(object sender, RoutedEventArgs e)
        {
            // The handle is available by Loaded, after the source was initialized.
            VsMouseCursorResponsiveNativeWindow.OverrideWmSetCursor(new WindowInteropHelper(this).Handle);

            try
            {
                if (_centerPosition != EmptyPoint)
                    this.CenterWindowAroundPoint(_centerPosition);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        public bool CloseWindowIfRequested()
        {
            // A zero timeout polls without blocking; when true, Close runs synchronously on the
            // window's dispatcher and the caller waits for it.
            var result = _windowShouldBeClosedEvent.WaitOne(0);
            if (result)
            {
                Dispatcher.Invoke(new Action(Close));
            }

            return result;
        }

        private void FetchProgressWindow_OnClosed(object sender, EventArgs e)
        {
            // Tells the operation no more messages will be sent, then stops the dispatcher so
            // Dispatcher.Run in the controller's thread returns.
            CurrentOperation.MessagesToSend.Add(MessageInfo.Finish);
            Dispatcher.InvokeShutdown();
        }

        private void Skip_OnClick(object sender, RoutedEventArgs e)
        {
            CurrentOperation.SkipCurrentProperty();
            HideSkipNotification();
        }
    }

    
}
