/*
 * Describes one Visual Studio breakpoint or tracepoint as plain values, and defines how two such
 * descriptions compare. The full Equals compares every setting, including the inherited
 * identifier, both locations, the additional data and the enabled flag. GetHashCode uses only the
 * identifier, so equal objects always hash alike. Two static comparers give narrower equality: one
 * matches by identifier only, the other by Location only. Settings are kept as ints and strings,
 * so an instance can be compared and stored without holding any live debugger object.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace DebuggerShared.Services
{
    public class DebuggerBreakpointInfo : BreakpointInfoBase, IEquatable<DebuggerBreakpointInfo>
    {
        public DebuggerBreakpointInfo([NotNull] BreakpointIdentifier identifier)
            : base(identifier)
        {
        }

        /// <summary>
        /// Type, ConditionType and HitCountType hold EnvDTE enum values cast to int, as
        /// BreakpointInfoHelper fills them in.
        /// </summary>
        public int Type { get; set; }

        public int ConditionType { get; set; }

        public string Condition { get; set; }

        public string Language { get; set; }

        public int HitCountType { get; set; }

        public int HitCountTarget { get; set; }

        public bool BreakWhenHit { get; set; }

        public string Message { get; set; }

        public string FilterBy { get; set; }


        #region Equals & comparisons

        /// <summary>
        /// A single stateless instance returned by IdentifierComparer, shared by every caller.
        /// </summary>
        private static readonly IEqualityComparer<DebuggerBreakpointInfo> IdentifierComparerInstance =
            new IdentifierEqualityComparer();

        public bool Equals(DebuggerBreakpointInfo other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // Inherited members such as AdditionalData are compared with object.Equals, so their
            // own Equals overrides decide the result. For example, two infos with the same
            // identifier but different Condition text are not equal here, though
            // IdentifierComparer treats them as equal.
            return Equals(Identifier, other.Identifier) &&
                   Equals(Location, other.Location) &&
                   Equals(ActualLocation, other.ActualLocation) &&
                   Equals(AdditionalData, other.AdditionalData) &&
                   Type == other.Type &&
                   ConditionType == other.ConditionType &&
                   string.Equals(Condition, other.Condition) &&
                   string.Equals(Language, other.Language) &&
                   HitCountType == other.HitCountType &&
                   HitCountTarget == other.HitCountTarget &&
                   Enabled.Equals(other.Enabled) &&
                   BreakWhenHit.Equals(other.BreakWhenHit) &&
                   string.Equals(Message, other.Message) &&
                   string.Equals(FilterBy, other.FilterBy);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // An exact runtime type match is required, so a derived-class instance never equals a
            // base instance, which keeps the comparison symmetric.
            if (obj.GetType() != GetType())
                return false;

            return Equals((DebuggerBreakpointInfo) obj);
        }

        public override int GetHashCode()
        {
            // Only the identifier feeds the hash. Because Equals demands equal identifiers, equal
            // objects always share a hash, and editing a condition or message leaves the hash
            // unchanged.
            return Identifier.GetHashCode();
        }

        /// <summary>
        /// Gets an equality comparer that checks if the breakpoint info objects' Identifier 
        /// members are equal.
        /// </summary>
        public static IEqualityComparer<DebuggerBreakpointInfo> IdentifierComparer
        {
            get { return IdentifierComparerInstance; }
        }

        /// <summary>
        /// Gets an equality comparer that checks if the breakpoint info objects' Location 
        /// members are equal.
        /// </summary>
        public static IEqualityComparer<DebuggerBreakpointInfo> LocationComparer
        {
            get { return LocationComparerInstance; }
        }


        /// <summary>
        /// This comparer tolerates nulls: two nulls are equal, one null against an object is not,
        /// and differing runtime types never match.
        /// </summary>
        class IdentifierEqualityComparer : IEqualityComparer<DebuggerBreakpointInfo>
        {
            public bool Equals(DebuggerBreakpointInfo x, DebuggerBreakpointInfo y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null)
                    return false;
                if (y == null)
                    return false;
                if (x.GetType() != y.GetType())
                    return false;

                // The static object.Equals is used, so two null identifiers count as equal.
                return Equals(x.Identifier, y.Identifier);
            }

            public int GetHashCode(DebuggerBreakpointInfo obj)
            {
                // A null identifier hashes to 0, so such items can still go into hashed
                // collections.
                return obj.Identifier != null ? obj.Identifier.GetHashCode() : 0;
            }
        }

        /// <summary>
        /// All static initializers run before the class is first used, so declaring this after the
        /// property that returns it does no harm.
        /// </summary>
        private static readonly IEqualityComparer<DebuggerBreakpointInfo> LocationComparerInstance =
            new LocationEqualityComparer();

        /// <summary>
        /// Matches on Location alone and ignores ActualLocation, the identifier and every setting.
        /// Collections can then look up or deduplicate descriptions by where they are set.
        /// </summary>
        class LocationEqualityComparer : IEqualityComparer<DebuggerBreakpointInfo>
        {
            public bool Equals(DebuggerBreakpointInfo x, DebuggerBreakpointInfo y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null)
                    return false;
                if (y == null)
                    return false;
                if (x.GetType() != y.GetType())
                    return false;

                return Equals(x.Location, y.Location);
            }

            public int GetHashCode(DebuggerBreakpointInfo obj)
            {
                // A null Location hashes to 0, the same as the identifier comparer does.
                return obj.Location != null ? obj.Location.GetHashCode() : 0;
            }
        }

        #endregion
    }
}
