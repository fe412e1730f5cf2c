/*
 * Carries a debugger exception event together with the process and thread it was raised on. The
 * process and thread go to the shared base class, and the event stays readable through one getter.
 */
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    public class DebugExceptionEventArgs : DebugEventsEventArgsBase
    {
        private readonly IDebugExceptionEvent2 _debugException;
        public DebugExceptionEventArgs(IDebugExceptionEvent2 debugException, IDebugProcess2 process, IDebugThread2 thread) : base(process, thread)
        {
            _debugException = debugException;
        }

        public IDebugExceptionEvent2 DebugExceptionEvent
        {
            get { return _debugException; }
        }
    }
}
