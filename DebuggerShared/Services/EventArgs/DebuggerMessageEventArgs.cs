/*
 * Event data for a debugger message: its message type, its text, and the ids of the process and
 * thread it came from, all settable after construction.
 */
using System;
using Microsoft.VisualStudio.Debugger.Interop;

namespace DebuggerShared.Services.EventArgs
{
    public class DebuggerMessageEventArgs : System.EventArgs
    {
        public enum_MESSAGETYPE MessageType { get; set; }
        public string Message { get; set; }
        public uint ProcessId { get; set; }
        public uint ThreadId { get; set; }

        public DebuggerMessageEventArgs(enum_MESSAGETYPE messageType , string message, uint processId, uint threadId)
        {
            MessageType = messageType;
            Message = message;
            ProcessId = processId;
            ThreadId = threadId;
        }
    }
}
