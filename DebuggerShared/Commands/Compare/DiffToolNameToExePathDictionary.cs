/*
 * The diff tools the settings know: tool name to the path of its executable.
 */
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Commands.Compare
{
    public class DiffToolNameToExePathDictionary : SerializableDictionary<string, string>
    {
    }
}
