/*
 * Identifies a breakpoint by a marker string plus a GUID, and gives it value equality, so two
 * instances built from the same pair compare and hash alike and can serve as dictionary keys. The
 * data-contract attributes let the pair be serialized, and the private setters keep it fixed after
 * construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    [DataContract]
    public class BreakpointIdentifier : IEquatable<BreakpointIdentifier>
    {
        /// <summary>
        /// Both parts are required: a blank or whitespace marker, or Guid.Empty, throws
        /// ArgumentException before anything is stored.
        /// </summary>
        public BreakpointIdentifier([NotNull] string marker, Guid guid)
        {
            if (String.IsNullOrWhiteSpace(marker))
            {
                throw new ArgumentException("The breakpoint's marker cannot be empty!", "marker");
            }

            if (guid == Guid.Empty)
            {
                throw new ArgumentException("The breakpoint's GUID cannot be empty!", "guid");
            }

            Marker = marker;
            Guid = guid;
        }

        [DataMember]
        public string Marker { get; private set; }

        [DataMember]
        public Guid Guid { get; private set; }

        public bool Equals(BreakpointIdentifier other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Marker is compared ordinally and case-sensitively, so markers that differ only in
            // case are different breakpoints.
            return string.Equals(Marker, other.Marker) && Guid.Equals(other.Guid);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((BreakpointIdentifier)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes both parts, and unchecked lets the multiply wrap on overflow instead of
                // throwing; for example, a marker hash of 1 gives 397 XOR the GUID's hash.
                return (Marker.GetHashCode() * 397) ^ Guid.GetHashCode();
            }
        }

        public static bool operator ==(BreakpointIdentifier left, BreakpointIdentifier right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(BreakpointIdentifier left, BreakpointIdentifier right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            return string.Format("Marker: {0}, Guid: {1}", Marker, Guid);
        }
    }
}
