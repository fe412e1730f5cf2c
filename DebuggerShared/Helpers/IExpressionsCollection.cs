/*
 * Indexed collection of debug property abstractions, with a count, member names and a type-proxy
 * flag.
 */
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Helpers
{
    public interface IExpressionsCollection
    {
        IVsDebugPropertyAbstraction GetExpressionByIndex(int index);
        int Count { get; }

        string[] GetMemberNames();

        bool IsGeneratedViaTypeProxy();
    }
}
