/*
 * Looks a process up by id and returns null in place of any exception, such as when no process has
 * that id.
 */
using System.Diagnostics;

namespace DebuggerShared.Visualizer.Controller.DebugLaunchers
{
    public static class ProcessUtils
    {
        [DebuggerNonUserCode]
        public static Process TryGetProcess(int processId)
        {
            try
            {
                return Process.GetProcessById(processId);
            }
            catch
            {
                return null;
            }
        }
    }
}
