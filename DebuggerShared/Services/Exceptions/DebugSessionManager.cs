/*
 * Holds a lazily fetched handle to the debugger's current session and discards it whenever a
 * session is destroyed or the debugger enters run mode, so the next read fetches it again. The
 * constructor registers a session event sink with the debugger's internal events. The sink's
 * session events and the editor's run-mode event drive the reset. Callers read the handle through
 * DebugSession and can listen for DebugSessionDestroyed, which is raised after the reset.
 */
using System;
using System.Runtime.InteropServices;
using System.ComponentModel.Composition;

using JetBrains.Annotations;

using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.EventArgs;

using SolvaVex.Infrastructure.Common.Services;

using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.Exceptions
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDebugSessionManager))]
    public class DebugSessionManager : IDebugSessionManager, IDisposable
    {
        private readonly IDebuggerInternalAdapter _debugger;

        private readonly DebugSessionEventSink _eventSink;

        public DebugSessionManager()
        {
            // The lambda reads _debugger only when Value is first requested, not here, so it sees
            // the adapter assigned on the next line.
            _session = new Lazy<IDebugSession3>(() => _debugger.CurrentSession);

            _debugger = VisualStudioServices.DebuggerInternal;
            _eventSink = new DebugSessionEventSink();
            // Handlers are attached before the sink is registered. A nonzero HRESULT from
            // registration becomes a thrown exception, which makes construction of this part fail.
            Register();
            int hr = _debugger.RegisterInternalEventSink(_eventSink);
            if (hr != 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        private void Register()
        {
            _eventSink.SessionCreated += OnSessionCreated;
            _eventSink.SessionDestroyed += OnSessionDestroyed;
            VisualStudioEvents.DebuggerEnterRunMode += OnDebuggerEnterRunMode;
        }

        private void OnDebuggerEnterRunMode(object sender, DebugModeChangedEventArgs e)
        {
            ResetSession();
        }

        private Lazy<IDebugSession3> _session;

        /// <summary>
        /// The empty delegate means raising the event never needs a null check.
        /// </summary>
        public event EventHandler DebugSessionDestroyed = delegate { };

        [CanBeNull]
        public IDebugSession3 DebugSession
        {
            get
            {
                // While the session is being fetched, the session and run-mode handlers are
                // detached, so events raised during the fetch are not handled here. The finally
                // block reattaches them even when the fetch throws.
                try
                {
                    Deregister();
                    return _session.Value;
                }
                finally
                {
                    Register();
                }
            }
        }

        void OnSessionCreated(object sender, SessionEventArgs e)
        {
            Logger.SolvaVex.Info("Event: Debug session created");
        }

        void OnSessionDestroyed(object sender, SessionEventArgs e)
        {
            // The reset happens before listeners are notified, so a listener that reads
            // DebugSession gets a fresh lazy rather than the ended session.
            ResetSession();
            Logger.SolvaVex.Info("Event: Debug session destroyed");
            DebugSessionDestroyed(sender, e);
        }

        private void ResetSession()
        {
            _session = new Lazy<IDebugSession3>(() => _debugger.CurrentSession);
        }

        public void Dispose()
        {
            // Dispose detaches the handlers and then unregisters the sink from the debugger.
            Deregister();
            _debugger.UnregisterInternalEventSink(_eventSink);
        }

        private void Deregister()
        {
            _eventSink.SessionCreated -= OnSessionCreated;
            _eventSink.SessionDestroyed -= OnSessionDestroyed;
            VisualStudioEvents.DebuggerEnterRunMode -= OnDebuggerEnterRunMode;
        }
    }
}
