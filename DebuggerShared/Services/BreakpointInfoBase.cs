/*
 * Common state of a breakpoint record: a required identifier, the requested location, the location
 * actually bound (which may be null), additional data and an enabled flag. Equality compares all
 * of these, while the hash uses only the identifier, so equal records always share a hash.
 */
using System;
using System.ComponentModel;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    public abstract class BreakpointInfoBase : IEquatable<BreakpointInfoBase>
    {
        public BreakpointInfoBase([NotNull] BreakpointIdentifier identifier)
        {
            // The null check guarantees Identifier is set, which GetHashCode relies on.
            if (identifier == null)
            {
                throw new ArgumentNullException("identifier");
            }
            Identifier = identifier;
        }

        public BreakpointIdentifier Identifier { get; private set; }

        public BreakpointLocation Location { get; set; }

        [CanBeNull]
        public FileLocation ActualLocation { get; set; }

        public BreakpointInfoAdditionalDataBase AdditionalData { get; set; }

        [DefaultValue(true)]
        public bool Enabled { get; set; }

        public bool Equals(BreakpointInfoBase other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Each field goes through the static object.Equals, so two nulls match; the
            // AdditionalData types shown here don't override Equals, so that part compares by
            // reference.
            return Equals(Identifier, other.Identifier) && Equals(Location, other.Location) && Equals(ActualLocation, other.ActualLocation) && Equals(AdditionalData, other.AdditionalData) && Equals(Enabled, other.Enabled);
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
            // The exact runtime type must match, so one subclass never equals another subclass
            // that holds the same fields.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((BreakpointInfoBase)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return Identifier.GetHashCode();
            }
        }

        public override string ToString()
        {
            return string.Format("Identifier: {0}, Location: {1}, ActuaLocation: {2}, AdditionalData: {3}, Enabled: {4}", Identifier, Location, ActualLocation, AdditionalData, Enabled);
        }
    }
}
