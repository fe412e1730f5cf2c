using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Helpers.JsonSerializedDebugValues
{
    public static class TypeNameExtensions
    {
        /// <summary>
        /// A type name (as the serialized values or the debugger give it) of a compiler-generated anonymous type:
        /// "&lt;&gt;f__AnonymousType0`2[...]" or "&lt;Anonymous Type&gt;".
        /// </summary>
        public static bool IsAnonymousType(this string typeName)
        {
            return typeName != null
                   && (typeName == Consts.AnonymousTypeDebuggerString
                       || typeName.StartsWith("<>") && typeName.Contains("AnonymousType"));
        }
    }
}
