using System.Diagnostics;

namespace DebuggerShared.Visualizer.QuickAttach
{
    /// <summary>
    /// A row of the quick-attach search list. The name and id are read once, when the list is made.
    /// </summary>
    public class ProcessForSearchListBox : ISupportDebuggingState
    {
        public ProcessForSearchListBox(Process process, bool hasAttachedDebugger)
        {
            Process = process;
            ProcessName = process.ProcessName;
            Id = process.Id;
            IsInDebug = hasAttachedDebugger;
        }

        public Process Process { get; }

        public string ProcessName { get; }

        public int Id { get; }

        public string Title { get; set; }

        public bool IsInDebug { get; set; }
    }
}
