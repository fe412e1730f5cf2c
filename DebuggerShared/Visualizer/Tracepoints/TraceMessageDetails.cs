/*
 * Wraps one received tracepoint message with its numeric id and owning display message. On first
 * access the text is split into segments, and ToString caches the joined segment text.
 */
using System.Collections.ObjectModel;
using System.Text;
using DebuggerShared.Services;

namespace DebuggerShared.Visualizer.Tracepoints {
    public class TraceMessageDetails : ObservableObject {
        private string _evaluatedMessage;
        private ObservableCollection<TracepointMessageSegment> _messageSegments;
        public TraceMessageDetails(TracepointDisplayMessage parent, string message, int id) {
            RecievedMessage = message;
            Id = id;
            Parent = parent;
        }

        public string RecievedMessage { get; }
        public int Id { get; }
        public TracepointDisplayMessage Parent { get; private set; }

        public ObservableCollection<TracepointMessageSegment> MessageSegments {
            get {
                // Built once, on first read; it stays null while the received message is null or
                // empty, so callers must handle a null collection.
                if (_messageSegments == null && !string.IsNullOrEmpty(RecievedMessage)) {
                    _messageSegments = new ObservableCollection<TracepointMessageSegment>(DebuggerExpressionGenerator.BuildMessage(RecievedMessage));
                }
                return _messageSegments;
            }
        }

        public override string ToString() {
            // Cached after the first call, so later changes to the segments are not reflected; a
            // null or empty message yields an empty string.
            if (_evaluatedMessage == null) {
                var sb = new StringBuilder();
                var segments = MessageSegments;
                if (segments != null) {
                    foreach (var m in segments) {
                        sb.Append(m.Text);
                    }
                }
                _evaluatedMessage = sb.ToString();
            }
            return _evaluatedMessage;
        }
    }
}
