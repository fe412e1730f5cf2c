using System;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    /// <summary>
    /// One value to serialise in the debuggee: the expression it evaluates there (debugger type
    /// proxies already replaced), the value's own name to read the result back under, and how deep
    /// to follow the object graph. Equal requests share a cached result.
    /// </summary>
    public sealed class SerializeValueRequest : IEquatable<SerializeValueRequest>
    {
        public SerializeValueRequest(string hirarchyOfNameAndTypes, string name, int depth, string displaName)
        {
            Expression = hirarchyOfNameAndTypes ?? name;
            InternalName = name;
            ObjectGraphDepth = depth;
            DisplayName = displaName;
        }

        public string Expression { get; }

        public string InternalName { get; }

        public int ObjectGraphDepth { get; }

        public string DisplayName { get; }

        public bool Equals(SerializeValueRequest other)
        {
            return other != null && Expression == other.Expression && InternalName == other.InternalName && ObjectGraphDepth == other.ObjectGraphDepth;
        }

        public override bool Equals(object obj) => Equals(obj as SerializeValueRequest);

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Expression?.GetHashCode() ?? 0) * 397 ^ (InternalName?.GetHashCode() ?? 0)) * 397 ^ ObjectGraphDepth;
            }
        }
    }
}
