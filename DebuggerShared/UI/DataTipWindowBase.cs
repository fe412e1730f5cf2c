/*
 * Base for data-tip windows that decides whether the tip may close as the mouse moves away.
 * UpdateAura stores the window rectangle grown by _auraSize on each side.
 * IsEligibleToBeClosedOnMouse combines that rectangle with _lastPoint, the menu flag, the caller's
 * delegate, the static DebugVisualizerOpen flag and the shared ActiveSolvaVexWindow. Its answer is
 * therefore only as current as the last UpdateAura call and the last stored _lastPoint.
 */
using System;
using System.Windows;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.UI;
using SafeDebuggerShared.Visualizer.DataTip_replacement;

namespace DebuggerShared.UI
{
    public class DataTipWindowBase : SolvaVexModelessWindow
    {
        public static bool DebugVisualizerOpen = false;

        protected WIN32POINT _lastPoint;
        protected DataTipInfo _dataTipInfo;

        // These values are in DESKTOP coordinates (negative values in multiple displays)
        private Rect _boundsWithAura;

        protected int _auraSize;
        protected bool _isMenuOpen;
        protected Func<bool> _callerAllowsClosing;

        public bool IsShowingDataTipOver(TextSpan newDataTipOver)
        {
            // Roslyn's IntersectsWith also counts spans that only touch, so a tip over [10,15)
            // reports true for a new span [15,20).
            return _dataTipInfo.Span.IntersectsWith(newDataTipOver);

        }

        public bool IsWindowEnabled
        {
            get { return (bool)GetValue(IsWindowEnabledProperty); }
            set { SetValue(IsWindowEnabledProperty, value); }
        }

        public static readonly DependencyProperty IsWindowEnabledProperty = DependencyProperty.Register(
            "IsWindowEnabled",
            typeof(bool),
            typeof(SolvaVexWindowBase),
            new PropertyMetadata(false));

        public bool IsErrorOccured { get; protected set; }

        public void SetOriginalLevelOpacity()
        {
            Opacity = 1;
        }

        public void ReduceOpacity()
        {
            Opacity = 0.2;
        }

        public bool IsEligibleToBeClosedOnMouse()
        {
            // Every condition must hold, and && stops at the first one that fails.
            // _callerAllowsClosing therefore runs only when no visualizer is open and this window
            // is inactive, and it must be assigned by then.
            return !DebugVisualizerOpen && !IsActive && _callerAllowsClosing() && !_boundsWithAura.Contains(_lastPoint.X, _lastPoint.Y) && !_isMenuOpen && !IsAnotherElviRioWindowActive();
        }


        protected void UpdateAura(Size windowSize)
        {
            // Example: Left 100, Top 50, size 300x200 and aura 10 give a rectangle starting at
            // (90,40) that is 320 wide and 220 high.
            _boundsWithAura = new Rect(new Point(Left, Top), windowSize);
            _boundsWithAura.Inflate(_auraSize, _auraSize);
        }

        protected bool IsAnotherElviRioWindowActive()
        {
            // A null active window counts as no other window, so this returns false.
            return SolvaVexWindowBase.ActiveSolvaVexWindow != this && SolvaVexWindowBase.ActiveSolvaVexWindow != null;
        }
    }
}
