/*
 * Pairs a tool window's typed content control with its host window frame.
 */
using Microsoft.VisualStudio.Shell.Interop;

namespace DebuggerShared.Services
{
    public interface IToolWindowPane<ContentType>
    {
        ContentType ContentControl { get; }
        IVsWindowFrame WindowFrame { get; }
    }
}
