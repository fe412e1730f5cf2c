namespace SolvaVex.CloudDebugger.Protocol
{
    /// <summary>
    /// A one-based line and column in a source file, as the debugger protocol carries it.
    /// </summary>
    public struct OzTextPosition
    {
        public OzTextPosition(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }

        public int Column { get; }
    }
}
