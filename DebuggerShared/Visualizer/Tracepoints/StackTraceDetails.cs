/*
 * Holds a tracepoint's call-stack text, with quotes removed, whitespace trimmed and the result
 * interned through the manager. The text is parsed into stack frames only when Lines is first
 * read. Document is a settable flow document that raises a change notification when set.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Documents;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.TracePoints;
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Visualizer.Tracepoints {
    public class StackTraceDetails : ObservableObject {
        private readonly Lazy<ObservableCollection<TracepointStackFrame>> _lines;
        private readonly string _stackTrace;
        private FlowDocument _document;

        public StackTraceDetails(string stackTrace, TracepointsManager manager) {
            _stackTrace = manager.InternString(stackTrace.Replace("\"", string.Empty).Trim());
            // Lazy defers the parsing until Lines is first read, then reuses the same collection.
            _lines = new Lazy<ObservableCollection<TracepointStackFrame>>(GenerateLines);
        }

        public FlowDocument Document {
            get { return _document; }
            set {
                _document = value;
                RaisePropertyChanged("Document");
            }
        }

        public ObservableCollection<TracepointStackFrame> Lines => _lines.Value;

        private ObservableCollection<TracepointStackFrame> GenerateLines() {
            // Each line is expected as "module!frame": every " at " is removed and the text
            // between the first and second '!' becomes the frame, e.g. " at app.dll!Foo.Bar()"
            // gives "Foo.Bar()".
            var lines = _stackTrace.Split('\n');
            for (var i = 0; i < lines.Length; i++) {
                var line = lines[i];
                var moduleAndFrame = line.Replace(" at ", string.Empty).Split('!');
                if (moduleAndFrame.Length == 1) {
                    // Lines without '!' are marked null and dropped by WhereNotNull below.
                    lines[i] = null;
                }
                else {
                    lines[i] = moduleAndFrame[1].Trim();
                }
            }
            return new ObservableCollection<TracepointStackFrame>(lines.WhereNotNull().Select(l => new TracepointStackFrame(l)));
        }

        public override string ToString() {
            return _stackTrace;
        }

    }
}
