namespace SolvaVex.CloudDebugger.Protocol.State
{
    /// <summary>
    /// A stack frame as the debugger protocol carries it: the source file it stands in.
    /// </summary>
    public class StackFrameInfo
    {
        public string FilePath { get; set; }
    }
}
