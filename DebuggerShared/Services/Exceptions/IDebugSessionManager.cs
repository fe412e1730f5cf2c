/*
 * Exposes the current debug session, which may be null, and an event raised when it is destroyed.
 */
using System;
using JetBrains.Annotations;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.Exceptions
{
    public interface IDebugSessionManager
    {
        event EventHandler DebugSessionDestroyed;

        [CanBeNull]
        IDebugSession3 DebugSession { get; }
    }
}
