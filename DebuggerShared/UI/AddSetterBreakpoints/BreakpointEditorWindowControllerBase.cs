/*
 * Drives one modeless breakpoint editor window per controller. OpenEditor raises EditorOpening,
 * then ShowEditorWindow either refreshes the window that is already open or creates, positions and
 * shows a new one, and then EditorOpened is raised. The window, the open flag and the breakpoint
 * being edited are shared state, and CurrentlyEditedBreakpoint reports a value only while the open
 * flag is set. Moving or resizing the window raises EditorChanged with the window's geometry, and
 * the Closing handler clears the flag, raises EditorClosed and drops the window. Manager
 * deletions, location changes of the edited breakpoint, and debugger context or mode changes all
 * call CloseEditor.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.DataTip_replacement;
using Microsoft.VisualStudio.TextManager.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    /// <summary>
    /// TViewModel is the type CreateWindow resolves as the window's DataContext and the type
    /// UpdateViewedBreakpoint looks for there. TBreakpointInfo is the breakpoint type this
    /// controller holds and reports in its events.
    /// </summary>
    public abstract class BreakpointEditorWindowControllerBase<TBreakpointInfo, TViewModel>
       where TBreakpointInfo : BreakpointInfoBase
       where TViewModel : BreakpointViewModelBase<TBreakpointInfo>
    {
        /// <summary>
        /// Every event starts with an empty handler, so raising one never needs a null check, even
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler<BreakpointEditorOpeningEventArgs<TBreakpointInfo>> EditorOpening = (a,b) => {};

        public event EventHandler<EventArgs> EditorOpened = (a, b) => { };

        public event EventHandler<BreakpointEditorChangedEventArgs<TBreakpointInfo>> EditorChanged = (a,b) => {};

        public event EventHandler<BreakpointEditorChangedEventArgs<TBreakpointInfo>> EditorClosed =(a,b) =>{};

        public event EventHandler<CurrentEditedBreakpointChangedEventArgs<TBreakpointInfo>>
            CurrentlyEditedBreakpointChanged = (a,b) => {};

        private readonly BreakpointsManagerBase<TBreakpointInfo> _manager;
        private readonly BreakpointOnPropertyHelper _helper;

        /// <summary>
        /// Holds the breakpoint shown in the window. It is kept after closing so EditorClosed and
        /// OnEditorChanged can report it, but the CurrentlyEditedBreakpoint property hides it while
        /// the window is closed.
        /// </summary>
        private TBreakpointInfo _currentlyEditedBreakpoint;

        /// <summary>
        /// This is null before the first show and is set back to null in the Closing handler.
        /// </summary>
        private SolvaVexModelessWindow _editorWindow;
        /// <summary>
        /// Becomes true only after Show returns, and becomes false in the Closing handler.
        /// </summary>
        private bool _isWindowOpen;

        /// <summary>
        /// Called only when no window is open. The result is assigned to _editorWindow before
        /// UpdateViewedBreakpoint runs.
        /// </summary>
        protected abstract SolvaVexModelessWindow CreateEditorWindow(TBreakpointInfo info);

        public
        BreakpointEditorWindowControllerBase(BreakpointsManagerBase<TBreakpointInfo> manager,
                                             BreakpointOnPropertyHelper helper)
        {
            _manager = manager;
            _helper = helper;

            _manager = manager;
            // Every breakpoint deletion calls CloseEditor, whichever breakpoint was deleted.
            // Location changes call it only for the breakpoint being edited.
            _manager.Deleted += ManagerOnDeleted;
            _manager.LocationChanged += ManagerOnLocationChanged;

            // These are static Visual Studio events, and any debugger context or mode change calls
            // CloseEditor.
            VisualStudioEvents.DebuggerContextChanged += VisualStudioEventsOnDebuggerContextChanged;
            VisualStudioEvents.DebuggerModeChanged += VisualStudioEventsOnDebuggerModeChanged;
        }

        /// <summary>
        /// In debug builds, checks that a window object exists whenever the open flag is set.
        /// </summary>
        public void CloseEditor()
        {
            if (_isWindowOpen)
            {
                Debug.Assert(_editorWindow != null);
            }
        }
        /// <summary>
        /// IsNewlyCreated is recorded on every call, so the view model can read it later; for
        /// example, cancelling deletes a breakpoint that was created just for this edit.
        /// </summary>
        public void OpenEditor(TBreakpointInfo info, bool isNewlyCreated)
        {
            IsNewlyCreated = isNewlyCreated;
            if (info == null)
                throw new ArgumentNullException("info");

            // Runs before EditorOpening. When a window is already open, ShowEditorWindow refreshes
            // that window instead of creating a second one.
            CloseEditor();

            EditorOpening(this, new BreakpointEditorOpeningEventArgs<TBreakpointInfo>(info));

            ShowEditorWindow(info);

            EditorOpened(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the live window, so a window must exist; _editorWindow is null before the first
        /// open and after Closing. This uses Width and Height, whereas EditorChanged reports
        /// ActualHeight and ActualWidth.
        /// </summary>
        public System.Windows.Rect GetWindowRect()
        {            
            return new Rect(this._editorWindow.Left, this._editorWindow.Top, this._editorWindow.Width, this._editorWindow.Height);
        }


        /// <summary>
        /// ConditionalBreakpointEditorViewModel.OnCancel deletes the edited breakpoint when this is
        /// true.
        /// </summary>
        public bool IsNewlyCreated
        {
            get; protected set;
        }

        public void DeleteBreakpoint(TBreakpointInfo info)
        {
            Manager.DeleteBreakpoint(info);
        }

        /// <summary>
        /// Yields null while no window is open, even though the field still holds the last
        /// breakpoint. Assigning while the window is closed stores default instead of the value.
        /// Callers treat null as meaning nothing is being edited.
        /// </summary>
        public TBreakpointInfo CurrentlyEditedBreakpoint
        {
            get { return _isWindowOpen ? _currentlyEditedBreakpoint : default(TBreakpointInfo); }

            set { _currentlyEditedBreakpoint = _isWindowOpen ? value : default(TBreakpointInfo); }
        }

        public bool IsEditorOpen
        {
            get { return _isWindowOpen; }
        }

        /// <summary>
        /// The value is stored through the property, so nothing is kept if the window is closed.
        /// The event still carries info itself, and the conditional view model listens to it.
        /// </summary>
        protected void SetCurrentlyEditedBreakpoint(TBreakpointInfo info)
        {
            if (info == null)
                throw new ArgumentNullException("info");

            CurrentlyEditedBreakpoint = info;

            CurrentlyEditedBreakpointChanged(this, new CurrentEditedBreakpointChangedEventArgs<TBreakpointInfo>(info));
        }

        /// <summary>
        /// When a window is already open, ShouldUpdateViewedBreakpoint decides whether to refresh
        /// it. If it returns false, the call changes nothing and raises no event.
        /// </summary>
        protected void ShowEditorWindow(TBreakpointInfo info)
        {
            if (_isWindowOpen)
            {
                if (ShouldUpdateViewedBreakpoint(info))
                {
                    // The view model is refreshed first, then the field changes, so EditorChanged
                    // reports the new breakpoint together with the window's current geometry.
                    UpdateViewedBreakpoint(info);
                    _currentlyEditedBreakpoint = info;

                    OnEditorChanged();

                    _editorWindow.Focus();
                }

                return;
            }

            // Must be assigned before UpdateViewedBreakpoint runs, because that method reads
            // EditorWindow and throws InvalidOperationException when it is null.
            _editorWindow = CreateEditorWindow(info);
            _currentlyEditedBreakpoint = info;

            UpdateViewedBreakpoint(info);

            IVsTextView activeCodeView = VisualStudioServices.VsTextManager.GetActiveCodeView();
            // Position is set before Show. The window keeps its own default position when there is
            // no active code view or the view shows another file.
            SetEditorWindowPosition(info, activeCodeView);

            // Calling to close datatip whenever we call to openEditor
            VisualStudioServices.ComponentModel.GetService<DataTipProviderFactory>()
                                .GetDataTipProvider()
                                .CloseDataTipIfOpen();
            // Configure
            _editorWindow.Loaded += EditorWindowLoaded;
            // The Loaded handler removes itself; these three handlers are removed in
            // EditorWindowClosing. Each open creates a new window, so these subscriptions belong
            // to that window alone.
            _editorWindow.Closing += EditorWindowClosing;
            _editorWindow.LocationChanged += EditorLocationChanged;
            _editorWindow.SizeChanged += EditorSizeChanged;


            // Show editor
            _editorWindow.Show();
            // Set only after Show returns; until then CurrentlyEditedBreakpoint still reads as
            // null.
            _isWindowOpen = true;
        }

        /// <summary>
        /// Places the window under the breakpoint's line, but only when that line's file is the one
        /// in the active code view. Example: if the line converts to the WPF point (300, 500), the
        /// window gets Left 300 and Top 575.
        /// </summary>
        private void SetEditorWindowPosition(TBreakpointInfo info, IVsTextView activeCodeView)
        {
            if (activeCodeView != null
                && info.ActualLocation != null
                && IsActiveWindowContainBreakPointSourceCode(info, activeCodeView))
            {
                int left, top;
                DebuggerPosition debugPosition = new DebuggerPosition(info.ActualLocation.Location.Line, 3);
                Point screenPoint = activeCodeView.GetScreenPointFromLineColumn1Based(debugPosition);

                WpfUtils.ConvertFromPhysicalToWpfCoordinate(screenPoint.X, screenPoint.Y, out left, out top);
                _editorWindow.Top = top + 75;
                _editorWindow.Left = left;
            }
        }

        private static bool IsActiveWindowContainBreakPointSourceCode(TBreakpointInfo info, IVsTextView activeCodeView)
        {
            return activeCodeView.GetFullPath().IsSameFileName(info.ActualLocation.FilePath);
        }

        protected BreakpointsManagerBase<TBreakpointInfo> Manager
        {
            get { return _manager; }
        }

        protected BreakpointOnPropertyHelper Helper
        {
            get { return _helper; }
        }

        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Requires time to complete")]
        protected SolvaVexModelessWindow EditorWindow
        {
            get { return _editorWindow; }
        }

        /// <summary>
        /// Downcasts Manager and throws InvalidOperationException when the injected manager is not
        /// a BreakpointsManager. Derived controllers reach AddOrUpdateBreakpoint and related calls
        /// through this property.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1024:UsePropertiesWhereAppropriate", Justification = "Requires time to complete")]
        protected BreakpointsManager BreakpointsManager
        {
            get
            {
                BreakpointsManager result = Manager as BreakpointsManager;

                if (result == null)
                {
                    throw new InvalidOperationException("Unable to retrieve the breakpoints manager!");
                }

                return result;
            }
            
        }

        private void ManagerOnDeleted(object sender, BreakpointDeletedEventArgs<TBreakpointInfo> breakpointDeletedEventArgs)
        {
            CloseEditor();
        }

        private void ManagerOnLocationChanged(object sender, BreakpointLocationChangedEventArgs args)
        {
            // Only the breakpoint being edited matters, matched by Identifier. When the window is
            // closed, CurrentlyEditedBreakpoint is null and nothing happens.
            if ((CurrentlyEditedBreakpoint != null) && (CurrentlyEditedBreakpoint.Identifier == args.Identifier))
            {
                CloseEditor();
            }
        }

        private void VisualStudioEventsOnDebuggerContextChanged(object sender, EventArgs eventArgs)
        {
            CloseEditor();
        }

        private void VisualStudioEventsOnDebuggerModeChanged(object sender, Services.EventArgs.DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            CloseEditor();
        }

        private void EditorWindowLoaded(object sender, RoutedEventArgs e)
        {


            // Runs once per window: it clamps the window to the screen, passing 150 to
            // ConstraintWindowByScreenBoundaries, and then unsubscribes itself.
            if (sender is Window window)
            {
                WpfUtils.ConstraintWindowByScreenBoundaries(window, 150);


                window.Loaded -= EditorWindowLoaded;
            }
        }

        /// <summary>
        /// The open flag is cleared before EditorClosed is raised, so handlers that read
        /// CurrentlyEditedBreakpoint get null. The breakpoint comes from the event args instead,
        /// with all four geometry values set to 0. Exceptions are logged without UI, and the
        /// finally block drops the window reference.
        /// </summary>
        private void EditorWindowClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                Window window = sender as Window;
                if (window == null)
                {
                    return;
                }

                window.Closing -= EditorWindowClosing;
                window.LocationChanged -= EditorLocationChanged;
                window.SizeChanged -= EditorSizeChanged;

                _isWindowOpen = false;

                
                // The sender is still _editorWindow here, because the field is cleared only in
                // finally.
                EditorClosed(_editorWindow, new BreakpointEditorChangedEventArgs<TBreakpointInfo>(0, 0, 0, 0, _currentlyEditedBreakpoint));

            }
            catch (Exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Setter Breakpoint Window Is Failed");
            }
            finally
            {
                _editorWindow = null;
            }
        }

        /// <summary>
        /// Resizes and moves both lead to OnEditorChanged. Exceptions are logged and not rethrown.
        /// </summary>
        private void EditorSizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                OnEditorChanged();
            }
            catch (Exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Breakpoint Window Is Failed");
            }
        }

        private void EditorLocationChanged(object sender, EventArgs e)
        {
            try
            {
                OnEditorChanged();
            }
            catch (Exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Breakpoint Window Is Failed");
            }
        }

        /// <summary>
        /// Reads Top, Left, ActualHeight and ActualWidth from the live window, so _editorWindow
        /// must be non-null. The breakpoint is taken from the field, bypassing the open-flag check
        /// in the property.
        /// </summary>
        private void OnEditorChanged()
        {
            BreakpointEditorChangedEventArgs<TBreakpointInfo> args = new BreakpointEditorChangedEventArgs<TBreakpointInfo>(_editorWindow.Top,
                                                                                                                          _editorWindow.Left,
                                                                                                                          _editorWindow.ActualHeight,
                                                                                                                          _editorWindow.ActualWidth,
                                                                                                                          _currentlyEditedBreakpoint);
            EditorChanged(_editorWindow, args);
        }

        /// <summary>
        /// Resolves a TViewModel from the locator, makes it the DataContext of a new T, and passes
        /// both to CloseHandler.Create. The window is returned without being shown.
        /// </summary>
        protected static T CreateWindow<T>() where T : SolvaVexModelessWindow, new()
        {
            TViewModel viewModel = DebuggerShared.Package.VisualizerShared.ViewModelLocator.ResolveViewModel<TViewModel>();
            T window = new T { DataContext = viewModel };

            CloseHandler.Create(window, viewModel);

            return window;
        }

        /// <summary>
        /// Hook for derived controllers. Returning false turns a repeated open of an editor already
        /// on screen into a no-op.
        /// </summary>
        protected virtual bool ShouldUpdateViewedBreakpoint(TBreakpointInfo info)
        {
            return true;
        }

        /// <summary>
        /// Pushes info into the window's view model. Throws when no window exists, and does nothing
        /// when the DataContext is not a TViewModel.
        /// </summary>
        protected virtual void UpdateViewedBreakpoint(TBreakpointInfo info)
        {
            FrameworkElement frameworkElement = EditorWindow;

            if (frameworkElement == null)
            {
                throw new InvalidOperationException("Unable to retrieve the editor window");
            }

            TViewModel viewModel = frameworkElement.DataContext as TViewModel;

            if (viewModel != null)
            {
                viewModel.UpdateViewedBreakpoint(info);
            }
        }
    }
}
