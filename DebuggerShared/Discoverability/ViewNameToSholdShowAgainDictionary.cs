/*
 * Serializable map from each view name to a boolean flag, with no members of its own.
 */
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Discoverability
{
    public class ViewNameToSholdShowAgainDictionary : SerializableDictionary<string, bool>
    {
    }
}
