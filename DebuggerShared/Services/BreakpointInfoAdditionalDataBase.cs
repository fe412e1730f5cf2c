/*
 * Serializable base for the extra settings a breakpoint can carry: condition text, whether that
 * condition is on, the breakpoint kind, and removal when design mode is entered.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using DebuggerShared.UI;

namespace DebuggerShared.Services
{
    [DataContract]
    public abstract class BreakpointInfoAdditionalDataBase
    {
        [DataMember]
        public bool RemoveOnEnterDesignMode { get; set; }

        [DataMember]
        public string UserDefinedCondition { get; set; }

        [DataMember]
        public BreakpointInfoKind BreakpointKind { get; set; }

        [DataMember]
        public bool IsConditionEnabled { get; set; }

        public bool IsSetter()
        {
            // HasFlag is true when every bit of Setter is set in BreakpointKind.
            return this.BreakpointKind.HasFlag(BreakpointInfoKind.Setter);
        }
    }
}
