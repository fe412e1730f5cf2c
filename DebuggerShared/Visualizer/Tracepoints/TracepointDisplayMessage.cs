/*
 * Turns one raw message received for a tracepoint, along with its thread and process ids, into a
 * display record. The message id is parsed, the time stamped, the call stack extracted and
 * interned, and the tracepoint info looked up through the manager. When no id can be parsed,
 * Message, Tracepoint and StackTrace stay null and Time keeps its default.
 */
using System;
using DebuggerShared.Services;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.Tracepoints {
    public class TracepointDisplayMessage : ObservableObject {
        public TracepointDisplayMessage(string message, uint threadId, uint processId, TracepointsManager manager) {
            ThreadId = threadId;
            ProcessId = processId;
            // Must run before the Tracepoint lookup, which needs Message.Id; the extraction also
            // sets Time and StackTrace as side effects.
            Message = ExtractMessageFromReceivedMessage(message,manager);
            if (Message != null) {
                Tracepoint = manager.GetTracepointInfo(Message.Id);
            }
        }

        [CanBeNull]
        public TracepointInfo Tracepoint { get; private set; }
        public StackTraceDetails StackTrace { get; private set; }
        public uint ThreadId { get; private set; }
        public uint ProcessId { get; private set; }
        public DateTime Time { get; private set; }
        [CanBeNull]
        public TraceMessageDetails Message { get; }

        private TraceMessageDetails ExtractMessageFromReceivedMessage(string receivedMessage, TracepointsManager manager) {
            if (!string.IsNullOrEmpty(receivedMessage)) {

                int? id = DebuggerExpressionGenerator.GetIdFromMessage(receivedMessage);
                if (id != null) {
                    Time = DateTime.Now;

                    var stackTrace = DebuggerExpressionGenerator.GetCallStackFromMessage(receivedMessage);
                    stackTrace = manager.InternString(stackTrace);
                    // When the interned stack is null, StackTrace stays null.
                    if (stackTrace != null) {
                        StackTrace = new StackTraceDetails(stackTrace, manager);
                    }

                    return new TraceMessageDetails(this, DebuggerExpressionGenerator.ExtractMessageFromRecievedMessage(receivedMessage), id.Value);
                }
            }
            return null;
        }
    }
}
