using ProtoBuf;
using System.Collections.Generic;

namespace SolvaVex.Debugger.Probe.Predict
{
    /// <summary>
    ///  Class used to track variables expressions in the code ( a, a.x, a(), a.x() etc)
    /// </summary>
    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class IteratableExpression
    {
        /// <summary>
        /// Protobuf skips this constructor, so after deserialization the collections exist only if
        /// data was present for them.
        /// </summary>
        public IteratableExpression()
        {
            this.Values = new List<ValueAndIteration>();
            this.MapFromParentIteration = new Dictionary<int, int>();
        }

        /// <summary>
        /// Contains the list of all values that were assigned to variable in loop that iterated multiple times.
        /// Used to fecth any stored value and can be serialized to file.
        /// </summary>
        [ProtoMember(1)] public List<ValueAndIteration> Values { get; set; }

        /// <summary>
        ///  Only relevant to values inside a method. Use to look up a value based on the iteration number of its method invokation.
        /// </summary>
        [ProtoMember(2)] public Dictionary<int, int> MapFromParentIteration { get; set; }


    }
}
