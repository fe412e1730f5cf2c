/*
 * Fetches a run of expressions beginning at start, with length given as unsigned.
 */
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Helpers
{
    public interface IFetchExpressionsCollectionRange
    {
        IVsDebugPropertyAbstraction[] GetExpressionsRange(int start, uint length);
    }
}
