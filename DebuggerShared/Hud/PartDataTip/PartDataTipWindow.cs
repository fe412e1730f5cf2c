/*
 * A modeless data-tip window that hosts a watch control and a pinned control, and closes itself
 * when the user's attention moves elsewhere. System-wide mouse and keyboard hooks are installed in
 * Window_Loaded and removed on closing or on an initialization error. Through them the window
 * closes when the mouse leaves its aura-inflated bounds, on an outside click or wheel, or on most
 * key presses while inactive. The WndProc hook also closes it when it is deactivated in favour of
 * a window that is not a SolvaVex window. Arrow and paging keys are forwarded to HandleKeyPressed
 * instead. Users can resize it through border rectangles, and after a manual resize automatic
 * sizing stops. InitControls and the AuraSize, HandleKeyPressed and CallerAllowsClosing members
 * must be set before hook and layout events arrive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Disposables;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shapes;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.UI;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.DataTip_replacement;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.FluentAnalysis;
using DebuggerShared.Visualizer.Pinned.Control;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.WatchTree.UI;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.UI;
using SolvaVex.Infrastructure.Common.UI.Utils;

namespace DebuggerShared.Hud.PartDataTip
{
    public class PartDataTipWindow : SolvaVexModelessWindow
    {
        /// <summary>
        /// Static, so one setting suppresses mouse-, wheel- and deactivation-driven closes for
        /// every instance. Escape, F-key and keyboard-hook closes call CloseDataTip directly and
        /// ignore it.
        /// </summary>
        public static bool SuppressCloseDataTip = false;

        public static readonly DependencyProperty IsWindowEnabledProperty =
           DependencyProperty.Register("IsWindowEnabled", typeof(bool), typeof(PartDataTipWindow), new PropertyMetadata(false));
        /// <summary>
        /// Margin in WPF units that UpdateAura adds on every side of the window; the mouse must
        /// leave this enlarged rectangle before a move can close the tip. Zero means the plain
        /// bounds.
        /// </summary>
        protected internal int AuraSize;
        /// <summary>
        /// Called from the keyboard hook with navigation keys, without a null check; its return
        /// value is ignored.
        /// </summary>
        protected internal Func<Key, bool> HandleKeyPressed;
        /// <summary>
        /// Invoked without a null check on every close-eligibility test triggered by mouse moves.
        /// </summary>
        protected internal Func<bool> CallerAllowsClosing;

        private readonly SystemHook _mouseHook = new SystemHook(Win32HookTypeEnum.WH_MOUSE);
        private readonly SystemHook _keyboardHook = new SystemHook(Win32HookTypeEnum.WH_KEYBOARD);
        /// <summary>
        /// Gate for OnItemSelectedOnWatchControl; it starts open through the implicit conversion
        /// from true.
        /// </summary>
        private readonly DisposableBooleanFlag _listenToChanges = true;
        /// <summary>
        /// Captured once, at construction, from whether a debugger is attached.
        /// </summary>
        private bool _keepDataTipOpenForDebugging = Debugger.IsAttached;
        /// <summary>
        /// Window rectangle in Left/Top coordinates inflated by AuraSize. It is refreshed on load
        /// and on size changes, not on moves.
        /// </summary>
        private Rect _boundsWithAura;
        /// <summary>
        /// Most recent hook mouse position, already converted to WPF coordinates.
        /// </summary>
        private WIN32POINT _lastPoint;
        /// <summary>
        /// Starts true and is cleared the first time the mouse enters the window, after which mouse
        /// moves outside no longer close it.
        /// </summary>
        private bool _closeWindowOnLoastFocus = true;
        /// <summary>
        /// Set once a manual resize reaches _optimalHeight. It then blocks the automatic size
        /// adjustments in Window_SizeChanged, WatchControl_OnNodeWasExpanded and
        /// txtSearchBox_IsKeyboardFocusedChanged.
        /// </summary>
        private bool _hasManuallyResized;
        private Size _initialSize;
        /// <summary>
        /// Time of the last forwarded navigation key, used to throttle forwarding to one key every
        /// 80 ms.
        /// </summary>
        private DateTime _lastTimeKeyboardAffectedScrubbing = DateTime.Now;
        private bool _isMenuOpen;
        private bool _initialized;
        private bool _searchPending;
        private bool _isClosing;
        /// <summary>
        /// Set on first activation; from then on, clicks outside the window no longer close it
        /// through OnMouseButtonDown.
        /// </summary>
        private bool _wasActivated;
        private bool _isResizing;
        private HorizontalDirection _horizontalDirection;
        private VerticalDirection _verticalDirection;
        /// <summary>
        /// Modifier, arrow, Delete and Home keys that IsControlKey treats as control keys, together
        /// with the keys IsFKey accepts.
        /// </summary>
        private HashSet<Key> _controlKeys = new HashSet<Key>()
        {
            Key.LeftShift,
            Key.RightShift,
            Key.LeftAlt,
            Key.RightAlt,
            Key.LeftCtrl,
            Key.RightCtrl,
            Key.LWin, Key.RWin,
            Key.Left,
            Key.Right,
            Key.Up,
            Key.Down,
            Key.Delete,
            Key.Home
        };
        /// <summary>
        /// NaN means not captured yet; DataTipWindow_OnLayoutUpdated fills these four values on the
        /// first layout pass.
        /// </summary>
        private double _originalMaxHeight = Double.NaN;
        private double _originalMaxWidth = Double.NaN;
        private double _optimalWidth = Double.NaN;
        private double _optimalHeight = Double.NaN;

        public PartDataTipWindow()
        {
            try
            {
                // Only handler subscriptions are made here; the hooks themselves are installed in
                // Window_Loaded. On failure the hooks are removed and the error flag is set before
                // the exception is rethrown.
                ResizeBorderLength = 5;
                IsWindowEnabled = true;
                IsErrorOccured = false;
                MouseEnter += DataTipWindow_MouseEnter;
                _mouseHook.OnHookCallback += MouseHookCallback;
                _keyboardHook.OnHookCallback += KeyboardHookCallback;
                // Passing true for handledEventsToo makes the wheel and key handlers run even
                // after child controls such as the tree or search box have handled the event.
                AddHandler(MouseWheelEvent, new RoutedEventHandler(OnMouseWheelEvent), true);
                AddHandler(KeyDownEvent, new KeyEventHandler(OnKeyDown), true);
                Unloaded += OnUnloaded;
            }
            catch (Exception)
            {
                SetInitializationError();
                throw;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Detaches from the hooks only; uninstalling them happens in Window_Closing and
            // DispatcherCloseDataTip.
            _mouseHook.OnHookCallback -= MouseHookCallback;
            _keyboardHook.OnHookCallback -= KeyboardHookCallback;
        }

        protected void InitControls(FluentGenericWatchControl watchControl, ReusablePinnedControl reusablePinnedControl)
        {
            // Must run before any key, wheel, size, selection or hook event arrives, because those
            // handlers use WatchControl without null checks. The search box gets keyboard focus
            // straight away.
            WatchControl = watchControl;
            Keyboard.Focus(WatchControl.txtSearchBox);
            WatchControl.txtSearchBox.IsKeyboardFocusedChanged += txtSearchBox_IsKeyboardFocusedChanged;
            WatchControl.ContextType = SolvaVexContext.FluentAnalysis;
            ReusablePinnedControl = reusablePinnedControl;
        }

        private void DataTipWindow_MouseEnter(object sender, MouseEventArgs e)
        {
            // Once the mouse has been inside, mouse moves no longer close the tip. Activating it
            // makes deactivation (WndProc) the main close trigger.
            _closeWindowOnLoastFocus = false;
            if (!IsActive)
            {
                Activate();
            }
        }

        protected override void AfterShow()
        {
            base.AfterShow();
            // Until this flag is set, OnItemSelectedOnWatchControl ignores selections, including
            // any raised while the window is first shown.
            _initialized = true;
        }

        public bool IsErrorOccured { get; private set; }

        public FluentGenericWatchControl WatchControl { get; private set; }

        public ReusablePinnedControl ReusablePinnedControl { get; private set; }

        public bool IsWindowEnabled
        {
            get { return (bool)GetValue(IsWindowEnabledProperty); }
            set { SetValue(IsWindowEnabledProperty, value); }
        }

        public double ResizeBorderLength { get; private set; }

        public bool KeepDataTipOpenForDebugging
        {
            get { return _keepDataTipOpenForDebugging; }
        }

        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            // The first Escape only leaves search mode and a second one closes the tip. Escape is
            // ignored while another SolvaVex window is active.
            if (e.Key == Key.Escape && !IsAnotherElviRioWindowActive())
            {
                if (WatchControl.IsInSearchMode)
                {
                    WatchControl.CancelSearchAndDifferencesFilter();
                    return;
                }

                CloseDataTip();
            }
        }

        private void OnMouseWheelEvent(object sender, RoutedEventArgs e)
        {
            // Any wheel movement inside the window moves focus into the tree.
            WatchControl.PutFocusInsideTree();
        }

        private void txtSearchBox_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // When the search box loses focus while empty and the user has not resized, the
            // minimum size pinned in Window_SizeChanged is released so the window can shrink back.
            if (!(bool)e.NewValue && WatchControl.txtSearchBox.Text.Length == 0 && !_hasManuallyResized)
            {
                MinHeight = 0;
                MinWidth = 0;
            }
        }

        private void SetInitializationError()
        {
            // Unhooking first stops a half-initialized window from intercepting system-wide input.
            UnhookInputMessages();
            IsErrorOccured = true;
        }

        private void CloseDtaTipIfNotSuppressed()
        {
            if (SuppressCloseDataTip)
            {
                return;
            }

            CloseDataTip();
        }

        private void CloseDataTip()
        {
            // With a debugger attached, a fluent tip whose "KeepOpenToggle" button is checked
            // refuses every close routed here; an indeterminate (null) state does not count as
            // checked.
            if (KeepDataTipOpenForDebugging && this is FluentPartDataTipWindow)
            {
                foreach (var b in (this as FluentPartDataTipWindow).ReusablePinnedControl.FindVisualChildren<ToggleButton>(true))
                {
                    if (b.Name == "KeepOpenToggle" && b.IsChecked == true)
                    {
                        return;
                    }
                }
            }

            // The close is deferred through BeginInvoke, so it runs after the hook callback,
            // WndProc or handler that asked for it has returned.
            Dispatcher.BeginInvoke(new Action(DispatcherCloseDataTip));
        }

        private void DispatcherCloseDataTip()
        {
            // _isClosing is set before Close, so the deactivation caused by closing does not
            // request another close in WndProc.
            _isClosing = true;
            UnhookInputMessages();
            Close();
        }

        private void HookToInputMessages()
        {
            _keyboardHook.Hook();
            _mouseHook.Hook();
        }

        private void UnhookInputMessages()
        {
            _keyboardHook.Unhook();
            _mouseHook.Unhook();
        }

        private void KeyboardHookCallback(object sender, HookProcArgs hookProcArgs)
        {
            try
            {
                // In a WH_KEYBOARD hook, WParam carries the virtual-key code.
                var key = KeyInterop.KeyFromVirtualKey((int)hookProcArgs.WParam);

                // Navigation keys scrub the tree on the caller's behalf and never close the tip.
                if (key == Key.Down || key == Key.Up || key == Key.Left || key == Key.Right || key == Key.PageUp || key == Key.PageDown || key == Key.Home || key == Key.End)
                {
                    // Tests bit 30 of the keystroke flags in LParam; the code treats a set bit as
                    // the key-up case.
                    var isKeyUpMessage = (hookProcArgs.LParam.ToInt64() & 0x40000000) != 0;
                    // For example, a key arriving 50 ms after the last forwarded one gives false,
                    // so it is swallowed but not forwarded.
                    var isReasonableTimeAlreadPassed = IsEnoughTimePastInOrderToUpdateOnKeyPressed();
                    // A key is forwarded only when the tree lacks keyboard focus, at least 80 ms
                    // have passed and search suggestions are not indexed. Otherwise, under the
                    // same focus and index conditions, it is still swallowed. When the tree has
                    // focus, the key passes through so the tree can navigate itself.
                    if (isKeyUpMessage && !WatchControl._Tree.IsKeyboardFocusWithin && isReasonableTimeAlreadPassed
                        && !WatchControl.Model.SearchOrchestrator.IsIndexedForLameSuggestions)
                    {
                        HandleKeyPressed(key);
                        // handle the event so that other windows will not receive it
                        hookProcArgs.Handled = true;

                        _lastTimeKeyboardAffectedScrubbing = DateTime.Now;

                    }
                    else if (!WatchControl._Tree.IsKeyboardFocusWithin && !WatchControl.Model.SearchOrchestrator.IsIndexedForLameSuggestions)
                    {
                        hookProcArgs.Handled = true;
                    }
                }
                else
                {
                    // Other keys while inactive, with no other SolvaVex window active, close the
                    // tip, except Shift and Ctrl, so modifier chords do not dismiss it.
                    if (!IsActive && !IsAnotherElviRioWindowActive())
                    {
                        if (!IfShiftKey(key) && !IfCtrlKey(key))
                        {
                            CloseDataTip();
                        }
                    }
                    else if (!IsActive && key == Key.Escape && !IsAnotherElviRioWindowActive())
                    {
                        CloseDataTip();
                    }
                    else if (IsActive && IsFKey(key))
                    {
                        CloseDataTip();
                    }
                }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error when handling PartDataTip keyboard navigation", exception);
            }
        }
        private bool IsEnoughTimePastInOrderToUpdateOnKeyPressed()
        {
            // Strictly greater than 80 ms, so exactly 80 ms still counts as too soon.
            return (DateTime.Now - _lastTimeKeyboardAffectedScrubbing).TotalMilliseconds > 80;
        }
        private bool IfShiftKey(Key pressedKey) { return (pressedKey == Key.LeftShift || pressedKey == Key.RightShift); }
        private bool IfCtrlKey(Key pressedKey) { return (pressedKey == Key.LeftCtrl || pressedKey == Key.RightCtrl); }
        private bool IsControlKey(Key pressedKey) { return _controlKeys.Contains(pressedKey) || IsFKey(pressedKey); }

        /// <summary>
        /// Relies on F1 through F24 being consecutive in the Key enum; F3 is excluded.
        /// </summary>
        private bool IsFKey(Key pressedKey) { return pressedKey >= Key.F1 && pressedKey <= Key.F24 && pressedKey != Key.F3; }

        private void MouseHookCallback(object sender, HookProcArgs hookProcArgs)
        {
            try
            {
                // Only HC_ACTION calls carry a mouse message; other hook codes are ignored.
                if (hookProcArgs.Code == Win32HookConstants.HC_ACTION)
                {
                    // For a WH_MOUSE hook, LParam points to a MOUSEHOOKSTRUCT and WParam holds the
                    // message id.
                    var hookStruct = (WIN32MOUSEHOOKSTRUCT)Marshal.PtrToStructure(hookProcArgs.LParam, typeof(WIN32MOUSEHOOKSTRUCT));
                    // 0x200 is WM_MOUSEMOVE. The point is converted to WPF coordinates before it
                    // is stored, so the bounds checks compare values in the same units.
                    if (((int)hookProcArgs.WParam) == 0x00000200 && (!_lastPoint.Equals(hookStruct.pt)))
                    {
                        int x;
                        int y;
                        WpfUtils.ConvertFromPhysicalToWpfCoordinate(hookStruct.pt.X, hookStruct.pt.Y, out x, out y);
                        _lastPoint.X = x;
                        _lastPoint.Y = y;
                        OnMouseMove();
                    }
                    else
                        switch ((int)hookProcArgs.WParam)
                        {
                            // WM_LBUTTONDOWN (0x201) and WM_RBUTTONDOWN (0x204) are treated alike,
                            // and 0x20A is WM_MOUSEWHEEL.
                            case 0x201:
                            case 0x204:
                                OnMouseButtonDown();
                                break;
                            case 0x20a:
                                OnMouseWheel();
                                break;
                        }
                }
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void OnMouseWheel()
        {
            // Scrolling while the tip is not active, for example over the editor, closes it unless
            // closing is suppressed.
            if (!IsActive)
            {
                CloseDtaTipIfNotSuppressed();
            }
        }

        private void OnMouseButtonDown()
        {
            // An outside click closes the tip only if it was never activated, no menu is open and
            // no other SolvaVex window is active. The click is located by the last hook mouse-move
            // position.
            if (!_wasActivated &&
                !RestoreBounds.Contains(_lastPoint.X, _lastPoint.Y) &&
                !_isMenuOpen && !IsAnotherElviRioWindowActive())
            {
                CloseDtaTipIfNotSuppressed();
            }
        }

        private void OnMouseMove()
        {
            // Close the window if the mouse moves outside of the window's bounds (which include an extra aura border), ONLY IF:
            // - The window doesn't have focus
            // - The window doesn't have a context menu open
            // - The caller allows closing
            if (IsEligibleToBeClosedOnMouse())
            {
                CloseDtaTipIfNotSuppressed();
            }
        }

        public bool IsEligibleToBeClosedOnMouse()
        {
            // Every condition must hold; IsActive and _closeWindowOnLoastFocus are checked before
            // CallerAllowsClosing, so the callback is skipped when either fails.
            return
                !SuppressCloseDataTip &&
                !IsActive &&
                _closeWindowOnLoastFocus &&
                CallerAllowsClosing() &&
                !_boundsWithAura.Contains(_lastPoint.X, _lastPoint.Y) &&
                !_isMenuOpen && !IsAnotherElviRioWindowActive();
        }

        protected void Window_Closing(object sender, CancelEventArgs e)
        {
            try
            {
                // Repeats DispatcherCloseDataTip's steps for closes that did not start in
                // CloseDataTip.
                _isClosing = true;
                UnhookInputMessages();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        protected void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Hooks are installed only here, once the window has a handle. The size is then
                // constrained to the screen and the aura is computed from that final size.
                VsMouseCursorResponsiveNativeWindow.OverrideWmSetCursor(new WindowInteropHelper(this).Handle);
                HookToInputMessages();
                var finalSize = WpfUtils.ConstraintWindowByScreenBoundaries(this);
                UpdateAura(finalSize);
            }
            catch (Exception exception)
            {
                SetInitializationError();
                ErrorNotificationLogger.LogException(exception);
            }
        }

        protected void Window_Activated(object sender, EventArgs e)
        {
            _wasActivated = true;
            // The tip stays topmost only while active; WndProc clears Topmost on deactivation.
            Topmost = true;
        }

        protected void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // After a manual resize, size changes no longer update the initial size, minimum size
            // or aura.
            if (_hasManuallyResized)
            {
                return;
            }
            try
            {
                if (!IsActive)
                {
                    // The initial size is recorded only while the window is inactive.
                    _initialSize.Height = ActualHeight;
                    _initialSize.Width = ActualWidth;
                }
                if (WatchControl.txtSearchBox.IsFocused)
                {
                    // While searching, the minimum size is pinned to the watch control, so
                    // filtering results cannot shrink the window.
                    // txtSearchBox_IsKeyboardFocusedChanged releases it.
                    MinHeight = WatchControl.ActualHeight;
                    MinWidth = WatchControl.ActualWidth;
                }

                WpfUtils.KeepMouseOverScrollThumb(e);
                UpdateAura(e.NewSize);
            }
            catch (Exception exception)
            {
                SetInitializationError();
                ErrorNotificationLogger.LogException(exception);
            }
        }

        private void UpdateAura(Size windowSize)
        {
            // Example: Left 100, Top 200, size 300×150 and AuraSize 20 give a rectangle from
            // (80,180) with size 340×190.
            _boundsWithAura = new Rect(new Point(Left, Top), windowSize);
            _boundsWithAura.Inflate(AuraSize, AuraSize);
        }

        protected void Window_OnContextMenuOpening(object sender, EventArgs eventArgs)
        {
            try
            {
                // While a menu is open, mouse-move, click and deactivation closes are all
                // suppressed.
                _isMenuOpen = true;
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        protected void Window_OnContextMenuClosing(object sender, EventArgs eventArgs)
        {
            try
            {
                _isMenuOpen = false;
                // Reactivating returns focus to the tip, so the inactive-window close paths do not
                // fire once the menu is gone.
                Activate();
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogException(exception);
            }
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = PresentationSource.FromVisual(this) as HwndSource;
            // The WndProc hook is the only way this window observes WM_ACTIVATE.
            source.AddHook(WndProc);
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            const int WM_ACTIVATE = 0x6;
            const int WA_INACTIVE = 0x0;

            // WA_INACTIVE means this window is losing activation; lParam is then the handle of the
            // window being activated.
            if (msg == WM_ACTIVATE && (int)wParam == WA_INACTIVE)
            {
                Topmost = false;
                if (!SuppressCloseDataTip && !_isClosing && !_isMenuOpen && !IsElviRioWindow(lParam))
                {
                    CloseDataTip();
                }
            }

            // Returns zero without setting handled, so WPF still processes every message.
            return IntPtr.Zero;
        }

        private static bool IsElviRioWindow(IntPtr windowHWnd)
        {
            var result = false;
            if (windowHWnd != IntPtr.Zero)
            {
                var otherWindowSource = HwndSource.FromHwnd(windowHWnd);
                if (otherWindowSource != null)
                {
                    // WPF popups (PopupRoot) count as well as SolvaVex windows and dialogs, so
                    // focus moving into a dropdown or tooltip does not close the tip. A zero
                    // handle or a non-WPF window gives false.
                    if (otherWindowSource.RootVisual is SolvaVexWindowBase ||
                        otherWindowSource.RootVisual is SolvaVexDialogWindow ||
                        otherWindowSource.RootVisual.GetType().FullName == "System.Windows.Controls.Primitives.PopupRoot")
                    {
                        result = true;
                    }
                }
            }

            return result;
        }

        private bool IsAnotherElviRioWindowActive()
        {
            // False when no SolvaVex window is active or when this window itself is the active
            // one.
            return SolvaVexWindowBase.ActiveSolvaVexWindow != this && SolvaVexWindowBase.ActiveSolvaVexWindow != null;
        }

        protected void ResizeBegin(object sender, MouseButtonEventArgs e)
        {
            var rectangle = sender as Rectangle;
            if (rectangle != null)
            {
                _isResizing = true;
                // Capturing the mouse keeps Resize receiving moves after the pointer leaves the
                // thin border rectangle.
                rectangle.CaptureMouse();
            }
        }

        protected void ResizeEnd(object sender, MouseButtonEventArgs e)
        {
            if (sender is Rectangle && _isResizing)
            {
                // Raises and remembers the maximum size so it is at least the dragged size. For
                // example, MaxWidth 800 dragged to width 950 becomes 950.
                MaxWidth = _originalMaxWidth = Math.Max(Width, _originalMaxWidth);
                MaxHeight = _originalMaxHeight = Math.Max(Height, _originalMaxHeight);
                ((Rectangle)sender).ReleaseMouseCapture();
                _isResizing = false;
            }
        }

        protected void Resize(object sender, MouseEventArgs e)
        {
            var mousePos = e.GetPosition(this);
            if (_isResizing && sender is Rectangle)
            {
                _horizontalDirection = HorizontalDirection.None;
                _verticalDirection = VerticalDirection.None;

                var x = mousePos.X;
                var y = mousePos.Y;
                var thumb = (Rectangle)sender;
                // Grid column 0 or 2 selects left or right and row 0 or 2 selects top or bottom;
                // any other value selects none. A corner rectangle therefore resizes in two
                // directions.
                _horizontalDirection = GetHorizontalDirection((int)thumb.GetValue(Grid.ColumnProperty));
                _verticalDirection = GetVerticalDirection((int)thumb.GetValue(Grid.RowProperty));
                Resize(_verticalDirection, _horizontalDirection, x, y);
            }
        }

        private VerticalDirection GetVerticalDirection(int column)
        {
            switch (column)
            {
                case 0: return VerticalDirection.Top;
                case 2: return VerticalDirection.Bottom;
                default: return VerticalDirection.None;
            }
        }

        private HorizontalDirection GetHorizontalDirection(int row)
        {
            switch (row)
            {
                case 0: return (HorizontalDirection.Left);
                case 2: return (HorizontalDirection.Right);
                default: return (HorizontalDirection.None);
            }
        }

        private void StartResizing()
        {
            // Manual sizing makes the explicit Width and Height assignments stick instead of being
            // overridden by content sizing.
            SizeToContent = SizeToContent.Manual;
        }

        private void Resize(VerticalDirection verticalDirection, HorizontalDirection horizontalDirection, double x, double y)
        {
            if (horizontalDirection == HorizontalDirection.Left)
            {
                // x is relative to the window. With a border of 5, a button width of 30 and x =
                // 15, offset is -20, so Width grows by 20 and Left moves 20 left.
                var offset = x - (ResizeBorderLength + ReusablePinnedControl.ActionButtonContainerWidth);
                if (CanBeResizedTowardsLeft(offset, Width))
                {
                    StartResizing();
                    MaxWidth = double.PositiveInfinity;
                    Width -= offset;
                    Left += offset;
                }
            }

            if (horizontalDirection == HorizontalDirection.Right)
            {
                // The pointer position plus the border and button width becomes the new width,
                // clamped below by MinWidth. For example, x = 400 gives a width of 435.
                x += ResizeBorderLength + ReusablePinnedControl.ActionButtonContainerWidth;
                var w = Math.Max(MinWidth, Math.Min(double.PositiveInfinity, x));
                var delta = Math.Abs(Width - w);
                if (CanBeResizedTowardRight(delta))
                {
                    StartResizing();
                    MaxWidth = double.PositiveInfinity;
                    Width = w;
                }
            }

            if (verticalDirection == VerticalDirection.Top)
            {
                // With y = -15, offset is -20, so Height grows by 20 and Top moves up by 20.
                var offset = y - ResizeBorderLength;
                if (CanBeResizedTowardTop(offset, Height))
                {
                    StartResizing();
                    MaxHeight = double.PositiveInfinity;
                    Height -= offset;
                    Top += offset;
                }
            }

            if (verticalDirection == VerticalDirection.Bottom)
            {
                var h = Math.Max(MinHeight, Math.Min(double.PositiveInfinity, y + ResizeBorderLength));
                var delta = Math.Abs(Height - h);
                if (CanBeResizedTowardBottom(delta))
                {
                    StartResizing();
                    MaxHeight = double.PositiveInfinity;
                    Height = h;
                }
            }

            // Only a resize that reaches the optimal height counts as manual; smaller windows keep
            // auto-sizing. While _optimalHeight is NaN the comparison is false.
            if (Height >= _optimalHeight)
            {
                _hasManuallyResized = true;    
            }
        }

        private bool CanBeResizedTowardBottom(double delta)
        {
            // Moves no larger than the border length are ignored, which damps jitter at the edge.
            return delta > ResizeBorderLength;
        }

        private bool CanBeResizedTowardRight(double delta)
        {
            return delta > ResizeBorderLength;
        }

        private bool CanBeResizedTowardsLeft(double x, double workingWidth)
        {
            // The new width must stay at least MinWidth, and the move must exceed the border
            // length.
            return (workingWidth - x >= MinWidth) && (workingWidth - x <= double.PositiveInfinity) && (Math.Abs(x) > ResizeBorderLength);
        }

        private bool CanBeResizedTowardTop(double delta, double workingHeight)
        {
            // Same rule as the left edge, applied to height and MinHeight.
            return (workingHeight - delta >= MinHeight) && (workingHeight - delta <= double.PositiveInfinity) && (Math.Abs(delta) > ResizeBorderLength);
        }

        public void SetOriginalLevelOpacity()
        {
            Opacity = 1;
        }

        public void ReduceOpacity()
        {
            Opacity = 0.2;
        }

        protected void WatchControl_OnNodeWasExpanded(object sender, RoutedEventArgs e)
        {
            // A window that is still under optimal size and was not resized manually returns to
            // content sizing, so the expanded node fits.
            if (Height < _optimalHeight || Width < _optimalWidth)
            {
                if (!_hasManuallyResized)
                {
                    SizeToContent = SizeToContent.WidthAndHeight;
                    _hasManuallyResized = false;
                }
            }
        }

        protected void DataTipWindow_OnLayoutUpdated(object sender, EventArgs e)
        {
            // The first layout pass captures the designed maximum size; later passes keep it.
            _originalMaxHeight =  Double.IsNaN(_originalMaxHeight) ? MaxHeight : _originalMaxHeight;
            _originalMaxWidth =  Double.IsNaN(_originalMaxWidth) ? MaxWidth : _originalMaxWidth;

            // For example, MaxHeight 900 and MaxWidth 1200 give an optimal size of 450 high by 400
            // wide.
            _optimalHeight =  Double.IsNaN(_optimalHeight) ? MaxHeight/2 : _optimalHeight;
            _optimalWidth =  Double.IsNaN(_optimalWidth) ? MaxWidth/3 : _optimalWidth;
        }

         protected void OnItemSelectedOnWatchControl(object sender, RoutedEventArgs e) {
            // Selections are ignored before the window is shown and when the tree lacks keyboard
            // focus, so only user-driven selections are handled.
            if (!_initialized) {
                return;
            }

            if (!WatchControl._Tree.IsKeyboardFocusWithin) {
                return;
            }

            if (!_listenToChanges) {
                return;
            }

            // The whole handling runs inside the scope returned by ToggleIfDefault on the gate
            // flag.
            using (_listenToChanges.ToggleIfDefault()) {
                var treeListItem = e.OriginalSource as Aga.Controls.Tree.TreeListItem;
                // Root-node and data-less items are skipped.
                if (treeListItem?.DataContext != null && WatchControl.Model.Root != null && treeListItem.Node.Tag != WatchControl.Model.Root) {
                    var node = treeListItem.Node.Tag as ExpressionTreeNode;
                    if (node != null) {
                        var viewModel = DataContext as FluentPartDataTipViewModel;
                        if (viewModel != null) {
                            // The node is handed to the view model's NodeSelectedCommand, and
                            // Handled is left unchanged.
                            viewModel.NodeSelectedCommand.Execute(node);
                            return;
                        }

                        // Without a fluent view model, Handled is reset so the event keeps
                        // routing.
                        e.Handled = false;
                        return;
                    }
                }

                e.Handled = false;
            }
        }
    }
}
