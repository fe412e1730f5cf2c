/*
 * Declares a single operation that takes a debugger command as a string and hands back a string
 * result.
 */
namespace DebuggerHost
{
    interface IDebuggerCommandExecutor
    {
        string Execute(string command);
    }
}
