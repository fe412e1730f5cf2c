/*
 * Event data pairing a tracepoint's new info with the info it replaced. Both are required, and the
 * constructor throws on either null.
 */
using System;
using DebuggerShared.Visualizer.Tracepoints;

namespace DebuggerShared.Services
{
	public class TracepointUpdatedEventArgs : System.EventArgs
	{
		public TracepointUpdatedEventArgs(TracepointInfo newTracepoint, TracepointInfo oldTracepoint)
		{
			if (newTracepoint == null)
			{
				throw new ArgumentNullException(nameof(newTracepoint));
			}
			if (oldTracepoint == null)
			{
				throw new ArgumentNullException(nameof(oldTracepoint));
			}
			NewTracepoint = newTracepoint;
			OldTracepoint = oldTracepoint;
		}
		public TracepointInfo NewTracepoint { get; private set; }
		public TracepointInfo OldTracepoint { get; private set; }
		/// <summary>
		/// Shows both infos, each through its own ToString.
		/// </summary>
		public override string ToString()
		{
			return $"NewTracepoint: {NewTracepoint}, OldTracepoint: {OldTracepoint}";
		}
	}
}
