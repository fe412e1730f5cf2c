/*
 * Known is a fixed debugger value for tests. It wraps one plain object, reports it as primitive
 * unless it is null, and answers member lookups for comparison from a table that only With fills.
 * Every cast, copy or rename returns the same instance unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer;
using ProfilingServerShared;

namespace Tests.Analysis
{
    /// <summary>A value as the debugger gives it: a primitive, or null.</summary>
    internal class Known : IDataValue
    {
        private readonly object _value;
        private readonly Dictionary<string, IDataValue> _members = new Dictionary<string, IDataValue>();
        private Known(object value) { _value = value; }
        public static Known Of(object value) => new Known(value);
        /// <summary>
        /// The shared null value reports IsNull true and IsPrimitive false, and its type reference
        /// and display name are null and empty.
        /// </summary>
        public static readonly Known Null = new Known(null);

        /// <summary>An object whose one member has the given value.</summary>
        public static Known With(string member, object value)
        {
            // With wraps a fresh plain object, so the result counts as primitive and shows
            // "System.Object". Its one member can be reached only through GetMemberForComparison
            // and GetMembersNames; DataMembers stays null.
            var known = new Known(new object());
            known._members[member] = Of(value);
            return known;
        }

        public bool HasLazyLoadMembers => false;
        public bool RepresentsType => false;
        public bool IsNull => _value == null;
        public bool RepresentsThrownException => false;
        public bool IsPrimitive => _value != null;
        public IReadOnlyListBackPort<IDataValue> DataMembers => null;
        public object PrimitiveValue => _value;
        /// <summary>
        /// The type name comes from the runtime type: Of(3) gives "System.Int32" for both the
        /// declared and the concrete type.
        /// </summary>
        public string DeclaredTypeReference => _value?.GetType().FullName;
        public string InternalName => null;
        public string ConcreteTypeReference => DeclaredTypeReference;
        public string DisplayName => Convert.ToString(_value);
        public IDataValue CastTo(string classFullyQualifiedName) => this;
        public IDataValue MakeSnapshotCopy(string snapshotName) => this;
        /// <summary>
        /// An unknown member name gives null instead of throwing.
        /// </summary>
        public IDataValue GetMemberForComparison(string memberName) => _members.TryGetValue(memberName, out var member) ? member : null;
        public bool IsInstanceOfAnonymousType => false;
        public IDataValue CastToConcreteType() => this;
        public Dictionary<string, IDataValue> SavedCustomExpressions { get; } = new Dictionary<string, IDataValue>();
        public bool HasDataMembers => false;
        public IDataValue ChangeDisplayName(string newName) => this;
        public IEnumerable<string> GetMembersNames() => _members.Keys;
        public SpecializedDataValue SpecializedDataValue => SpecializedDataValue.Normal;
        public IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue) => this;
    }
}
