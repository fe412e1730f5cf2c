using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace DebuggerShared.Visualizer.QuickAttach
{
    /// <summary>
    /// Finds the titles of the visible top-level windows, so the quick-attach lists can tell
    /// processes of the same name apart.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ActiveProcessesInspector
    {
        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnumWindows(EnumWindowsProc callback, IntPtr lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowTextLength(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int maxCount);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);

        /// <summary>
        /// The title of each process's first visible, titled top-level window (in z-order), by
        /// process id. Processes without such a window are absent.
        /// </summary>
        public IDictionary<int, string> GetActiveProcesses()
        {
            var titles = new Dictionary<int, string>();
            EnumWindows((hWnd, lParam) =>
            {
                if (!IsWindowVisible(hWnd))
                {
                    return true;
                }
                var length = GetWindowTextLength(hWnd);
                if (length == 0)
                {
                    return true;
                }
                var text = new StringBuilder(length + 1);
                GetWindowText(hWnd, text, text.Capacity);
                uint processId;
                GetWindowThreadProcessId(hWnd, out processId);
                if (!titles.ContainsKey((int)processId))
                {
                    titles.Add((int)processId, text.ToString());
                }
                return true;
            }, IntPtr.Zero);
            return titles;
        }

        /// <summary>
        /// The process's window title from GetActiveProcesses, or an empty string (never null: the
        /// search filter reads it).
        /// </summary>
        public static string GetTitle(Process process, IDictionary<int, string> activeProcesses)
        {
            string title;
            return activeProcesses.TryGetValue(process.Id, out title) ? title : string.Empty;
        }
    }
}
