/*
 * Additional data that only sets BreakpointKind to Conditional when constructed.
 */
using System.Runtime.Serialization;
using DebuggerShared.UI;

namespace DebuggerShared.Services
{
	[DataContract]
	public class ConditionalBreakpointAdditionalData : BreakpointInfoAdditionalDataBase
	{
		public ConditionalBreakpointAdditionalData()
		{
			BreakpointKind = BreakpointInfoKind.Conditional;
		}
	}

	
}
