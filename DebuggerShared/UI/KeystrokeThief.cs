/*
 * Lets a WPF window hosted in the IDE receive its own keystrokes: while stealing, the IDE's
 * component manager hands every message to this component first, which translates and dispatches
 * it to the window instead of letting the IDE turn it into a command.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.VisualStudio.OLE.Interop;

namespace SolvaVex.Infrastructure.Common.UI
{
    /// <summary>
    /// Registers itself with the IDE's component manager as an IOleComponent; only
    /// FPreTranslateMessage does real work, and the other interface members return fixed answers.
    /// </summary>
    public class KeystrokeThief : IOleComponent
    {
        private readonly IOleComponentManager _manager;
        /// <summary>
        /// Id returned by the manager at registration; 0 means not registered.
        /// </summary>
        private uint _componentId;

        public KeystrokeThief(IOleComponentManager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Between StartStealing and StopStealing.
        /// </summary>
        public bool IsStealing => _componentId != 0;

        public void StartStealing()
        {
            // Registration happens only while the id is 0, so a second StartStealing re-asserts
            // tracking without registering another component.
            if (_componentId == 0)
            {
                var info = new[]
                {
                    new OLECRINFO
                    {
                        // cbSize must be the struct's marshalled size; olecrfPreTranslateAll asks
                        // for a look at every message before the IDE handles it.
                        cbSize = (uint)Marshal.SizeOf(typeof(OLECRINFO)),
                        grfcrf = (uint)_OLECRF.olecrfPreTranslateAll,
                        grfcadvf = (uint)(_OLECADVF.olecadvfModal | _OLECADVF.olecadvfRedrawOff | _OLECADVF.olecadvfWarningsOff)
                    }
                };
                _manager.FRegisterComponent(this, info, out _componentId);
            }
            // Becoming the tracking component is what routes messages here first; this also runs
            // when the component is already registered.
            _manager.FSetTrackingComponent(_componentId, 1);
        }

        public void StopStealing()
        {
            if (_componentId == 0) return;
            // Tracking is released before the id is revoked, and the id returns to 0 so a later
            // StartStealing registers again.
            _manager.FSetTrackingComponent(_componentId, 0);
            _manager.FRevokeComponent(_componentId);
            _componentId = 0;
        }

        /// <summary>
        /// Copies the first MSG into a native struct, translates it (key presses gain character
        /// messages) and dispatches it to its window's procedure; returning 1 tells the manager the
        /// message is handled, so the IDE does not turn it into a command.
        /// </summary>
        public int FPreTranslateMessage(MSG[] pMsg)
        {
            var message = new NativeMessage
            {
                hwnd = pMsg[0].hwnd,
                message = pMsg[0].message,
                wParam = pMsg[0].wParam,
                lParam = pMsg[0].lParam,
                time = pMsg[0].time,
                x = pMsg[0].pt.x,
                y = pMsg[0].pt.y
            };
            TranslateMessage(ref message);
            DispatchMessage(ref message);
            return 1;
        }

        /// <summary>
        /// Fixed answers: keep the message loop running, allow termination, report no idle work
        /// left and no window.
        /// </summary>
        public int FReserved1(uint dwReserved, uint message, IntPtr wParam, IntPtr lParam) => 1;
        public void OnEnterState(uint uStateID, int fEnter) { }
        public void OnAppActivate(int fActive, uint dwOtherThreadID) { }
        public void OnLoseActivation() { }
        public void OnActivationChange(IOleComponent pic, int fSameComponent, OLECRINFO[] pcrinfo, int fHostIsActivating, OLECHOSTINFO[] pchostinfo, uint dwReserved) { }
        public int FDoIdle(uint grfidlef) => 0;
        public int FContinueMessageLoop(uint uReason, IntPtr pvLoopData, MSG[] pMsgPeeked) => 1;
        public int FQueryTerminate(int fPromptUser) => 1;
        public void Terminate() { }
        public IntPtr HwndGetWindow(uint dwWhich, uint dwReserved) => IntPtr.Zero;

        /// <summary>
        /// Sequential layout matching Win32 MSG, with its POINT flattened into x and y.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct NativeMessage
        {
            public IntPtr hwnd;
            public uint message;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public int x;
            public int y;
        }

        [DllImport("user32.dll")]
        private static extern bool TranslateMessage(ref NativeMessage message);

        [DllImport("user32.dll")]
        private static extern IntPtr DispatchMessage(ref NativeMessage message);
    }
}
