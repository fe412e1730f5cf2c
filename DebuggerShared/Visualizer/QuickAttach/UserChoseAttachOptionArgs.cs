using System;

namespace DebuggerShared.Visualizer.QuickAttach
{
    /// <summary>
    /// The process the user picked in the recent attachments list.
    /// </summary>
    public class UserChoseAttachOptionArgs : EventArgs
    {
        public UserChoseAttachOptionArgs(string processName)
        {
            ProcessName = processName;
        }

        public string ProcessName { get; }
    }
}
