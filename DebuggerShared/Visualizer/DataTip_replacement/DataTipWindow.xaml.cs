/*
 * Ties a mouse hook to the tip window's lifetime: the hook goes in when the window loads and comes
 * out as it starts closing, and in between each mouse move stores the cursor in WPF units and, if
 * the closing rule now holds, queues a close.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using SafeDebuggerShared.Visualizer.DataTip_replacement;
using SolvaVex.Infrastructure.Common.Interop;

namespace DebuggerShared.Visualizer.DataTip_replacement
{
    /// <summary>
    /// The data tip DataTipProvider opens: the tip's value in a watch tree. It follows the mouse through a
    /// mouse hook and closes once DataTipWindowBase's rule allows (the mouse is past the window and its aura,
    /// the window is inactive, no menu is open and the caller allows it).
    /// </summary>
    public partial class DataTipWindow
    {
        private const int WM_MOUSEMOVE = 0x200;

        /// <summary>
        /// The constructor attaches the callback, but the hook is installed only in Window_Loaded.
        /// </summary>
        private readonly SystemHook _mouseHook = new SystemHook(Win32HookTypeEnum.WH_MOUSE);
        /// <summary>
        /// Set on Closing so queued CloseDataTip calls that run later do nothing.
        /// </summary>
        private bool _isClosing;

        public DataTipWindow(DataTipInfo dataTipInfo, int auraSize, Func<bool> allowClosing)
        {
            _dataTipInfo = dataTipInfo;
            _auraSize = auraSize;
            _callerAllowsClosing = allowClosing;
            InitializeComponent();
            WatchControl.ContextType = dataTipInfo.Context;
            WatchControl.VariablesToShow = new[] { dataTipInfo.Value };
            _mouseHook.OnHookCallback += MouseHookCallback;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                _mouseHook.Hook();
                UpdateAura(new Size(ActualWidth, ActualHeight));
            }
            catch (Exception exception)
            {
                // DataTipProvider reads this after Show and then closes the tip and returns false.
                IsErrorOccured = true;
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The aura depends on the window size, so it is rebuilt on every resize.
            UpdateAura(e.NewSize);
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            _isClosing = true;
            _mouseHook.Unhook();
        }

        private void WatchControl_MenuOpened(object sender, EventArgs e)
        {
            _isMenuOpen = true;
        }

        private void WatchControl_MenuClosed(object sender, EventArgs e)
        {
            _isMenuOpen = false;
        }

        private void MouseHookCallback(object sender, HookProcArgs hookProcArgs)
        {
            try
            {
                // Only mouse moves matter; other codes and messages leave the tracked point
                // unchanged.
                if (hookProcArgs.Code != Win32HookConstants.HC_ACTION || (int)hookProcArgs.WParam != WM_MOUSEMOVE)
                {
                    return;
                }

                var hookStruct = (WIN32MOUSEHOOKSTRUCT)Marshal.PtrToStructure(hookProcArgs.LParam, typeof(WIN32MOUSEHOOKSTRUCT));
                int x;
                int y;
                // Hook coordinates are physical screen pixels, converted to WPF units before being
                // stored.
                WpfUtils.ConvertFromPhysicalToWpfCoordinate(hookStruct.pt.X, hookStruct.pt.Y, out x, out y);
                _lastPoint.X = x;
                _lastPoint.Y = y;

                if (IsEligibleToBeClosedOnMouse())
                {
                    // The close is queued on the dispatcher rather than run inside the hook
                    // callback; several moves may queue several closes, and _isClosing lets only
                    // the first act.
                    Dispatcher.BeginInvoke(new Action(CloseDataTip));
                }
            }
            catch (Exception exception)
            {
                // Exceptions are logged and kept from leaving the hook callback.
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void CloseDataTip()
        {
            if (!_isClosing)
            {
                Close();
            }
        }
    }
}
