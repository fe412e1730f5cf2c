/*
 * Base class for values that wrap another IDataValue. Most members pass straight through to the
 * wrapped value, but a few always report fixed answers: not a thrown exception, an empty internal
 * name, Normal specialization and no lazy-load members. ChangeSpecializedDataValue also returns
 * the decorator itself. Subclasses pass the wrapped value to the constructor and read it back
 * through Other.
 */
using System.Collections.Generic;
using ProfilingServerShared;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    public abstract class DataValueDecorator : IDataValue
    {
        protected DataValueDecorator(IDataValue other)
        {
            Other = other;
        }

        /// <summary>
        /// Set only by the constructor, so a decorator wraps the same value for its whole life.
        /// </summary>
        protected IDataValue Other { get; private set; }

        #region Forwarding Implementation
        public bool RepresentsType { get { return Other.RepresentsType; } }
        public bool IsNull { get { return Other.IsNull; } }
        /// <summary>
        /// Always false, whatever the wrapped value reports.
        /// </summary>
        public bool RepresentsThrownException { get { return false; } }
        public bool IsPrimitive { get { return Other.IsPrimitive; } }
        public IReadOnlyListBackPort<IDataValue> DataMembers { get { return Other.DataMembers; } }
        public object PrimitiveValue { get { return Other.PrimitiveValue; } }
        public string DeclaredTypeReference { get { return Other.DeclaredTypeReference; } }
        /// <summary>
        /// Always empty and never taken from the wrapped value.
        /// </summary>
        public string InternalName { get { return string.Empty; } }
        public string ConcreteTypeReference { get { return Other.ConcreteTypeReference; } }
        public string DisplayName { get { return Other.DisplayName; } }
        public IDataValue CastTo(string classFullyQualifiedName) { return Other.CastTo(classFullyQualifiedName); }
        public IDataValue MakeSnapshotCopy(string snapshotName) { return Other.MakeSnapshotCopy(snapshotName); }
        public IDataValue GetMemberForComparison(string memberName) { return Other.GetMemberForComparison(memberName); }
        public bool IsInstanceOfAnonymousType { get { return Other.IsInstanceOfAnonymousType; } }
        public IDataValue CastToConcreteType() { return Other.CastToConcreteType(); }
        public Dictionary<string, IDataValue> SavedCustomExpressions { get { return Other.SavedCustomExpressions; } }
        public bool HasDataMembers { get { return Other.HasDataMembers; } }
        /// <summary>
        /// Always Normal. ChangeSpecializedDataValue cannot alter it either.
        /// </summary>
        public SpecializedDataValue SpecializedDataValue { get { return SpecializedDataValue.Normal; } }
        /// <summary>
        /// Returns whatever the wrapped value returns, so the result is not wrapped in this
        /// decorator again.
        /// </summary>
        public IDataValue ChangeDisplayName(string newName) { return Other.ChangeDisplayName(newName); }
        public IEnumerable<string> GetMembersNames() { return Other.GetMembersNames(); }
        #endregion Forwarding Implementation

        public override string ToString()
        {
            return Other.ToString();
        }

        /// <summary>
        /// Ignores the argument and hands back this same instance.
        /// </summary>
        public IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue)
        {
            return this;
        }

        /// <summary>
        /// Reads as false; assigning any value throws NotSupportedException.
        /// </summary>
        public bool HasLazyLoadMembers
        {
            get { return false; }
            set { throw new System.NotSupportedException(); }
        }
    }
}
