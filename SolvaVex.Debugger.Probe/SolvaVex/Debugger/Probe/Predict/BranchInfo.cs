/*
 * Describes one branch node for protobuf transfer: its Id, ParentId and IsTop flag, the
 * TrueIterations list and the FalseIterations count, plus Children keyed by int.
 */
using System.Collections.Generic;
using ProtoBuf;
using ProtoBuf.Meta;

namespace SolvaVex.Debugger.Probe.Predict
{
    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class BranchInfo
    {
        public BranchInfo(int id, int parentId, bool isTop)
        {
            Id = id;
            ParentId = parentId;
            IsTop = isTop;
            TrueIterations = new List<int>();
            Children = new Dictionary<int, BranchInfo>();
        }

        [ProtoMember(1, DataFormat = DataFormat.FixedSize)]
        public List<int> TrueIterations { get; set; }

        [ProtoMember(2, DataFormat = DataFormat.FixedSize)]
        public int FalseIterations { get; set; }

        [ProtoMember(3, DataFormat = DataFormat.FixedSize)]
        public int Id { get; set; }

        [ProtoMember(4, DataFormat = DataFormat.FixedSize)]
        public int ParentId { get; set; }

        [ProtoMember(5, DataFormat = DataFormat.FixedSize)]
        public bool IsTop { get; set; }
        /// <summary>
        /// Children has no ProtoMember, so with UseProtoMembersOnly it is never serialized, and
        /// SkipConstructor leaves it null on a deserialized copy.
        /// </summary>
        public Dictionary<int, BranchInfo> Children { get; set; }
    }
}
