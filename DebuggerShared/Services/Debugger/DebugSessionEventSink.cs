/*
 * Turns the debugger's internal callbacks into .NET events. Session creation, session destruction
 * and current-statement changes are forwarded, and every other callback is acknowledged without
 * action. Each callback returns 0, which is S_OK, reporting success to the debugger. The sink is
 * marked as a shared exported part, and DebugSessionManager also creates its own instance and
 * registers it.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Debugger.Interop;
using DebuggerShared.Services.Debugger;


namespace DebuggerShared.Services.Debugger
{
    public class SessionEventArgs : System.EventArgs
    {
        /// <summary>
        /// The session stays settable after construction, so a handler can replace it on the shared
        /// args object.
        /// </summary>
        private IDebugSession2 _session;

        public SessionEventArgs(IDebugSession2 pSession)
        {
            Session = pSession;
        }

        public IDebugSession2 Session
        {
            get { return _session; }
            set { _session = value; }
        }

    }

    /// <summary>
    /// InheritedExport also exports subclasses under this contract, and the shared policy gives all
    /// importers one instance per container.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [InheritedExport]
    public class DebugSessionEventSink : IDebuggerInternalEvents
    {
        /// <summary>
        /// Empty default handlers let the callbacks raise these events without null checks.
        /// </summary>
        public event EventHandler<SessionEventArgs> SessionCreated = delegate { };
        public event EventHandler<SessionEventArgs> SessionDestroyed = delegate { };
        public event EventHandler CurrentStatementChanged = delegate { };

        /// <summary>
        /// The callbacks are explicit interface implementations, so they can only be called through
        /// IDebuggerInternalEvents.
        /// </summary>
        int IDebuggerInternalEvents.OnSessionCreate(IDebugSession2 pSession)
        {
            // Every callback wraps the debugger's session in new args, so handlers never see one
            // another's args.
            SessionCreated(this, new SessionEventArgs(pSession));
            return 0;
        }

        int IDebuggerInternalEvents.OnSessionDestroy(IDebugSession2 pSession)
        {
            SessionDestroyed(this, new SessionEventArgs(pSession));
            return 0;
        }

        /// <summary>
        /// The remaining callbacks are deliberately inert; they return 0 so the debugger continues
        /// normally.
        /// </summary>
        int IDebuggerInternalEvents.OnProcessRegister(IDebugCoreServer2 pServer, IDebugProcess2 pProcess)
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnProcessDeregister(IDebugCoreServer2 pServer, IDebugProcess2 pProcess)
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnCurrentProcessChange()
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnCurrentProgramChange()
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnCurrentThreadChange()
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnCurrentFrameChange()
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnCurrentStatementChange()
        {
            // The statement change carries no data, so only the sender is passed along.
            EventExtensions.Raise(CurrentStatementChanged, this);
            return 0;
        }

        int IDebuggerInternalEvents.OnModeChange(uint NewDebugMode)
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnEnterRunMode()
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnProcessCreate(IDebugProcess2 pProcess)
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnProcessDestroy(IDebugProcess2 pProcess)
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnThreadCreate(IDebugThread2 pThread)
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnThreadDestroy(IDebugThread2 pThread)
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnTimeContextChange()
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnShellModeChange(uint NewShellMode)
        {
            return 0;
        }

        int IDebuggerInternalEvents.OnSetNextStatement()
        {
            return 0;
        }
    }
}
