/*
 * Identifies one lambda by its operator's position and its own position within that operator,
 * stored as two required fixed-size protobuf fields. It has value equality, hashing and ordering,
 * so it can serve as a dictionary key or be sorted.
 */
using System;
using ProtoBuf;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    [ProtoContract(SkipConstructor = true, AsReferenceDefault = true, UseProtoMembersOnly = true)]
    public class LambdaIdentifier : IEquatable<LambdaIdentifier>, IComparable<LambdaIdentifier>
    {
        /// <summary>
        /// The lambda index under which an optimizable operator's intermediate results are kept;
        /// no written lambda has it.
        /// </summary>
        public const int Optimization = -1;

        [ProtoMember(1, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        public int OperationIndex;

        [ProtoMember(2, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        public int LambdaIndex;

        public bool Equals(LambdaIdentifier other)
        {
            return OperationIndex == other.OperationIndex && LambdaIndex == other.LambdaIndex;
        }

        /// <summary>
        /// Compares OperationIndex first and uses LambdaIndex only on a tie, so (1, 5) sorts before
        /// (2, 0).
        /// </summary>
        public int CompareTo(LambdaIdentifier other)
        {
            if (OperationIndex != other.OperationIndex)
            {
                return OperationIndex.CompareTo(other.OperationIndex);
            }

            return LambdaIndex.CompareTo(other.LambdaIndex);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            return obj is LambdaIdentifier && Equals((LambdaIdentifier)obj);
        }

        /// <summary>
        /// Swapped pairs usually hash differently: (2, 1) gives 794 ^ 1 = 795, while (1, 2) gives
        /// 397 ^ 2 = 399.
        /// </summary>
        public override int GetHashCode()
        {
            return (OperationIndex * 397) ^ LambdaIndex;
        }
    }
}
