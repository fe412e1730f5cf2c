/*
 * Event data naming the Visual Studio window that is closing; the property stays settable.
 */
using EnvDTE;

namespace DebuggerShared.Services.EventArgs
{
    public class WindowClosingEventArgs: System.EventArgs
    {
        public Window ClosingWindow { get; set; }

        public WindowClosingEventArgs(Window closingWindow)
        {
            ClosingWindow = closingWindow;
        }
    }
}
