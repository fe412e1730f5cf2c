/*
 * Pairs a Visual Studio command-group GUID string with a command id and gives the pair value
 * equality, so two identifiers built from the same text and number are interchangeable in
 * comparisons and hash-based collections.
 */
using System;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>
    /// Command identifier for VisualStudio command.
    /// </summary>
    public class VsCommandIdentifier : IEquatable<VsCommandIdentifier>
    {
        /// <summary>
        /// Unique identifier for command group.
        /// </summary>
        public String GUID { get; set; }

        /// <summary>
        /// Unique identifier for command within the group.
        /// </summary>
        public Int32 Index { get; set; }

        public VsCommandIdentifier(String guid, Int32 index)
        {
            GUID = guid;
            Index = index;
        }

        public override string ToString()
        {
            return String.Format("GUID: {0}", GUID);
        }

        public bool Equals(VsCommandIdentifier other)
        {
            return other != null && string.Equals(GUID, other.GUID) && Index == other.Index;
        }
        public override bool Equals(object obj)
        {
            // The exact type check means a subclass instance never equals a base-class instance.
            if (obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((VsCommandIdentifier)obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes both parts: a null GUID with Index 249 gives 0 * 397 ^ 249 = 249. The
                // setters are public, so changing a stored key later makes hash lookups miss it.
                return ((GUID != null ? GUID.GetHashCode() : 0) * 397) ^ Index;
            }
        }
    }
}
