/*
 * Event data for a tracepoint editor that is about to open, carrying the tracepoint it will show.
 */
using System;
using DebuggerShared.Visualizer.Tracepoints;
using JetBrains.Annotations;


namespace DebuggerShared.Services
{
    /// <summary>
    /// EventArgs for the event when the Editor is opened
    /// </summary>
    public class TracepointEditorOpeningEventArgs : System.EventArgs
    {
        /// <summary>
        /// The EventArgs for when a new <see cref="TracepointEditor"/> is Opening
        /// </summary>
        /// <param name="tracepointInfo">the details of the tracepoint being viewed</param>
        public TracepointEditorOpeningEventArgs(TracepointInfo tracepointInfo)
        {
            // Stored as given, with no null check, so handlers should allow for a null value.
            TracepointInfo = tracepointInfo;
        }

        public TracepointInfo TracepointInfo { get; private set; }
    }

}
