/*
 * Carries one tracepoint display message to TracepointHitEvent subscribers. TracepointsManager
 * builds one for each tracepoint debugger message.
 */
using System;
using DebuggerShared.Visualizer.Tracepoints;

namespace DebuggerShared.Services
{
	public class TracepointHitEventArgs : System.EventArgs
	{
		public TracepointHitEventArgs(TracepointDisplayMessage message)
		{
			Message = message;
		}

		public TracepointDisplayMessage Message { get; private set; }
	}
}
