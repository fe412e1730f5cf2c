/*
 * Event data for a finished expression analysis, holding a success flag and an analysis of
 * caller-chosen type. Both are fixed at construction.
 */
using System;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    internal class ExpressionAnalyzedEventArgs<TAnalysis> : EventArgs
    {
        public ExpressionAnalyzedEventArgs(bool succeeded, TAnalysis analysis)
        {
            Succeeded = succeeded;
            Analysis = analysis;
        }

        public bool Succeeded { get; private set; }

        public TAnalysis Analysis { get; private set; }
    }
}
