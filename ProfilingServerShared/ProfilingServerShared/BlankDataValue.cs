/*
 * Supplies a base for debugger values that have nothing to show: each reports non-null,
 * non-primitive, no members and the type "System.Object". Subclasses supply only DisplayName and
 * ChangeDisplayName. The cast, snapshot and specialization methods return the same instance, so a
 * blank value passes through those calls unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProfilingServerShared
{
    public abstract class BlankDataValue : ProfilingServerShared.IDataValue
    {
        protected BlankDataValue()
        {
            // Each instance gets its own empty dictionary, so custom expressions saved on one
            // blank value are not seen on another; the private setter lets callers fill it but not
            // replace it.
            this.SavedCustomExpressions = new Dictionary<string, ProfilingServerShared.IDataValue>();
        }

        public abstract string DisplayName { get; }

        public bool IsNull
        {
            get { return false; }
        }

        public bool RepresentsThrownException
        {
            get { return false; }
        }

        public bool IsPrimitive
        {
            get { return false; }
        }

        public IReadOnlyListBackPort<IDataValue> DataMembers
        {
            // Each read builds a new empty collection with a Count of 0 and no items.
            get { return new EmptyDataMembersCollection(); }
        }

        public object PrimitiveValue
        {
            get { return null; }
        }

        public string DeclaredTypeReference
        {
            get { return "System.Object"; }
        }

        public virtual string InternalName
        {
            get { return string.Empty; }
        }

        public string ConcreteTypeReference
        {
            get { return "System.Object"; }
        }

        public override string ToString()
        {
            // Shows the display name; InvalidDataValue overrides this to show its error message
            // instead.
            return DisplayName;
        }

        public static string NotAvailableText { get { return "";} }

        abstract public ProfilingServerShared.IDataValue ChangeDisplayName(string newName);

        public IDataValue CastTo(string classFullyQualifiedName)
        {
            return this;
        }

        public IDataValue MakeSnapshotCopy(string snapshotName)
        {
            return this;
        }

        public bool IsInstanceOfAnonymousType
        {
            get { return false; }
        }

        public IDataValue CastToConcreteType()
        {
            return this;
        }

        public Dictionary<string, IDataValue> SavedCustomExpressions { get; private set; }

        public bool HasDataMembers
        {
            get { return false; }
        }

        public bool RepresentsType
        {
            get { return false; }
        }

        public bool HasLazyLoadMembers
        {
            get
            {
                return false;
            }

            set
            {
                // The value cannot be marked as lazily loaded, so any attempt to set this throws
                // NotSupportedException.
                throw new NotSupportedException();
            }
        }

        public IDataValue GetMemberForComparison(string memberName)
        {
            // Every lookup yields the shared MissingDataValue.Instance whatever memberName is,
            // which matches GetMembersNames returning no names.
            return MissingDataValue.Instance;
        }

        public IEnumerable<string> GetMembersNames()
        {
            return Enumerable.Empty<string>();
        }


        public ProfilingServerShared.SpecializedDataValue SpecializedDataValue
        {
            get { return ProfilingServerShared.SpecializedDataValue.Normal; }
        }

        public IDataValue ChangeSpecializedDataValue(ProfilingServerShared.SpecializedDataValue specializedDataValue)
        {
            return this;
        }
    }
}
