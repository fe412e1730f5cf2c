using System;

namespace SolvaVex.Infrastructure.Decompilation
{
    /// <summary>
    /// What StackFramesCollector records about one managed frame: the method (name and token), where
    /// in its IL the frame stands, and which module it comes from.
    /// </summary>
    public class FrameMethodInfo
    {
        public string MethodName { get; set; }
        public int Token { get; set; }
        public uint ILOffset { get; set; }
        public string ModuleName { get; set; }
        public Guid ModuleMVID { get; set; }
        public bool IsTopFrame { get; set; }
    }
}
