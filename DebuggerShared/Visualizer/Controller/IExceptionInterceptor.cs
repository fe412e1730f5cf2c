/*
 * After Start, exposes the exception in scope as details and as a nullable raw EXCEPTION_INFO,
 * plus a presence check.
 */
using DebuggerShared.Services.Exceptions;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Visualizer.Controller
{
    public interface IExceptionInterceptor
    {
        void Start();

        ISolvaVexExceptionDetails GetCurrentException();

        bool IsThereExceptionInScope();

        EXCEPTION_INFO? CurrentExceptionInfo { get; }
    }
}
