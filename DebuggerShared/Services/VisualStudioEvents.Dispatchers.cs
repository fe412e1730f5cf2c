/*
 * The registration half of two of VisualStudioEvents' dispatchers: each constructor subscribes its
 * handlers to the IDE's event source, and Dispose unsubscribes them again.
 */
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    public static partial class VisualStudioEvents
    {
        private partial class WindowEventsDispatcher
        {
            public WindowEventsDispatcher()
            {
                _windowEvents = VisualStudioServices.Dte.Events.WindowEvents;
                _windowEvents.WindowClosing += WindowEvents_WindowClosing;
                _windowEvents.WindowMoved += WindowEvents_WindowMoved;
                _windowEvents.WindowActivated += WindowEvents_WindowActivated;
            }

            public void Dispose()
            {
                _windowEvents.WindowClosing -= WindowEvents_WindowClosing;
                _windowEvents.WindowMoved -= WindowEvents_WindowMoved;
                _windowEvents.WindowActivated -= WindowEvents_WindowActivated;
            }
        }

        private partial class DebuggerEventDispatcher
        {
            public DebuggerEventDispatcher()
            {
                _debuggerEvents = VisualStudioServices.Dte.Events.DebuggerEvents;
                _debuggerEvents.OnEnterRunMode += DebuggerEvents_OnEnterRunMode;
                _debuggerEvents.OnEnterBreakMode += DebuggerEvents_OnEnterBreakMode;
                _debuggerEvents.OnEnterDesignMode += DebuggerEvents_OnEnterDesignMode;
                _debuggerEvents.OnContextChanged += DebuggerEvents_OnContextChanged;
                _dteEvents = VisualStudioServices.Dte.Events.DTEEvents;
                _dteEvents.OnBeginShutdown += VisualStudio_OnBeginShutdown;
                VisualStudioServices.VsDebugger.AdviseDebugEventCallback(this);
            }

            public void Dispose()
            {
                VisualStudioServices.VsDebugger.UnadviseDebugEventCallback(this);
                _dteEvents.OnBeginShutdown -= VisualStudio_OnBeginShutdown;
                _debuggerEvents.OnEnterRunMode -= DebuggerEvents_OnEnterRunMode;
                _debuggerEvents.OnEnterBreakMode -= DebuggerEvents_OnEnterBreakMode;
                _debuggerEvents.OnEnterDesignMode -= DebuggerEvents_OnEnterDesignMode;
                _debuggerEvents.OnContextChanged -= DebuggerEvents_OnContextChanged;
            }
        }
    }
}
