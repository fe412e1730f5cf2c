/*
 * Tracepoint data extends setter-breakpoint data with a revision number, and offers a check that
 * two tracepoints carry the same revision.
 */
using System.Diagnostics;
using System.Runtime.Serialization;
using DebuggerShared.Visualizer.Tracepoints;

namespace DebuggerShared.Services
{
    [DataContract]    
    public class TracepointAdditionalData : SetterBreakpointAdditionalData
    {
        [DataMember]
        public int RevisionNumber { get; set; }

        public TracepointAdditionalData()
        {
            BreakpointKind = UI.BreakpointInfoKind.Trace;
        }

        /// <summary>
        /// True only when both tracepoints exist, both hold TracepointAdditionalData and the
        /// revisions match, e.g. 3 and 3; revisions 3 and 4, a null argument, or plain setter data
        /// give false.
        /// </summary>
        public static bool IsSameRevisionNumber(TracepointInfo tp1, TracepointInfo tp2)
        {
            if (tp1 != null && tp2 != null)
            {
                var additionalData1 = tp1.AdditionalData as TracepointAdditionalData;
                var additionalData2 = tp2.AdditionalData as TracepointAdditionalData;
                if (additionalData1 != null && additionalData2 != null)
                {
                    if (additionalData1.RevisionNumber == additionalData2.RevisionNumber)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
