using System.Collections.Generic;
using DataValueSharedInterfaces;

namespace ProfilingServerShared
{
    public enum SpecializedDataValue
    {
        Normal, BooleanRedGreen
    }

    /// <summary>
    /// DataValue is used to represent objects seen in the debugger 
    /// it has methods to dump its sub-data values, primitive data types, 
    /// metadata about the value.
    /// </summary>
    public interface IDataValue
    {
        bool HasLazyLoadMembers { get; }
        bool RepresentsType { get; }
        bool IsNull { get; }
        bool RepresentsThrownException { get; }
        bool IsPrimitive { get; }
        IReadOnlyListBackPort<ProfilingServerShared.IDataValue> DataMembers { get; }
        object PrimitiveValue { get; }
        string DeclaredTypeReference { get; }
        string InternalName { get; }
        string ConcreteTypeReference { get; }
        string DisplayName { get; }
        IDataValue CastTo(string classFullyQualifiedName);
        IDataValue MakeSnapshotCopy(string snapshotName);
        IDataValue GetMemberForComparison(string memberName);
        bool IsInstanceOfAnonymousType { get; }
        IDataValue CastToConcreteType();

        // Keys are the child values custom expression code.
        Dictionary<string, IDataValue> SavedCustomExpressions { get; }
        bool HasDataMembers { get; }
        IDataValue ChangeDisplayName(string newName);
        IEnumerable<string> GetMembersNames();
        SpecializedDataValue SpecializedDataValue { get; }
        IDataValue ChangeSpecializedDataValue(SpecializedDataValue specializedDataValue);
    }
}
