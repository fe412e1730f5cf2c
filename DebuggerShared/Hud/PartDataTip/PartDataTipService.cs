using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using DebuggerShared.Discoverability;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using System.Threading.Tasks;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common.UI;
using SolvaVex.Infrastructure.Common.Extensions;
using SolvaVex.Infrastructure.Common.UI.Utils;
using SolvaVex.Infrastructure.Common.Services;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Themes;

namespace DebuggerShared.Hud.PartDataTip
{
    /// <summary>
    /// Manages PartDataTip window.
    /// </summary>
    public static class PartDataTipService
    {
        #region Private static fields

        /// <summary>
        /// Discoverability window property member.
        /// </summary>
        static DiscoverabilityWindow            _linqDiscoverabilityWindow;
       
        /// <summary>
        /// True if register to fluentPart deactivate event
        /// </summary>
        static bool                             _registeredToFluentPartDeactivateEvent         = false;

        /// <summary>
        /// _fluentPartState will be lazy loaded the first time it is accessed.
        /// </summary>
        static readonly Lazy<IFluentPartState>  _fluentPartState                               = new Lazy<IFluentPartState>(() => VisualStudioServices.ComponentModel.GetService<IFluentPartState>());

        /// <summary>
        /// IQueryable partial results window property member.
        /// </summary>
        static DiscoverabilityWindow            _iqueryablePartialResultsWindow;

        #endregion

        /// <summary>
        /// Data tip window that SolvaVex manages. Null if no data tip is active and visible.
        /// </summary>
        public static PartDataTipWindow Window { get; private set; }

        /// <summary>
        /// Whether showing the DataTip should be avoided.
        /// </summary>
        public static bool AvoidShowingDataTip      { get; set; }

        /// <summary>
        /// Static ctor.
        /// </summary>
        static PartDataTipService()
        {
            // Registers once and for all on keyDown and keyUp events
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.KeyUpEvent, new KeyEventHandler(KeyUpHandler), true);
            EventManager.RegisterClassHandler(typeof(Window), Keyboard.KeyDownEvent, new KeyEventHandler(KeyDownHandler), true);
        }

        /// <summary>
        /// Fires when any keyEvent fires
        /// </summary>
        static void KeyDownHandler(object sender, KeyEventArgs e)
        {
            try
            {
                if (Window == null || IsFocusedElementEditable)
                {
                    return;
                }

                // Key pressed - only handling CTRL
                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    Window.ReduceOpacity();

                    // make sure the window do not get any mouse events and does not steal any focus.
                    Window.IsWindowEnabled = false;

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Finds if the focused element inside the window is editable (textbox) or SolvaVex editor.
        /// </summary>
        static bool IsFocusedElementEditable
        {
            get
            {
                try
                {
                    if (Window.Dispatcher != null && !Window.Dispatcher.CheckAccess())
                    {
                        // This operation is being one on another thread, so the focused element will always be at the main window
                        return true;
                    }

                    // Find focused element
                    var focusedElement = FocusManager.GetFocusedElement(Window);

                    // Find TextBox
                    if (focusedElement is TextBox || focusedElement.TryFindTopParent<TextBox>() != null)
                    {
                        return true;
                    }

                    // Find editor
                    if (focusedElement.TryFindTopParent<UI.CodeEditor.Editor>() != null)
                    {
                        return true;
                    }

                    return false;
                }
                catch(Exception ex)
                {
                    ErrorNotificationLogger.LogException(ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// Fires when any keyup event fires (any key)
        /// </summary>
        static void KeyUpHandler(object sender, KeyEventArgs e)
        {
            try
            {
                if (Window == null)
                {
                    return;
                }

                // Key released - only handles CTRL
                if (e.Key == Key.RightCtrl || e.Key == Key.LeftCtrl)
                {
                    Window.SetOriginalLevelOpacity();

                    // Allow to interact with window
                    Window.IsWindowEnabled = true;

                    e.Handled = true;
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Determines whether reopen data tip.
        /// </summary>
        static bool ShouldReopenDataTip()
        {
            if (AvoidShowingDataTip)
            {
                return false;
            }

            return Window == null || !Window.IsLoaded || Window.IsEligibleToBeClosedOnMouse();
        }

        /// <summary>
        /// Register window to be spotted at window loaded.
        /// </summary>
        /// <param name="window">The window.</param>
        static void AddMovePositionHandler(DiscoverabilityWindow window)
        {
            // Register to window load event, that will take place at the last layout position
            RoutedEventHandler applyPositionCallback = null;
            applyPositionCallback = (s, e) => 
            {
                MovePositionNearDataTip(window);
                window.Loaded -= applyPositionCallback;
            };
            window.Loaded += applyPositionCallback;
        }

        /// <summary>
        /// Closes current data tip if its open
        /// </summary>
        public static void CloseDataTipIfOpen()
        {
            if (Window != null)
            {
                if (Window.IsLoaded)
                {
                    Window.Close();
                    AvoidShowingDataTip = false;
                }

                Window = null;
            }
        }

        /// <summary>
        /// Tries to show the data tip. returns false if its already shown.
        /// </summary>
        /// <typeparam name="T">Type of the window to be shown</typeparam>
        /// <param name="viewModel">The view model.</param>
        /// <param name="auraSize">Size of the aura.</param>
        /// <param name="windowPositionInNativeCoordinates">The window position in native coordinates.</param>
        /// <param name="allowClosing">delegate to determine if data tip might close</param>
        /// <param name="handleKeyPressed">delegate to handle the behavior of key press</param>
        /// <param name="onClosed">Action to invoke on window close</param>
        /// <param name="themingManager">The theming manager.</param>
        /// <returns>True is the data tip was shown. False if its already shown or that should not be reopened</returns>
        public static bool TryShowDataTip<T>(ObservableObject viewModel, int auraSize, Point windowPositionInNativeCoordinates, Func<bool> allowClosing, Func<Key, bool> handleKeyPressed, Action onClosed, IThemingManager themingManager)
            where T : PartDataTipWindow, new()
        {
            if (!ShouldReopenDataTip())
            {
                return false;
            }

            // Close previous window
            CloseDataTipIfOpen();

            Logger.SolvaVex.InfoFormat("About to show data tip. Mouse position X: {0} Y: {1}", windowPositionInNativeCoordinates.X, windowPositionInNativeCoordinates.Y);

            // Convert mouse position to WPF coordinates
            var mousePositionNoSizeAdjustment = WpfUtils.ConvertFromPhysicalToWpfCoordinate(windowPositionInNativeCoordinates);

            // Show new window
            try
            {
                var win = new T
                {
                    // Initial position - slightly below the mouse
                    Top = mousePositionNoSizeAdjustment.Y,
                    Left = mousePositionNoSizeAdjustment.X,

                    // Allow external party to determine if it's OK for the window to close
                    CallerAllowsClosing = allowClosing,

                    // Communicate the expected data tip size
                    AuraSize = auraSize,

                    // Closure of window by key press delegation
                    HandleKeyPressed = handleKeyPressed
                };

                Window = win;
                Window.Closed += (sender, args) => onClosed();
                Window.Closed += (sender, args) => Window = null;

                // Bind the datacontext
                Window.DataContext = viewModel;

                Window.Show();
                ShowLinqDiscoverabilityWindow(themingManager);
            }
            catch (Exception)
            {
                CloseDataTipIfOpen();
                throw;
            }

            if (Window.IsErrorOccured)
            {
                CloseDataTipIfOpen();

                throw new ApplicationException("Failed to show data tip window");
            }

            return true;
        }

        /// <summary>
        /// Moves the position near data tip.
        /// </summary>
        /// <param name="window">The window.</param>
        private static void MovePositionNearDataTip(DiscoverabilityWindow window)
        {
            if (window == null || !window.IsLoaded)
            {
                return;
            }

            if (Window == null || !Window.IsLoaded)
            {
                return;
            }

            window.PositionWindowRelativeToOtherWindow(Window);
        }

        /// <summary>
        /// Shows the linq discoverability window.
        /// </summary>
        /// <param name="themingManager">The theming manager.</param>
        private static async void ShowLinqDiscoverabilityWindow(IThemingManager themingManager)
        {
            if (!ShouldLinqDiscoverabilityWindowBeShown())
            {
                return;
            }

            // Delay createing discoverability window, when user will see it, it will be from the correct position.
            await Task.Delay(500);

            if (Window == null || !Window.IsLoaded || !ShouldLinqDiscoverabilityWindowBeShown())
            {
                return;
            }

            RegisterToFluentPartDeactivateEventForClosingWindow();

            _linqDiscoverabilityWindow = new DiscoverabilityWindow();

            AddMovePositionHandler(_linqDiscoverabilityWindow);

            var discoverabilityLinqVm = new LinqDataTipDiscoverabilityViewModel(CloseLinqDiscoverabilityWindow, themingManager);
            _linqDiscoverabilityWindow.DataContext = discoverabilityLinqVm;

            _linqDiscoverabilityWindow.Show();
        }

        /// <summary>
        /// Shows the iqueryable partial results window.
        /// </summary>
        public static void ShowIQueryablePartialResultsWindow()
        {
            if (_iqueryablePartialResultsWindow != null && _iqueryablePartialResultsWindow.IsLoaded)
            {
                return;
            }

            if (IsShouldNotShowAgainPartialResultsWindow())
            {
                return;
            }

            CloseLinqDiscoverabilityWindow();

            _iqueryablePartialResultsWindow = new DiscoverabilityWindow();

            var discoverabilityLinqVm = new IQueryablePartialResultsViewModel(CloseIQueryablePartialResultsWindow);
            _iqueryablePartialResultsWindow.DataContext = discoverabilityLinqVm;

            AddMovePositionHandler(_iqueryablePartialResultsWindow);
            RegisterToFluentPartDeactivateEventForClosingWindow();

            _iqueryablePartialResultsWindow.Show();
        }

        /// <summary>
        /// Determines whether [is should linq discoverability window be shown].
        /// </summary>
        private static bool ShouldLinqDiscoverabilityWindowBeShown()
        {
            if (_linqDiscoverabilityWindow != null && _linqDiscoverabilityWindow.IsLoaded)
            {
                return false;
            }

            if (IsShouldNotShowAgainDiscoverabilityWindow())
            {
                return false;
            }

            if (_iqueryablePartialResultsWindow != null && _iqueryablePartialResultsWindow.IsLoaded)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Closes the linq discoverability window.
        /// </summary>
        private static void CloseLinqDiscoverabilityWindow()
        {
            if (_linqDiscoverabilityWindow != null && _linqDiscoverabilityWindow.IsLoaded)
            {
                var discoverabilityVM = _linqDiscoverabilityWindow.DataContext as DiscoverabilityViewModelBase;

                _linqDiscoverabilityWindow.Close();
                discoverabilityVM.SaveShouldNotShowAgain();
            }
        }

        /// <summary>
        /// Closes the iqueryable partial results window.
        /// </summary>
        private static void CloseIQueryablePartialResultsWindow()
        {
            if (_iqueryablePartialResultsWindow != null && _iqueryablePartialResultsWindow.IsLoaded)
            {
                var discoverabilityVM = _iqueryablePartialResultsWindow.DataContext as DiscoverabilityViewModelBase;

                _iqueryablePartialResultsWindow.Close();
                discoverabilityVM.SaveShouldNotShowAgain();
            }
        }

        /// <summary>
        /// Registers to fluent part deactivate event for closing window.
        /// </summary>
        private static void RegisterToFluentPartDeactivateEventForClosingWindow()
        {
            // make sure we register just one time
            if (_registeredToFluentPartDeactivateEvent)
            {
                return;
            }

            if (_fluentPartState == null)
            {
                return;
            }

            _fluentPartState.Value.ActiveStateChanged += (s, e) =>
            {
                if (!_fluentPartState.Value.Active)
                {
                    //we close the window also on deactivation of fluent part
                    CloseLinqDiscoverabilityWindow();
                    CloseIQueryablePartialResultsWindow();
                }
            };

            _registeredToFluentPartDeactivateEvent = true;
        }

        /// <summary>
        /// Determines whether is should not show again discoverability window.
        /// </summary>
        private static bool IsShouldNotShowAgainDiscoverabilityWindow()
        {
            bool isShouldNotShowAgain = false;

            ElviRioSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary.TryGetValue(LinqDataTipDiscoverabilityViewModel.ViewName, out isShouldNotShowAgain);

            return isShouldNotShowAgain;
        }

        /// <summary>
        /// Determines whether is should not show again partial results window.
        /// </summary>
        private static bool IsShouldNotShowAgainPartialResultsWindow()
        {
            bool isShouldNotShowAgain = false;

            ElviRioSettings.Default.DiscoverabilityWindowShouldNotShowAgainDictionary.TryGetValue(IQueryablePartialResultsViewModel.ViewName, out isShouldNotShowAgain);

            return isShouldNotShowAgain;
        }
    }
}
