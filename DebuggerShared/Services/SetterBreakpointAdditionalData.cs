/*
 * Extra data for a breakpoint on a property setter: the owning class, the property, an optional
 * object id and the target type, all serializable.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using DebuggerShared.UI.AddSetterBreakpoints;

namespace DebuggerShared.Services
{
    [DataContract]
    public class SetterBreakpointAdditionalData : BreakpointInfoAdditionalDataBase
    {
        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public string FullyQualifiedClassName { get; set; }

        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public bool CanHaveObjectId { get; set; }

        [DataMember]
        public string ObjectId { get; set; }

        [DataMember]
        public BreakpointTargetType BreakpointTargetType { get; set; }

        public SetterBreakpointAdditionalData()
        {
            // Every instance starts as the Setter kind; TracepointAdditionalData runs this first
            // and then replaces it with Trace.
            BreakpointKind = UI.BreakpointInfoKind.Setter;
        }
    }
}
