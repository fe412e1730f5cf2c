/*
 * Immutable pair of a semantic model and a character offset in its tree, as DebuggerBreakParseData
 * builds it for the break position.
 */
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer
{
    public class SemanticPosition
    {
        public SemanticPosition(SemanticModel semanticModel, int debuggerPosition)
        {
            SemanticModel = semanticModel;
            DebuggerPosition = debuggerPosition;
        }

        public SemanticModel SemanticModel { get; }
        public int DebuggerPosition { get; }
    }
}
