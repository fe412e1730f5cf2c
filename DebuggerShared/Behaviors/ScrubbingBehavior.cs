/*
 * Turns mouse drags, wheel turns and navigation keys over a WPF element into signed index steps
 * that go to the abstract UpdateIndex. Pressing the left button claims a static owner slot shared
 * by every instance, sets IsListening and installs a mouse hook. The first hooked move starts an
 * Rx timer that repeatedly turns the vertical distance from the press point into an eased step on
 * the dispatcher. The button-up message ends all of this through StopCalculatePosition. Hovering
 * alone also sets IsListening so keys and wheel work, and every change of IsListening runs
 * AfterStartListening or AfterStopListening in the subclass.
 */
using System;
using System.Reactive.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.FluentAnalysis;
using SolvaVex.Infrastructure.Common.Interop;
using Application = System.Windows.Application;

namespace DebuggerShared.Behaviors
{
    /// <summary>
    /// A behavior that changes an index when the user drags with the mouse, turns the mouse wheel or presses navigation keys over the associated element.
    /// </summary>
    public abstract class ScrubbingBehavior : System.Windows.Interactivity.Behavior<FrameworkElement>, IDisposable
    {
        /// <summary>
        /// Defaults to true. Turning it off stops any scrub in progress, and turning it on while
        /// the pointer is already over the element starts listening at once.
        /// </summary>
        public static readonly DependencyProperty IsEnabledProperty = DependencyProperty.Register("IsEnabled",
                                                                                                  typeof(bool),
                                                                                                  typeof(ScrubbingBehavior),
                                                                                                  new PropertyMetadata(true, OnIsEnabledChanged));
        public bool IsEnabled
        {
            get { return (bool)GetValue(IsEnabledProperty); }
            set { SetValue(IsEnabledProperty, value); }
        }

        /// <summary>
        /// Read-only to callers, because only this class holds the key to set it. Its change
        /// callback drives the subclass start and stop hooks.
        /// </summary>
        public static readonly DependencyPropertyKey IsListeningPropertyKey = DependencyProperty.RegisterReadOnly("IsListening",
                                                                                                                typeof(bool),
                                                                                                                typeof(ScrubbingBehavior),
                                                                                                                new PropertyMetadata(false, OnIsListeningChanged));

        public static readonly DependencyProperty IsListeningProperty = IsListeningPropertyKey.DependencyProperty;

        public bool IsListening
        {
            get { return (bool)GetValue(IsListeningProperty); }
            private set { SetValue(IsListeningPropertyKey, value); }
        }

        /// <summary>
        /// Defaults to 500 and is passed to CalculateDelta with each pixel distance.
        /// </summary>
        public static readonly DependencyProperty MaxDistanceInPixelsProperty = DependencyProperty.Register("MaxDistanceInPixels",
                                                                                                            typeof(int),
                                                                                                            typeof(ScrubbingBehavior),
                                                                                                            new PropertyMetadata(500));

        public int MaxDistanceInPixels
        {
            get { return (int)GetValue(MaxDistanceInPixelsProperty); }
            set { SetValue(MaxDistanceInPixelsProperty, value); }
        }

        /// <summary>
        /// Becomes true when Dispose starts and stays true. Every handler checks it first, so
        /// callbacks that arrive during or after disposal do nothing.
        /// </summary>
        protected bool DisposedOrDisposing => _disposing || _disposed;

        private static void OnIsEnabledChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ConvertToBehavior(dependencyObject)?.OnIsEnabledChanged(e);
        }

        private void OnIsEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            if (e.OldValue == e.NewValue)
            {
                return;
            }

            // Any real change, on or off, first cancels a scrub in progress and frees the owner
            // slot.
            StopCalculatePosition();

            if ((bool)(e.NewValue ?? false) == false)
            {
                return;
            }

            // MouseEnter does not fire for a pointer that is already inside, so this path starts
            // listening directly and claims the owner slot.
            if (AssociatedObject.IsMouseOver == false)
            {
                return;
            }

            if (TryStartListening())
            {
                _behaviorThatResponsibleForScrubbing = this;
            }
        }

        private static void OnIsListeningChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            ConvertToBehavior(dependencyObject)?.OnIsListeningChanged(e);
        }

        /// <summary>
        /// Forwards only real transitions of IsListening to the subclass hooks.
        /// </summary>
        private void OnIsListeningChanged(DependencyPropertyChangedEventArgs e)
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            if (e.NewValue == e.OldValue)
            {
                return;
            }

            if ((bool)e.NewValue)
            {
                AfterStartListening();
            }
            else
            {
                AfterStopListening();
            }
        }

        protected abstract void AfterStartListening();

        protected abstract void AfterStopListening();

        protected override void OnAttached()
        {
            base.OnAttached();

            if (AssociatedObject == null)
            {
                return;
            }

            // Removing each handler before adding it keeps it from being subscribed twice if
            // OnAttached runs again on the same instance.
            AssociatedObject.MouseLeftButtonDown -= MouseLeftButtonDownHandler;
            AssociatedObject.MouseLeftButtonDown += MouseLeftButtonDownHandler;

            AssociatedObject.MouseEnter -= AssociatedObjectMouseEnter;
            AssociatedObject.MouseEnter += AssociatedObjectMouseEnter;

            AssociatedObject.MouseLeave -= AssociatedObjectMouseLeave;
            AssociatedObject.MouseLeave += AssociatedObjectMouseLeave;

            AssociatedObject.MouseWheel -= AssociatedObjectOnMouseWheel;
            AssociatedObject.MouseWheel += AssociatedObjectOnMouseWheel;

            _mouseHook.OnHookCallback -= MouseHookCallback;
            _mouseHook.OnHookCallback += MouseHookCallback;

            // The key observer comes from the Visual Studio component model rather than from the
            // element, so its key-ups are filtered by listening state and ownership in the
            // handler.
            _keyNavigationObserver = VisualStudioServices.ComponentModel.GetService<IKeyNavigationObserver>();
            _keyNavigationObserver.OnKeyUp -= KeyNavigationObserverOnKeyUp;
            _keyNavigationObserver.OnKeyUp += KeyNavigationObserverOnKeyUp;
        }

        private void KeyNavigationObserverOnKeyUp(object sender, KeyEventArgs keyEventArgs)
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            if (IsListening == false)
            {
                return;
            }

            if (NeedToListenToChanges() == false)
            {
                return;
            }

            var pressedKey = keyEventArgs.Key;

            // Handled is set only for keys that changed the index, so Left, Right and every other
            // key pass on.
            if (HandleKeyPressed(pressedKey))
            {
                keyEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Maps keys to steps: Down gives +1, Up -1, PageDown +11, PageUp -11, End +32767 and Home
        /// -32767 (short.MaxValue), each sent as a single step. Returns true when the key was used.
        /// Left, Right and any other key return false.
        /// </summary>
        protected bool HandleKeyPressed(Key pressedKey)
        {
            if (DisposedOrDisposing)
            {
                return false;
            }

            if (pressedKey == Key.Down)
            {
                UpdateIndex(1);
                return true;
            }

            if (pressedKey == Key.Up)
            {
                UpdateIndex(-1);
                return true;
            }

            if (pressedKey == Key.Left || pressedKey == Key.Right)
            {
                return false;
            }

            if (pressedKey == Key.PageUp)
            {
                UpdateIndex(-11);
                return true;
            }

            if (pressedKey == Key.PageDown)
            {
                UpdateIndex(11);
                return true;
            }

            if (pressedKey == Key.Home)
            {
                UpdateIndex(-short.MaxValue);
                return true;
            }

            if (pressedKey == Key.End)
            {
                UpdateIndex(short.MaxValue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Receives signed steps from keys, wheel and drag. Keeping the index within a valid range
        /// is up to the subclass.
        /// </summary>
        protected abstract void UpdateIndex(int indexDelta);

        private const int WmMouseMove = 0x0200;
        private const int WmLeftButtonUp = 0x0202;

        /// <summary>
        /// Static, so it is shared by all instances and at most one behavior owns scrubbing at a
        /// time. Null means the slot is free, and NeedToListenToChanges passes only when the slot
        /// is free or held by this instance.
        /// </summary>
        private static ScrubbingBehavior _behaviorThatResponsibleForScrubbing = null;
        private bool _disposed;
        private bool _disposing;
        private IDisposable _calculateNewIndexToken;
        private IKeyNavigationObserver _keyNavigationObserver;
        /// <summary>
        /// One hook object per instance. It is installed on left-button down and removed by
        /// StopCalculatePosition and DisposeInternal.
        /// </summary>
        private readonly SystemHook _mouseHook = new SystemHook(Win32HookTypeEnum.WH_MOUSE);

        private async void AssociatedObjectMouseEnter(object sender, MouseEventArgs e)
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            if (IsEnabled == false)
            {
                return;
            }

            if (NeedToListenToChanges() == false)
            {
                return;
            }

            // Waits 100 ms off the UI thread and then repeats every check. In the meantime the
            // pointer may have left, the behavior may have been disabled or disposed, or another
            // instance may have claimed ownership.
            await Task.Run(() => Thread.Sleep(100));

            if (DisposedOrDisposing)
            {
                return;
            }

            if (IsEnabled == false)
            {
                return;
            }

            if (NeedToListenToChanges() == false)
            {
                return;
            }

            if (AssociatedObject.IsMouseOver == false)
            {
                return;
            }

            // Unlike the IsEnabled path and the button-down path, this only sets IsListening and
            // does not claim the owner slot.
            TryStartListening();
        }

        private bool NeedToListenToChanges()
        {
            if (DisposedOrDisposing)
            {
                return false;
            }

            if (IsEnabled == false)
            {
                return false;
            }

            if (_behaviorThatResponsibleForScrubbing == null)
            {
                return true;
            }

            if (_behaviorThatResponsibleForScrubbing == this)
            {
                return true;
            }

            return false;
        }

        private bool TryStartListening()
        {
            if (DisposedOrDisposing)
            {
                return false;
            }

            // While _isMousePressed is true, a drag already holds the listening state, so nothing
            // changes and false is returned.
            if (_isMousePressed == false)
            {
                IsListening = true;
                return true;
            }

            return false;
        }

        private void AssociatedObjectMouseLeave(object sender, MouseEventArgs e)
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            if (NeedToListenToChanges() == false)
            {
                return;
            }

            // A drag in progress survives leaving the element, because the hook keeps reporting
            // until the button is released.
            if (_isMousePressed == false)
            {
                StopCalculatePosition();
            }
        }
        /// <summary>
        /// Full reset: frees the owner slot and turns IsListening off, which runs
        /// AfterStopListening through the property callback. It also clears the pressed flag,
        /// removes the hook and disposes the move timer.
        /// </summary>
        private void StopCalculatePosition()
        {
            _behaviorThatResponsibleForScrubbing = null;
            IsListening = false;
            _isMousePressed = false;
            _mouseHook.Unhook();

            _calculateNewIndexToken?.Dispose();
            _calculateNewIndexToken = null;
        }

        /// <summary>
        /// Pointer position relative to the element at the moment the button went down. Drag
        /// distance is measured from this point.
        /// </summary>
        private Point? _positionOnClickDown;

        private void MouseLeftButtonDownHandler(object sender, MouseButtonEventArgs e)
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            if (AssociatedObject == null)
            {
                return;
            }

            if (NeedToListenToChanges() == false)
            {
                return;
            }

            // A press claims ownership outright and sets the pressed flag before hooking, so the
            // hook callback already sees a drag in progress.
            _behaviorThatResponsibleForScrubbing = this;
            IsListening = true;
            _isMousePressed = true;

            _positionOnClickDown = e.GetPosition(AssociatedObject);

            _mouseHook.Hook();
        }

        private WIN32POINT _lastPoint;
        private bool _isMousePressed = false;

        private void MouseHookCallback(object sender, Services.EventArgs.HookProcArgs hookProcArgs)
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            // A hook message that arrives with no drag in progress clears everything, including
            // the hook itself.
            if (!_isMousePressed)
            {
                StopCalculatePosition();
                return;
            }

            try
            {
                // Code 0 is HC_ACTION. Messages with any other code are ignored.
                if (hookProcArgs.Code == 0)
                {
                    var mouseHookStruct = (WIN32MOUSEHOOKSTRUCT)Marshal.PtrToStructure(hookProcArgs.LParam, typeof(WIN32MOUSEHOOKSTRUCT));

                    // The timer is created once per drag, only while no token exists and only on a
                    // move to a point other than _lastPoint. After that, moves are not needed
                    // because each timer tick reads the pointer position itself.
                    if (_calculateNewIndexToken == null && (int)hookProcArgs.WParam == WmMouseMove)
                    {
                        if (_lastPoint.Equals(mouseHookStruct.pt) == false)
                        {
                            // Ticks every 200 ms, is sampled down to one value per 400 ms, and is
                            // delivered on the dispatcher so OnMouseMove can read WPF state.
                            // Holding the pointer still away from the press point therefore keeps
                            // stepping the index about every 400 ms.
                            _calculateNewIndexToken = Observable.Interval(TimeSpan.FromMilliseconds(200))
                                .Sample(TimeSpan.FromMilliseconds(400))
                                .ObserveOnDispatcher()
                                .Subscribe(_ =>
                                {
                                    OnMouseMove();
                                });
                        }
                    }
                    else if ((int)hookProcArgs.WParam == WmLeftButtonUp)
                    {
                        OnMouseButtonUp();
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed here, so it does not leave the hook
                // callback.
                ErrorNotificationLogger.LogException(ex);
            }
        }

        private void OnMouseButtonUp()
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            StopCalculatePosition();
        }

        private void AssociatedObjectOnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            // A wheel turn during a drag is ignored and is not marked handled.
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                return;
            }

            // Divides by 30 with integer division and flips the sign. One notch of +120 gives -4,
            // which EaseDelta turns into -1, and a notch of -120 gives +1. Any delta smaller than
            // 30 in size becomes 0 and changes nothing.
            var delta = CalculateDelta(e.Delta / 30 * -1, MaxDistanceInPixels);
            if (delta.HasValue && delta.Value != 0)
            {
                UpdateIndex(delta.Value);
            }

            // Marked handled even when no step was applied, which stops the routed event from
            // reaching ancestor elements.
            e.Handled = true;
        }

        private void OnMouseMove()
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            if (NeedToListenToChanges() == false)
            {
                return;
            }

            // The live button state is checked on every tick as well, so a release that the hook
            // did not report still ends the drag.
            if (IsEnabled == false || Mouse.LeftButton == MouseButtonState.Released || _isMousePressed == false)
            {
                StopCalculatePosition();
                return;
            }

            // Only the vertical part is used: dragging below the press point gives positive steps
            // and dragging above it gives negative ones.
            var diff = Mouse.GetPosition(AssociatedObject) - _positionOnClickDown.Value;

            var delta = CalculateDelta((int)diff.Y, MaxDistanceInPixels);
            if (delta.HasValue && delta.Value != 0)
            {
                UpdateIndex(delta.Value);
            }
        }

        private static int? CalculateDelta(int deltaIxPixels, double maxDistanceInPixels)
        {
            return EaseDelta(deltaIxPixels, maxDistanceInPixels);
        }

        /// <summary>
        /// Eases a pixel distance into an index step and keeps its sign. A distance under 25 gives
        /// 1, 25 to 64 gives 3, and 65 or more gives 2^(distance-65) + 3. For example 10 px gives
        /// 1, 40 px gives 3, 70 px gives 2^5 + 3 = 35, and -70 px gives -35. Zero returns 0.
        /// </summary>
        private static int EaseDelta(int deltaIxPixels, double maxDistanceInPixels)
        {
            var signOfInput = Math.Sign(deltaIxPixels);

            if (signOfInput == 0)
            {
                return 0;
            }

            var absDeltaIxPixels = Math.Abs(deltaIxPixels);

            var absoluteDelta = 0;

            if (absDeltaIxPixels < 25)
            {
                absoluteDelta = 1;
            }
            else if (absDeltaIxPixels < 25 + 40)
            {
                absoluteDelta = 3;
            }
            else
            {
                var range = absDeltaIxPixels - 25 - 40;
                // Math.Min caps the power at 32767 before the int cast, so the result is at most
                // 32770. From 80 px upward, 2^15 = 32768 already exceeds the cap.
                absoluteDelta = (int)Math.Min(Math.Pow(2, range), short.MaxValue) + 3;
            }

            if (signOfInput < 0)
            {
                absoluteDelta = -1 * absoluteDelta;
            }


            return absoluteDelta;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.MouseLeftButtonDown -= MouseLeftButtonDownHandler;
            AssociatedObject.MouseEnter -= AssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObjectMouseLeave;
            AssociatedObject.MouseWheel -= AssociatedObjectOnMouseWheel;
            _mouseHook.OnHookCallback -= MouseHookCallback;

            base.OnDetaching();
        }

        /// <summary>
        /// Returns null when the property callback fires for some other DependencyObject, and the
        /// ?. in the callers then skips the call.
        /// </summary>
        private static ScrubbingBehavior ConvertToBehavior(DependencyObject dependencyObject)
        {
            return dependencyObject as ScrubbingBehavior;
        }

        public void Dispose()
        {
            if (DisposedOrDisposing)
            {
                return;
            }

            // While the flag is set, DisposedOrDisposing is true, so handlers triggered during
            // teardown return early and a second Dispose call returns at once.
            _disposing = true;

            try
            {
                DisposeInternal();
            }
            finally
            {
                // Runs even if DisposeInternal throws, so the instance still ends up marked as
                // disposed.
                _disposing = false;
                _disposed = true;
            }
        }

        /// <summary>
        /// Subclasses override this to add their own cleanup and then call base. The owner slot is
        /// cleared only if this instance holds it, so disposing one behavior does not end another's
        /// drag.
        /// </summary>
        protected virtual void DisposeInternal()
        {
            _mouseHook.Unhook();
            _calculateNewIndexToken?.Dispose();
            _calculateNewIndexToken = null;
            _isMousePressed = false;
            if (_behaviorThatResponsibleForScrubbing == this)
            {
                _behaviorThatResponsibleForScrubbing = null;
            }

            AssociatedObject.MouseLeftButtonDown -= MouseLeftButtonDownHandler;
            AssociatedObject.MouseEnter -= AssociatedObjectMouseEnter;
            AssociatedObject.MouseLeave -= AssociatedObjectMouseLeave;
            AssociatedObject.MouseWheel -= AssociatedObjectOnMouseWheel;
            _mouseHook.OnHookCallback -= MouseHookCallback;

            _keyNavigationObserver.OnKeyUp -= KeyNavigationObserverOnKeyUp;
        }
    }
}
