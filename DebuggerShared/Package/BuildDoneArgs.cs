/*
 * Event data carrying whether a build finished successfully.
 */
namespace DebuggerShared.Package
{
    using System;

    public class BuildDoneArgs : EventArgs
    {
        public bool Success { get; set; }

        public BuildDoneArgs(bool success)
        {
            Success = success;
        }
    }
}
