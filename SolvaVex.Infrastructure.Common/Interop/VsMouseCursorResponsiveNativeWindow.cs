using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace SolvaVex.Infrastructure.Common.Interop
{
    /// <summary>
    /// A window owned by Visual Studio passes WM_SETCURSOR over its frame on to its owner, whose
    /// thread may be busy (e.g. while the debugger evaluates), so the cursor stops responding. This
    /// answers the message in the window itself: the client area keeps WPF's cursors, the frame
    /// gets the usual sizing and arrow cursors.
    /// </summary>
    public static class VsMouseCursorResponsiveNativeWindow
    {
        private const int WM_SETCURSOR = 0x0020;
        private const int HTCLIENT = 1;
        private const int IDC_ARROW = 32512;
        private const int IDC_SIZENWSE = 32642;
        private const int IDC_SIZENESW = 32643;
        private const int IDC_SIZEWE = 32644;
        private const int IDC_SIZENS = 32645;

        [DllImport("user32.dll")]
        private static extern IntPtr LoadCursor(IntPtr instance, int cursorName);

        [DllImport("user32.dll")]
        private static extern IntPtr SetCursor(IntPtr cursor);

        public static void OverrideWmSetCursor(IntPtr hWnd)
        {
            HwndSource.FromHwnd(hWnd)?.AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            var hitTest = (short)(lParam.ToInt64() & 0xFFFF);
            if (msg != WM_SETCURSOR || hitTest == HTCLIENT)
            {
                return IntPtr.Zero;
            }
            SetCursor(LoadCursor(IntPtr.Zero, CursorFor(hitTest)));
            handled = true;
            return new IntPtr(1);
        }

        private static int CursorFor(int hitTest)
        {
            switch (hitTest)
            {
                case 10: // HTLEFT
                case 11: // HTRIGHT
                    return IDC_SIZEWE;
                case 12: // HTTOP
                case 15: // HTBOTTOM
                    return IDC_SIZENS;
                case 13: // HTTOPLEFT
                case 17: // HTBOTTOMRIGHT
                    return IDC_SIZENWSE;
                case 14: // HTTOPRIGHT
                case 16: // HTBOTTOMLEFT
                    return IDC_SIZENESW;
                default:
                    return IDC_ARROW;
            }
        }
    }
}
