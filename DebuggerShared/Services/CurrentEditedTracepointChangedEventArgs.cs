/*
 * Event arguments that carry a tracepoint's message, its breakpoint location, its actual file
 * location and its tracepoint additional data. All four are fixed in the constructor, and their
 * private setters keep them read-only to other code.
 */
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
	public class CurrentEditedTracepointChangedEventArgs : System.EventArgs
	{
		public CurrentEditedTracepointChangedEventArgs(string message, BreakpointLocation breakpointLocation, Services.FileLocation actualLocation, TracepointAdditionalData additionalData)
		{
			Message = message;
			BreakpointLocation = breakpointLocation;
			ActualLocation = actualLocation;
			AdditionalData = additionalData;
		}

		public string Message { get; private set; }
		public BreakpointLocation BreakpointLocation { get; private set; }
		public Services.FileLocation ActualLocation { get; private set; }
		public TracepointAdditionalData AdditionalData { get; private set; }
	}
}
