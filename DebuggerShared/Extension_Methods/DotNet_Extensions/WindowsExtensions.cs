/*
 * Positions WPF windows on screen. It can center a window on a point or on the main window from
 * VisualStudioServices.Dte, or place one window beside another, clamping to the bounds of the
 * screen involved. Native and screen rectangles are in physical pixels, so they are converted to
 * WPF units before being compared with Left, Top and the actual sizes. The active window is found
 * through its native handle among the application's open WPF windows.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.Interop;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class WindowsExtensions
    {
        public static void CenterWindowToVisualStudioWindow(this Window window)
        {
            // GetWindowRect returns the main window rectangle in physical pixels, so it is
            // converted before its center is taken.
            var visualStudioCenter = ((IntPtr)VisualStudioServices.Dte.MainWindow.HWnd).Pipe(NativeMethods.GetWindowRect).Pipe(WpfUtils.ConvertFromPhysicalToWpfCoordinate).GetCenter();
            CenterWindowAroundPoint(window, visualStudioCenter);
        }

        public static Point GetCenter(this Window window)
        {
            // Example: Left 100 and Width 301 give 250.5, which the int cast below truncates to
            // 250.
            var x = window.Left + window.Width / 2;
            var y = window.Top + window.Height / 2;

            //Round X and Y, to remove one pixel wide wobbling of the tooltip when it is moved to different locations
            return new Point((int) x, (int)y);
        }

        public static void CenterWindowAroundPoint(this Window window, Point centerPointInWpfCoordinates)
        {
            var currentScreenBounds = centerPointInWpfCoordinates.Pipe(WpfUtils.GetScreen).Bounds.Pipe(WpfUtils.ConvertFromPhysicalToWpfCoordinate);

            // ActualWidth and ActualHeight are zero until the window has been laid out, so the
            // window must already be shown or measured.
            window.Left = centerPointInWpfCoordinates.X - window.ActualWidth / 2;
            window.Top = centerPointInWpfCoordinates.Y - window.ActualHeight / 2;

            // Only one side per axis is corrected. Example: center x 1800, width 400 and screen
            // right 1920 give Left 1600, which overflows, so Left becomes 1920 - 400 - 20 = 1500.
            if (window.Left + window.ActualWidth > currentScreenBounds.Right)
                window.Left = currentScreenBounds.Right - window.ActualWidth - 20;
            else if (window.Left < currentScreenBounds.Left)
                window.Left = currentScreenBounds.Left + 20;

            if (window.Top + window.ActualHeight > currentScreenBounds.Bottom)
                window.Top = currentScreenBounds.Bottom - window.ActualHeight - 5;
            else if (window.Top < currentScreenBounds.Top)
                window.Top = currentScreenBounds.Top + 5;
        }

        public static Window GetWindowByHandle(IntPtr windowHandle)
        {
            // Reading Application.Current.Windows requires the UI thread. The result is null when
            // no open window has this handle.
            return Application.Current.Windows.OfType<Window>().FirstOrDefault(window => new WindowInteropHelper(window).Handle == windowHandle);
        }

        public static void PositionWindowRelativeToOtherWindow(this Window window, Window otherWindow)
        {
            if (otherWindow == null)
            {
                CenterWindowToVisualStudioWindow(window);
                return;
            }

            var currentScreenBounds = otherWindow.GetScreen().Bounds.Pipe(WpfUtils.ConvertFromPhysicalToWpfCoordinate);

            const int gap = 3;
            var possibleLeft = otherWindow.Left + otherWindow.ActualWidth + gap;

            // The default placement is to the right of otherWindow, 3 units apart and aligned at
            // the top. If that spills past the right or bottom edge, the window goes above or
            // below it instead.
            if (possibleLeft + window.ActualWidth > currentScreenBounds.Right || otherWindow.Top + window.ActualHeight > currentScreenBounds.Bottom)
            {
                window.Top = IsWindowLocationInTheLowerPartOfTheScreen(currentScreenBounds, otherWindow) ? otherWindow.Top - window.ActualHeight - 5 : otherWindow.Top + otherWindow.ActualHeight + 5;
                if (possibleLeft + window.ActualWidth > currentScreenBounds.Right)
                    window.Left = currentScreenBounds.Right - window.ActualWidth - 20;
                else
                    window.Left = possibleLeft;
            }
            else
            {
                window.Top = otherWindow.Top;
                window.Left = possibleLeft;
            }
        }

        private static bool IsWindowLocationInTheLowerPartOfTheScreen(System.Drawing.Rectangle screenBounds, Window window)
        {
            // Example: with screen top 0 and height 1080, a window top of 600 gives 600 > 540, so
            // the window is in the lower half and goes above.
            return window.Top - screenBounds.Top > screenBounds.Height * 0.5;
        }

        [CanBeNull]
        public static Window GetActiveWindow()
        {
            try
            {
                return GetWindowByHandle(NativeMethods.GetActiveWindow());
            }
            catch (Exception)
            {
                // Any failure, such as being called off the UI thread, gives null.
                return null;
            }
        }
    }
}
