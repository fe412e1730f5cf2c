/*
 * An empty exception type, told apart from others only by its type.
 */
namespace DebuggerShared
{

    using ProfilingServerShared;

    public class FuncEvalTimedOutException : System.Exception
    {
    }
}
