/*
 * Covariant, read-only access to a tool window pane's typed content control.
 */
namespace DebuggerShared.Services.ToolWindows
{
    public interface IToolWindowPane<out TContentType>
    {
        TContentType ContentControl { get;}
    }
}
