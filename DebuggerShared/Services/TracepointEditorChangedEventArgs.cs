/*
 * Event data giving a tracepoint editor's top, left, height and width, along with the tracepoint
 * it shows.
 */
using System;
using DebuggerShared.Visualizer.Tracepoints;

namespace DebuggerShared.Services
{
    public class TracepointEditorChangedEventArgs : System.EventArgs
    {
        public TracepointEditorChangedEventArgs(double top, double left, double height, double width, TracepointInfo tp)
        {
            Top = top;
            Left = left;
            Height = height;
            Width = width;
            ViewedTracepoint = tp;
        }

        public TracepointInfo ViewedTracepoint { get; private set; }

        public double Top { get; private set; }
        public double Left { get; private set; }
        public double Height { get; private set; }
        /// <summary>
        /// Unlike the other values, Width can be changed by handlers after construction.
        /// </summary>
        public double Width { get; set; }
    }
}
