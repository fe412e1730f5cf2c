/*
 * Internal class whose only member is an empty public constructor.
 */
namespace MS.Debuggers.DbgEng
{
    internal class DebugSymbolGroup
    {
        public DebugSymbolGroup()
        {

        }
    }
}
