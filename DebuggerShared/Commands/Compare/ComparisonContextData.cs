/*
 * Carries what a compare menu action needs: the expression text, the subject value wrapped in a
 * Lazy so it is produced only when first read, and the candidate to compare it with. All three are
 * set once in the constructor.
 */
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;
using System;

namespace DebuggerShared.Commands.Compare
{
    public class ComparisonContextData : ContextData
    {
        public ComparisonContextData(SolvaVexContext solvaVexContext, string expression, Lazy<IDataValue> subject, ComparisonCandidate candidate) : base(solvaVexContext)
        {
            Expression = expression;
            Subject = subject;
            Candidate = candidate;

        }

        public string Expression { get; private set; }
        public Lazy<IDataValue> Subject { get; private set; }
        public ComparisonCandidate Candidate { get; private set; }
    }
}
