/*
 * Wraps the debugger's intercept-exception-complete event with the process and thread it came
 * from. The process and thread go to the base class, and the event itself is exposed read-only.
 */
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services
{
    public class ExceptionInterceptedEventArgs : DebugEventsEventArgsBase
    {
        private readonly IDebugInterceptExceptionCompleteEvent2 _interceptEvent;

        public ExceptionInterceptedEventArgs(IDebugInterceptExceptionCompleteEvent2 interceptEvent, IDebugProcess2 process, IDebugThread2 thread):base(process,thread)
        {
            _interceptEvent = interceptEvent;
        }

        public IDebugInterceptExceptionCompleteEvent2 DebugInterceptExceptionComplete
        {
            get { return _interceptEvent; }
        }
    }
}
