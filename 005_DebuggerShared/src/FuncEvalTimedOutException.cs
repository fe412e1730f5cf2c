namespace DebuggerShared
{
    using SolvaVex.Analysis.Triggers.Expressions;
    using Package.VisualizerShared.Debugging.Adapters;

    using ProfilingServerShared;

    public class FuncEvalTimedOutException : System.Exception
    {
    }
}
