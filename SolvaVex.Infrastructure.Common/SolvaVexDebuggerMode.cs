using System;

namespace SolvaVex.Infrastructure.Common
{
    /// <summary>
    /// Where the debugger code runs: inside the add-on in Visual Studio, in the cloud debugger, or
    /// in a warm-up run. Providers declare the modes they serve as a combination of these flags.
    /// </summary>
    [Flags]
    public enum SolvaVexDebuggerMode
    {
        UnderSolvaVex = 1,
        CloudDebugger = 2,
        Warmup = 4
    }
}
