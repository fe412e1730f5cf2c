/*
 * Holds one tracepoint's state on top of the shared breakpoint base: whether it is alive, its raw
 * message and its condition. Clone copies every property into a new instance with the same
 * identifier. Equality compares identifier, location, liveness, message and condition, while
 * hashing uses only the identifier, so equal instances always hash alike.
 */
using System;
using DebuggerShared.Services;
using JetBrains.Annotations;

namespace DebuggerShared.Visualizer.Tracepoints
{
    public class TracepointInfo : BreakpointInfoBase, IEquatable<TracepointInfo>
    {
        public TracepointInfo([NotNull] BreakpointIdentifier identifier) : base(identifier)
        {

        }

        public bool IsAlive { get; set; }
        public string RawMessage { get; set; }
        public string Condition { get; set; }

        /// <summary>
        /// ActualLocation and AdditionalData are copied too, but Equals ignores them, so a clone
        /// changed only in those still compares equal.
        /// </summary>
        public TracepointInfo Clone()
        {
            return new TracepointInfo(Identifier)
            {
                Location = Location,
                ActualLocation = ActualLocation,
                AdditionalData = AdditionalData,
                IsAlive = IsAlive,
                RawMessage = RawMessage,
                Condition = Condition
            };
        }

        public bool Equals(TracepointInfo other)
        {
            if (ReferenceEquals(null, other))
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Equals(Identifier, other.Identifier) && Equals(Location, other.Location) && IsAlive.Equals(other.IsAlive) && string.Equals(RawMessage, other.RawMessage) && string.Equals(Condition, other.Condition);
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // The exact runtime type is compared, so a subclass instance never equals a plain
            // TracepointInfo through this overload.
            if (obj.GetType() != GetType())
                return false;

            return Equals((TracepointInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Hashing only the identifier keeps the hash stable when mutable properties such
                // as IsAlive change. It stays consistent with Equals, which also requires equal
                // identifiers.
                return Identifier.GetHashCode();
            }
        }

        public override string ToString()
        {
            return
                $"Identifier: {Identifier}, Location: {Location}, IsAlive: {IsAlive}, RawMessage: {RawMessage}, Condition: {Condition}";
        }
    }
}
