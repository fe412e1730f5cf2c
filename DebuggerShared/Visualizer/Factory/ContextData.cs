/*
 * Base for context data objects, holding the SolvaVexContext given at construction, which callers
 * can read but not replace.
 */
namespace DebuggerShared.Visualizer.Factory
{
    public abstract class ContextData
    {
        public ContextData(SolvaVexContext solvaVexContext)
        {
            SolvaVexContext = solvaVexContext;
        }

        public SolvaVexContext SolvaVexContext { get; private set; }
    }
}
