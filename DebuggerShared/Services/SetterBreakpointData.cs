/*
 * Two plain data holders that describe a breakpoint on a property setter by class and property
 * name. Both carry an object id and a flag saying whether one can be given. SetterBreakpointData
 * also has the target type; SetterBreakpointDetails has the same fields without it.
 */
using System.Runtime.Serialization;
using DebuggerShared.UI.AddSetterBreakpoints;

namespace DebuggerShared.Services
{
    public class SetterBreakpointData
    {
        public SetterBreakpointData()
        { }

        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public bool CanHaveObjectId { get; set; }

        [DataMember]
        public string ObjectId { get; set; }

        [DataMember]
        public BreakpointTargetType BreakpointTargetType { get; set; }
    }

    public class SetterBreakpointDetails
    {
        public SetterBreakpointDetails()
        { }

        [DataMember]
        public string ClassName { get; set; }

        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public bool CanHaveObjectId { get; set; }

        [DataMember]
        public string ObjectId { get; set; }
    }

}
