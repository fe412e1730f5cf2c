/*
 * Event data announcing a new tracepoint, wrapping its TracepointInfo, which must not be null;
 * ToString formats it for logs.
 */
using System;
using DebuggerShared.Visualizer.Tracepoints;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    public class TracepointAddedEventArgs : System.EventArgs
    {
        public TracepointAddedEventArgs([NotNull] TracepointInfo tracepointInfo)
        {
            // Null is refused here, so handlers never need to check the property.
            if (tracepointInfo == null)
                throw new ArgumentNullException("tracepointInfo");

            TracepointInfo = tracepointInfo;
        }

        public TracepointInfo TracepointInfo { get; private set; }

        #region Overrides of Object

        public override string ToString()
        {
            return string.Format("TracepointInfo: {0}", TracepointInfo);
        }

        #endregion
    }
}
