/*
 * Holds the result of a branching analysis: the node or token predicted to run next, and a set of
 * syntax nodes marked as non-branching.
 */
using System.Collections.Immutable;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition
{
    internal class BranchingPrecognitionAnalysis
    {
        public SyntaxNodeOrToken PrecognitiveNextStatementToExecute { get; set; }
        public ImmutableArray<SyntaxNode> NonBranchingSyntaxNodes { get; set; }
    }
}
