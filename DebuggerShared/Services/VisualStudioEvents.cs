/*
 * Forwards notifications from the IDE's shell, solution, running document table, window,
 * breakpoint, caret and debugger sources to one set of public static events that the rest of the
 * add-in subscribes to. StartListeningToEvents builds the private dispatchers, and each one
 * registers with its source in its constructor and keeps the cookie or reference that its Dispose
 * needs to unregister. The caret dispatcher is instead created by the editor through MEF for each
 * document text view. Every callback wraps its data in an event args object and raises it through
 * RaiseEventSafely. Failures are caught and logged, and S_OK is still returned to the caller. A
 * per-command cache hands out shared command subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio;
using VisualStudioServices = DebuggerShared.Services.VisualStudioServices;
using Microsoft.VisualStudio.Debugger.Interop;
using Microsoft.VisualStudio.Editor;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.Text.Editor;
using Microsoft.VisualStudio.TextManager.Interop;

using DebuggerShared.ContextActions;
using DebuggerShared.Helpers.Exceptions;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Services.Events;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using EnvDTE;
using DebuggerShared.Extension_Methods;
using Microsoft.VisualStudio.Utilities;

using IBreakpointManager = DebuggerShared.Services.Debugger.IBreakpointManager;
using IBreakpointEvents = DebuggerShared.Services.Debugger.IBreakpointEvents;

namespace DebuggerShared.Services
{
    /// <summary>
    /// This class dispatches visual studio events to all the other components
    /// </summary>
    public static partial class VisualStudioEvents
    {
        #region private fields

        /// <summary>
        /// Cache of command subscriptions. Lookups depend on VsCommandIdentifier's equality and
        /// hashing, so identifiers that compare equal share one subscription object for the life of
        /// the process.
        /// </summary>
        private static readonly Dictionary<VsCommandIdentifier, CommandEventsSubscription> _commandEventSubscriptions = new Dictionary<VsCommandIdentifier, CommandEventsSubscription>();
        /// <summary>
        /// Holds the dispatchers so they stay reachable and can later be disposed to unregister. It
        /// is null until StartListeningToEvents runs.
        /// </summary>
        private static List<IDisposable> _dispatchers;

        #endregion

        #region Public Methods

        /// <summary>
        /// Starts listening to Visual Studio events. Must be called before app is disposed.
        /// </summary>
        public static void StartListeningToEvents()
        {
            // Each constructor registers with its event source right away, so notifications begin
            // flowing as soon as that dispatcher is built. Calling Dispose on each entry is what
            // unregisters them again.
            _dispatchers = new List<IDisposable>
            {
                new WindowEventsDispatcher(),
                new BroadcastMessageDispatcher(),
                new DebuggerEventDispatcher(),
                new RunningDocTableEventDispatcher(),
                new BreakpointEventsDispatcher(),
                new SolutionEventsDispatcher(),
            };
        }

        /// <summary>
        /// Gets the Command Events Subscription
        /// </summary>
        /// <param name="cmd">VsCommandIdentifier instance</param>
        /// <returns>CommandEventsSubscription instanced for given command</returns>
        public static CommandEventsSubscription GetCommandEventsSubscription(VsCommandIdentifier cmd)
        {
            // Get-or-add. The first call for an identifier creates and stores a subscription, and
            // every later call returns that same instance. For example, two calls with equal
            // identifiers return the same object.
            if (!_commandEventSubscriptions.ContainsKey(cmd))
            {
                var subscription = new CommandEventsSubscription(cmd);
                _commandEventSubscriptions.Add(cmd, subscription);
            }
            return _commandEventSubscriptions[cmd];
        }


        #endregion

        #region Event Dispatchers

        private partial class WindowEventsDispatcher : IDisposable
        {
            private readonly WindowEvents _windowEvents;
            /// <summary>
            /// Wraps the window that is closing and raises WindowClosing through RaiseEventSafely,
            /// the helper used for nearly every event in this class.
            /// </summary>
            private void WindowEvents_WindowClosing(Window window) => WindowClosing.RaiseEventSafely(new WindowClosingEventArgs(window));

            /// <summary>
            /// Passes the window geometry through unchanged, in the order top, left, width, height,
            /// as the IDE supplied it.
            /// </summary>
            private static void WindowEvents_WindowMoved(Window window, int top, int left, int width, int height) => WindowMoved.RaiseEventSafely(new WindowMovedEventArgs(window, top, left, width, height));

            /// <summary>
            /// Both the window gaining focus and the one losing it are passed on together, in that
            /// order.
            /// </summary>
            private static void WindowEvents_WindowActivated(Window gotFocus, Window lostFocus)
            {
                var windowActivatedArgs = new InnerWindowActivatedArgs(gotFocus, lostFocus);
                InnerWindowActivated.RaiseEventSafely(windowActivatedArgs);
            }
        }

        /// <summary>
        /// Receives the shell's broadcast messages and turns a handful of them into focus, modal
        /// and theme events. All other messages are ignored.
        /// </summary>
        private class BroadcastMessageDispatcher : IVsBroadcastMessageEvents, IDisposable
        {
            /// <summary>
            /// Message ids that OnBroadcastMessage matches against msg. The WM_ values are the
            /// standard Win32 window message numbers.
            /// </summary>
            private const uint WM_SYSCOLORCHANGE = 0x0015;
            private const uint WM_ACTIVATEAPP = 0x001C;
            private const uint WM_THEMECHANGED = 0x031A;
            private const uint VSM_ENTERMODAL = 0x1053;
            private const uint VSM_EXITMODAL = 0x1054;

            /// <summary>
            /// Cookie returned by AdviseBroadcastMessages. Dispose needs it to unregister this
            /// sink.
            /// </summary>
            private readonly uint _shellCookie;

            public BroadcastMessageDispatcher()
            {
                // Registration happens in the constructor. The out argument can write the readonly
                // cookie field only here.
                VisualStudioServices.VsShell.AdviseBroadcastMessages(this, out _shellCookie);
            }

            /// <summary>
            /// Returns S_OK on every path, including unmatched messages and failures, so the shell
            /// never receives an error code from this sink.
            /// </summary>
            public int OnBroadcastMessage(uint msg, IntPtr wParam, IntPtr lParam)
            {
                try
                {
                    switch (msg)
                    {
                        case WM_ACTIVATEAPP:
                            // For WM_ACTIVATEAPP, wParam is nonzero when the app is being
                            // activated and zero when it is being deactivated. Only 0 and 1 are
                            // matched. For example, wParam 1 raises MainWindowGotFocus, and any
                            // other nonzero value raises nothing.
                            var isActive = (int)wParam;
                            switch (isActive)
                            {
                                case 0:
                                    MainWindowLostFocus.RaiseEventSafely();
                                    break;
                                case 1:
                                    MainWindowGotFocus.RaiseEventSafely();
                                    break;
                            }
                            break;
                        // Shell notifications that a modal dialog has opened or closed. They are
                        // forwarded without arguments.
                        case VSM_ENTERMODAL:
                            ModalWindowEnter.RaiseEventSafely();
                            break;
                        case VSM_EXITMODAL:
                            ModalWindowExit.RaiseEventSafely();
                            break;
                        // A system color change and a theme change both fall through to the single
                        // ThemeChanged event. Listeners cannot tell which of the two occurred.
                        case WM_SYSCOLORCHANGE:
                        case WM_THEMECHANGED:
                            ThemeChanged.RaiseEventSafely();
                            break;
                    }
                    return VSConstants.S_OK;
                }
                catch (Exception exception)
                {
                    // Logged without showing UI, because a broadcast handler can run at any
                    // moment. S_OK is still returned.
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
                    return VSConstants.S_OK;
                }

            }

            /// <summary>
            /// Uses the cookie from the constructor. After this call the shell stops sending
            /// broadcasts to this object.
            /// </summary>
            public void Dispose()
            {
                VisualStudioServices.VsShell.UnadviseBroadcastMessages(_shellCookie);
            }
        }

        /// <summary>
        /// Registered as the solution's event sink. Of all the callbacks, only background load
        /// completion is forwarded; every other one just returns S_OK.
        /// </summary>
        internal class SolutionEventsDispatcher : IVsSolutionLoadEvents, IVsSolutionEvents, IDisposable
        {
            private uint _pdwCookie;

            public SolutionEventsDispatcher()
            {
                // Stores the cookie that Dispose passes to UnadviseSolutionEvents.
                VisualStudioServices.VsSolution.AdviseSolutionEvents(this, out _pdwCookie);
            }

            #region (Not Used) IVsSolutionLoadEvents members
            public int OnBeforeOpenSolution(string pszSolutionFilename) => VSConstants.S_OK;

            public int OnBeforeBackgroundSolutionLoadBegins() => VSConstants.S_OK;

            /// <summary>
            /// Reports false so the solution never defers a project batch because of this sink.
            /// </summary>
            public int OnQueryBackgroundLoadProjectBatch(out bool pfShouldDelayLoadToNextIdle)
            {
                pfShouldDelayLoadToNextIdle = false;
                return VSConstants.S_OK;
            }

            public int OnBeforeLoadProjectBatch(bool fIsBackgroundIdleBatch) => VSConstants.S_OK;

            public int OnAfterLoadProjectBatch(bool fIsBackgroundIdleBatch) => VSConstants.S_OK;

            #endregion

            /// <summary>
            /// Raised once the solution's background project loading is complete. A failure is
            /// logged, and S_OK is returned either way.
            /// </summary>
            public int OnAfterBackgroundSolutionLoadComplete()
            {
                try
                {
                    AfterBackgroundSolutionLoadComplete.RaiseEventSafely();
                    return VSConstants.S_OK;
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
                    return VSConstants.S_OK;
                }
            }

            #region (Not Used) IVsSolutionEvents members
            public int OnAfterOpenProject(IVsHierarchy pHierarchy, int fAdded) => VSConstants.S_OK;

            /// <summary>
            /// Leaves pfCancel as the caller passed it in, so this sink never vetoes closing a
            /// project. OnQueryUnloadProject and OnQueryCloseSolution behave the same way.
            /// </summary>
            public int OnQueryCloseProject(IVsHierarchy pHierarchy, int fRemoving, ref int pfCancel) => VSConstants.S_OK;

            public int OnBeforeCloseProject(IVsHierarchy pHierarchy, int fRemoved) => VSConstants.S_OK;

            public int OnAfterLoadProject(IVsHierarchy pStubHierarchy, IVsHierarchy pRealHierarchy) => VSConstants.S_OK;

            public int OnQueryUnloadProject(IVsHierarchy pRealHierarchy, ref int pfCancel) => VSConstants.S_OK;

            public int OnBeforeUnloadProject(IVsHierarchy pRealHierarchy, IVsHierarchy pStubHierarchy) => VSConstants.S_OK;

            public int OnAfterOpenSolution(object pUnkReserved, int fNewSolution) => VSConstants.S_OK;

            public int OnQueryCloseSolution(object pUnkReserved, ref int pfCancel) => VSConstants.S_OK;

            public int OnBeforeCloseSolution(object pUnkReserved) => VSConstants.S_OK;

            public int OnAfterCloseSolution(object pUnkReserved) => VSConstants.S_OK;
            #endregion IVsSolutionEvents members

            /// <summary>
            /// Unregisters with the cookie saved by the constructor.
            /// </summary>
            public void Dispose()
            {
                VisualStudioServices.VsSolution.UnadviseSolutionEvents(_pdwCookie);
            }
        }

        /// <summary>
        /// Exported to MEF both as its own type and as a text view creation listener. Because of
        /// the content type and role attributes, the editor calls it only for document views whose
        /// content is code or derives from it.
        /// </summary>
        [Export]
        [Export(typeof(IWpfTextViewCreationListener))]
        [ContentType("code")]
        [TextViewRole(PredefinedTextViewRoles.Document)]
        internal class CaretEventsDispatcher : IWpfTextViewCreationListener
        {
            /// <summary>
            /// Used to map each WPF text view to its IVsTextView adapter when the caret moves.
            /// </summary>
            private readonly IVsEditorAdaptersFactoryService _adaptersFactory;
            /// <summary>
            /// Queried on every caret move. Events are dropped while it reports no last active code
            /// view.
            /// </summary>
            private readonly IVsTextManager2 _textManager;

            /// <summary>
            /// A failure here is wrapped in a critical load failure exception, logged, and
            /// rethrown. Composing this part then fails instead of leaving a half-built listener.
            /// </summary>
            [ImportingConstructor]
            public CaretEventsDispatcher(IVsEditorAdaptersFactoryService adaptersFactory)
            {
                try
                {
                    _adaptersFactory = adaptersFactory;
                    _textManager = VisualStudioServices.GetService<SVsTextManager, IVsTextManager2>();
                }
                catch (Exception ex)
                {
                    var loadFailure = new SolvaVexCriticalLoadFailureException(ex);
                    ErrorNotificationLogger.LogException(loadFailure);
                    throw loadFailure;
                }
            }


            /// <summary>
            /// Subscribes the caret handler once per created view, and the handler stays attached
            /// for as long as the view lives. A failure is only logged, so the view still opens.
            /// </summary>
            public void TextViewCreated(IWpfTextView textView)
            {
                try
                {
                    textView.Caret. PositionChanged += OnCaretPositionChanged;
                }
                catch (Exception exception)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
                }
            }

            /// <summary>
            /// Converts the editor view to its IVsTextView adapter. It returns early when there is
            /// no adapter or no active code view, so listeners always receive both views.
            /// </summary>
            private void OnCaretPositionChanged(object sender, CaretPositionChangedEventArgs e)
            {
                try
                {
                    IVsTextView textView = _adaptersFactory.GetViewAdapter(e.TextView);
                    if (textView == null || _textManager.GetLastActiveCodeView() == null) return;

                    // The reported position is the start of the current selection, read through
                    // the GetSelection and GetBeginLocation helpers.
                    var position = textView.GetSelection().GetBeginLocation();
                    // The sender is this dispatcher, not the text view. Both the adapter and the
                    // WPF view are carried in the args.
                    VisualStudioEvents.CaretPositionChanged(this, new CaretPositionEventArgs(position, textView, e.TextView));
                }
                catch (Exception ex)
                {
                    // Logged under a fixed label instead of the exception message, with no UI
                    // shown.
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("OnCaretPositionChanged", ex);
                }
            }
        }

        /// <summary>
        /// Sink for the add-in's breakpoint manager. It turns each Changed callback into a
        /// BreakpointsChanged event that carries no arguments.
        /// </summary>
        private class BreakpointEventsDispatcher : IDisposable, IBreakpointEvents
        {
            private readonly IBreakpointManager _breakpointManager;

            public BreakpointEventsDispatcher()
            {
                // The manager is read once and kept, so Dispose unregisters from the same instance
                // it registered with.
                _breakpointManager = VisualStudioServices.DebuggerInternal.BreakpointManager;
                _breakpointManager.AdviseEvents(this);
            }

            public void Dispose()
            {

                _breakpointManager.UnadviseEvents(this);
            }

            /// <summary>
            /// Carries no details about which breakpoint changed. Listeners have to query the
            /// breakpoint manager themselves.
            /// </summary>
            public int Changed()
            {
                BreakpointsChanged.RaiseEventSafely();
                return VSConstants.S_OK;
            }
        }

        private partial class DebuggerEventDispatcher : IDisposable, IDebugEventCallback2
        {
            #region private fields

            /// <summary>
            /// Holding EnvDTE event objects in fields keeps them alive. An EnvDTE event object that
            /// gets garbage collected stops delivering its handlers.
            /// </summary>
            private readonly DebuggerEvents _debuggerEvents;
            private readonly DTEEvents _dteEvents;

            /// <summary>
            /// Static, so it is shared across instances. It is set to true each time run mode
            /// begins.
            /// </summary>
            private static bool _firstBreakCallbackAfterRunMode;

            #endregion

            #region Debugger Event Handlers

            /// <summary>
            /// Raises DebuggerEnterRunMode first and DebuggerModeChanged second, both with the same
            /// args instance, and only then sets the flag.
            /// </summary>
            private static void DebuggerEvents_OnEnterRunMode(dbgEventReason reason)
            {
                var eventArgs = new DebugModeChangedEventArgs
                {
                    NewMode = dbgDebugMode.dbgRunMode,
                    Reason = reason
                };

                DebuggerEnterRunMode.RaiseEventSafely(eventArgs);
                DebuggerModeChanged.RaiseEventSafely(eventArgs);

                _firstBreakCallbackAfterRunMode = true;
            }

            private static void DebuggerEvents_OnContextChanged(Process newprocess, Program newprogram, Thread newthread, StackFrame newstackframe)
            {
                try
                {
                    // A context change without a stack frame is dropped. Otherwise
                    // DebuggerContextChanged is raised with no details.
                    if (newstackframe == null)
                    {
                        return;
                    }

                    DebuggerContextChanged.RaiseEventSafely();
                }
                catch (Exception exception)
                {
                    ErrorNotificationLogger.LogException(exception);
                }
            }

            /// <summary>
            /// A ref parameter cannot be stored, so the current value of executionAction is copied
            /// into the args. The ref itself is left as the debugger passed it.
            /// </summary>
            private static void DebuggerEvents_OnEnterBreakMode(dbgEventReason reason, ref dbgExecutionAction executionAction)
            {
                try
                {
                    Logger.SolvaVex.Info("Entered Break Mode");
                    DebuggerEnterBreakMode.RaiseEventSafely(new DebuggerEnterBreakModeArgs(reason, executionAction));
                    // Break mode raises two events in order. The mode change args are built
                    // separately from the break mode args.
                    DebuggerModeChanged.RaiseEventSafely(new DebuggerShared.Services.EventArgs.DebugModeChangedEventArgs { Reason = reason, NewMode = dbgDebugMode.dbgBreakMode });
                }
                catch (Exception exception)
                {
                    ErrorNotificationLogger.LogException(exception);
                }
            }

            /// <summary>
            /// Forwards the IDE's begin-shutdown notification without arguments.
            /// </summary>
            private void VisualStudio_OnBeginShutdown()
            {
                BeginShutdown.RaiseEventSafely();
            }

            /// <summary>
            /// One args instance goes to three events in a fixed order: the Preview event first,
            /// then DebuggerEnterDesignMode, then DebuggerModeChanged. Preview listeners therefore
            /// always run before the others.
            /// </summary>
            private static void DebuggerEvents_OnEnterDesignMode(dbgEventReason reason)
            {
                var eventArgs = new DebugModeChangedEventArgs() { NewMode = dbgDebugMode.dbgDesignMode, Reason = reason };
                PreviewDebuggerEnterDesignMode.RaiseEventSafely(eventArgs);
                DebuggerEnterDesignMode.RaiseEventSafely(eventArgs);
                DebuggerModeChanged.RaiseEventSafely(eventArgs);
            }

            #endregion

            #region IDebugEventCallback2 implementation

            /// <summary>
            /// This hook is called when debugger produced a new event of any kind. We use it to detect any kind of debugger event
            /// from debug messages to exception events.
            /// </summary>
            public int Event(IDebugEngine2 pEngine, IDebugProcess2 pProcess, IDebugProgram2 pProgram, IDebugThread2 pThread, IDebugEvent2 pEvent, ref Guid riidEvent, uint dwAttrib)
            {
                // The type checks run in sequence and the first match wins, so an event object
                // that implements several of these interfaces is reported only as the earliest
                // one. Event kinds that match none of them are ignored.
                try
                {
                    if (pEvent is IDebugExceptionEvent2)
                    {
                        // Carries the exception event together with the process and thread it
                        // occurred on.
                        DebugExceptionOccured.RaiseEventSafely(new DebugExceptionEventArgs((IDebugExceptionEvent2)pEvent, pProcess, pThread));
                    }
                    else if (pEvent is IDebugInterceptExceptionCompleteEvent2)
                    {
                        // this means an exception just got handled with a given treatment (dbgEXCEPTION_ACTION_BREAK, for example)
                        DebugExceptionIntercepted.RaiseEventSafely(new ExceptionInterceptedEventArgs((IDebugInterceptExceptionCompleteEvent2)pEvent, pProcess, pThread));
                    }
                    else if (pEvent is IDebugExpressionsDirtyEvent)
                    {
                        // this actually means "almost" everything is now dirty, so we need to refresh a lot of stuff
                        if (DebuggerShared.Package.VisualizerShared.DebugController.CurrentStackFrameFinder.CurrentDteFrame != null)
                        {
                            // Raised only while the stack frame finder holds a current DTE frame.
                            // With no frame, the dirty notification is dropped.
                            DebuggerExpressionsDirty.RaiseEventSafely(new ExpressionsDirtyEventArgs(((IDebugExpressionsDirtyEvent)pEvent).CausedByModeTransition));
                        }
                    }
                    else if (pEvent is IDebugReturnValueEvent2)
                    {
                        // This means a return value event has been received
                        HandleReturnValueReceived((IDebugReturnValueEvent2)pEvent);
                    }
                    else if (pEvent is IDebugMessageEvent2)
                    {
                        // this means we got a new message from the debugger window
                        HandleDebugMessageEvent((IDebugMessageEvent2)pEvent, pProcess, pThread);
                    }
                    else if (pEvent is IDebugModuleLoadEvent2)
                    {
                        // this means we got a new module load event
                        HandleModuleLoadedEvent((IDebugModuleLoadEvent2)pEvent, pProcess);
                    }
                    else if (pEvent is IDebugProcessCreateEvent2)
                    {
                        // this means that the debugger attached to a new process
                        DebuggerProcessLoaded.RaiseEventSafely(new DebuggerProcessLoadEventArgs(pProcess));
                    }
                    else if (pEvent is IDebugProcessDestroyEvent2)
                    {
                        // this means that the debugger detached from a process
                        DebuggerProcessUnloaded.RaiseEventSafely(new DebuggerProcessLoadEventArgs(pProcess));
                    }
                    else if (pEvent is IDebugLoadCompleteEvent2)
                    {
                        // Raised with no arguments once the debugger reports that loading is
                        // complete.
                        DebuggerLoadComplete.RaiseEventSafely();
                    }
                    else if (pEvent is IDebugExpressionEvaluationCompleteEvent2)
                    {
                        // async eval is completed
                        HandleExpressionEvaluationCompletedEvent((IDebugExpressionEvaluationCompleteEvent2)pEvent);
                    }

                    // S_OK is returned for handled, ignored and failed events alike, so the
                    // debugger never sees an error from this callback.
                    return VSConstants.S_OK;
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogException(ex);
                    return VSConstants.S_OK;
                }
            }

            /// <summary>
            /// Passes the raw return value event through, and listeners query it themselves.
            /// </summary>
            private void HandleReturnValueReceived(IDebugReturnValueEvent2 pEvent)
            {
                ReturnValueReceived.RaiseEventSafely(new ReturnValueEventArgs(pEvent));
            }

            /// <summary>
            /// Handles the expression evaluation completed event, could be any kind of expression
            /// </summary>
            /// <param name="pEvent">The pevent.</param>
            private void HandleExpressionEvaluationCompletedEvent(IDebugExpressionEvaluationCompleteEvent2 pEvent)
            {
                IDebugProperty2 pResult;
                // Both values are filled through out parameters, and the returned codes are not
                // checked.
                pEvent.GetResult(out pResult);

                IDebugExpression2 pExpression;
                pEvent.GetExpression(out pExpression);

                // The result is cast to IDebugProperty3. If the object lacks that interface, the
                // cast throws InvalidCastException, which the catch in Event logs.
                DebuggerAsyncEvalCompleted.RaiseEventSafely(new ExpressionEvaluationEventArgs((IDebugProperty3)pResult, pExpression));
            }

            /// <summary>
            /// Handles the debug message event.
            /// </summary>
            /// <param name="messageEvent">The messageEvent.</param>
            /// <param name="pProcess">The pprocess.</param>
            /// <param name="pThread">The pthread.</param>
            private static void HandleDebugMessageEvent(IDebugMessageEvent2 messageEvent, IDebugProcess2 pProcess,
                IDebugThread2 pThread)
            {
                // GetMessage returns the message type through a caller-allocated array, so one
                // slot is enough. The type is read back from index 0.
                var typeArray = new enum_MESSAGETYPE[1];
                string bstrMessage;
                uint dwType;
                string bstrHelpFileName;
                uint dwHelpId;

                messageEvent.GetMessage(typeArray, out bstrMessage, out dwType, out bstrHelpFileName, out dwHelpId);
                // A missing process or thread is reported as id 0 instead of throwing.
                uint processId = pProcess == null ? 0 : pProcess.GetProcessId();
                uint threadId = pThread == null ? 0 : pThread.GetThreadID();

                var messageType = typeArray[0];

                DebuggerMessage.RaiseEventSafely(new DebuggerMessageEventArgs(messageType, bstrMessage, processId, threadId));
            }

            private static void HandleModuleLoadedEvent(IDebugModuleLoadEvent2 moduleLoadEvent, IDebugProcess2 pProcess)
            {
                try
                {

                    IDebugModule2 module;
                    string message = null;
                    // Starts at -1 and is filled in by GetModule. Convert.ToBoolean treats any
                    // nonzero value as true, so 1 means a load, 0 means an unload, and a -1 left
                    // unchanged would count as a load.
                    int loaded = -1;

                    moduleLoadEvent.GetModule(out module, ref message, ref loaded);
                    if (module != null)
                    {

                        var isLoading = Convert.ToBoolean(loaded);
                        var modulePath = module.GetModulePath();
                        // Modules with no path are dropped before any event is raised.
                        if(string.IsNullOrEmpty(modulePath)) return;
                        // This cast throws when the module does not implement IDebugModule3. The
                        // local catch logs the failure and no event is raised.
                        var isUserCode = ((IDebugModule3)module).IsUserCode();
                        // Only loads are forwarded. An unload, where loaded is 0, raises nothing.
                        if (isLoading && !string.IsNullOrEmpty(modulePath))
                        {
                            var moduleInfo = module.GetModuleInfo();
                            uint processId = pProcess.GetProcessId();

                            // The name and symbol location come from the module info that the
                            // GetModuleInfo helper returns.
                            ModuleLoadedInDebugger.RaiseEventSafely(new ModuleLoadedInDebuggerEventArgs(processId, modulePath, message, isUserCode, moduleInfo.m_bstrName, moduleInfo.m_bstrUrlSymbolLocation));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogException(ex);
                }
            }

            #endregion
        }

		/// <summary>
		/// Sink for the running document table. It turns window show and hide notifications into
		/// document window events.
		/// </summary>
		private class RunningDocTableEventDispatcher : IDisposable, IVsRunningDocTableEvents
		{
			private readonly uint _cookie;


			public RunningDocTableEventDispatcher()
			{
				// The cookie is kept so Dispose can unregister from the same table.
				VisualStudioServices.RunningDocumentTable.AdviseRunningDocTableEvents(this, out _cookie);
			}

			public void Dispose()
			{
				VisualStudioServices.RunningDocumentTable.UnadviseRunningDocTableEvents(_cookie);
			}

			/// <summary>
			/// The args are built once before branching. A firstShow of 1 raises
			/// DocumentWindowCreated, and any other value, such as 0 when an existing window is
			/// shown again, raises DocumentWindowFocused.
			/// </summary>
			public int OnBeforeDocumentWindowShow(uint docCookie, int firstShow, IVsWindowFrame frame)
			{
				try
				{
					var eventArgs = new DocumentWindowArgs(frame);
					if (firstShow == 1)
					{
						DocumentWindowCreated.RaiseEventSafely(eventArgs);
					}
					else
					{
						DocumentWindowFocused.RaiseEventSafely(eventArgs);
					}
					return VSConstants.S_OK;
				}
				catch (Exception exception)
				{
					ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
					return VSConstants.S_OK;
				}
			}

			/// <summary>
			/// Raises DocumentWindowClosed for every hide notification the table sends for a
			/// document window.
			/// </summary>
			public int OnAfterDocumentWindowHide(uint docCookie, IVsWindowFrame frame)
			{
				try
				{
					DocumentWindowClosed.RaiseEventSafely(new DocumentWindowArgs(frame));
					return VSConstants.S_OK;
				}
				catch (Exception exception)
				{
					ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(exception.Message, exception);
					return VSConstants.S_OK;
				}

			}

			#region methods not in use
			/// <summary>
			/// The lock, save and attribute callbacks are required by the interface. They only
			/// acknowledge with S_OK.
			/// </summary>
			public int OnAfterFirstDocumentLock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining) => VSConstants.S_OK;

            public int OnBeforeLastDocumentUnlock(uint docCookie, uint dwRDTLockType, uint dwReadLocksRemaining, uint dwEditLocksRemaining) => VSConstants.S_OK;

            public int OnAfterSave(uint docCookie) => VSConstants.S_OK;

            public int OnAfterAttributeChange(uint docCookie, uint grfAttribs) => VSConstants.S_OK;
            #endregion
        }
        #endregion

        #region Events

        /// <summary>
        /// Occurs when begin shutdown.
        /// </summary>
        public static event EventHandler BeginShutdown;

        /// <summary>
        /// Raised from WM_ACTIVATEAPP broadcasts. MainWindowGotFocus is the counterpart.
        /// </summary>
        public static event EventHandler MainWindowLostFocus;

        public static event EventHandler MainWindowGotFocus;

        public static event EventHandler<WindowMovedEventArgs> WindowMoved;

        public static event EventHandler<WindowClosingEventArgs> WindowClosing;

        public static event EventHandler<ExpressionsDirtyEventArgs> DebuggerExpressionsDirty;

        public static event EventHandler<InnerWindowActivatedArgs> InnerWindowActivated;

        public static event EventHandler<DebugModeChangedEventArgs> DebuggerEnterDesignMode;

        /// <summary>
        /// Raised before DebuggerEnterDesignMode with the same args instance.
        /// </summary>
        public static event EventHandler<DebugModeChangedEventArgs> PreviewDebuggerEnterDesignMode;

        public static event EventHandler<DebugModeChangedEventArgs> DebuggerEnterRunMode;

        public static event EventHandler DebuggerContextChanged;

        public static event EventHandler<DebuggerEnterBreakModeArgs> DebuggerEnterBreakMode;

        /// <summary>
        /// The only event invoked directly instead of through RaiseEventSafely. Its sender is the
        /// caret dispatcher.
        /// </summary>
        public static event EventHandler<CaretPositionEventArgs> CaretPositionChanged;
        public static event EventHandler AfterBackgroundSolutionLoadComplete;

        public static event EventHandler BreakpointsChanged;

        /// <summary>
        /// Raised on run, break and design transitions, each time right after the mode-specific
        /// event.
        /// </summary>
        public static event EventHandler<DebugModeChangedEventArgs> DebuggerModeChanged;

        /// <summary>
        /// This event occurs if the debugger manager is attached to a process that is preparing to execute.
        /// </summary>
        public static event EventHandler<DebuggerProcessLoadEventArgs> DebuggerProcessLoaded;

        /// <summary>
        /// This event occurs when a debugger message is sent.
        /// </summary>
        public static event EventHandler<DebuggerMessageEventArgs> DebuggerMessage;

        public static event EventHandler<DebuggerProcessLoadEventArgs> DebuggerProcessUnloaded;

        public static event EventHandler DebuggerLoadComplete;

        public static event EventHandler<ExpressionEvaluationEventArgs> DebuggerAsyncEvalCompleted;

        public static event EventHandler<ModuleLoadedInDebuggerEventArgs> ModuleLoadedInDebugger;

        public static event EventHandler<ReturnValueEventArgs> ReturnValueReceived;

        /// <summary>
        /// Document window events, raised by the running document table sink.
        /// </summary>
        public static event EventHandler<DocumentWindowArgs> DocumentWindowCreated;
        public static event EventHandler<DocumentWindowArgs> DocumentWindowFocused;
        public static event EventHandler<DocumentWindowArgs> DocumentWindowClosed;

        public static event EventHandler ModalWindowExit;
        public static event EventHandler ModalWindowEnter;
        public static event EventHandler ThemeChanged;


        /// <summary>
        /// This event is raised when debugger actually gets an exception.
        /// </summary>
        public static event EventHandler<DebugExceptionEventArgs> DebugExceptionOccured;

        /// <summary>
        /// This event is raised when debugger intercepts an exception - we can then get information such as the exception type and message,
        /// and also decide what to do with the exception - mark it as handled or not (by doing an Expression Evaluation)
        /// </summary>
        public static event EventHandler<ExceptionInterceptedEventArgs> DebugExceptionIntercepted;
		#endregion
	}


	/// <summary>
	/// Wraps the debugger's return value event unchanged, so listeners read the value from it
	/// directly.
	/// </summary>
	public class ReturnValueEventArgs : System.EventArgs
    {
        #region Public Properties

        public IDebugReturnValueEvent2 Event { get; }
        #endregion

        public ReturnValueEventArgs(IDebugReturnValueEvent2 @event)
        {
            this.Event = @event;
        }
    }

    /// <summary>
    /// Pairs an asynchronous evaluation result with the expression that produced it. Both
    /// properties stay settable after construction.
    /// </summary>
    public class ExpressionEvaluationEventArgs : System.EventArgs
    {
        #region Public Properties

        public IDebugProperty3 Result { get; set; }

        public IDebugExpression2 Expression { get; set; }
        #endregion

        public ExpressionEvaluationEventArgs(IDebugProperty3 result, IDebugExpression2 expression)
        {
            this.Result = result;
            this.Expression = expression;
        }
    }

    /// <summary>
    /// Carries the flag read from the expressions dirty event at the moment it was raised.
    /// </summary>
    public class ExpressionsDirtyEventArgs : System.EventArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether [caused by mode transition].
        /// </summary>
        /// <value>
        /// <c>true</c> if [caused by mode transition]; otherwise, <c>false</c>.
        /// </value>
        public bool CausedByModeTransition { get; private set; }
        #endregion

        public ExpressionsDirtyEventArgs(bool causedByModeTransition)
        {
            this.CausedByModeTransition = causedByModeTransition;
        }


    }

    /// <summary>
    /// Base args that keep the process and thread a debug event came from. Both are set only in the
    /// constructor and are read-only afterwards.
    /// </summary>
    public class DebugEventsEventArgsBase : System.EventArgs
    {
        #region Private Fields

        private readonly IDebugProcess2 _process;
        private readonly IDebugThread2 _thread;
        #endregion

        #region Public Properties

        public IDebugProcess2 DebugProcess
        {
            get
            {
                return _process;
            }
        }

        public IDebugThread2 DebugThread
        {
            get
            {
                return _thread;
            }
        }
        #endregion

        public DebugEventsEventArgsBase(IDebugProcess2 process, IDebugThread2 thread)
        {
            _process = process;
            _thread = thread;
        }
    }
}
