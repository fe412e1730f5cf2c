/*
 * Collects the outcome of visualizing one syntax node: whether it worked, why not, which nodes
 * went unevaluated and which expressions got values.
 */
using System.Collections.Generic;
using DebuggerShared.Helpers;
using Microsoft.CodeAnalysis;

namespace SafeDebuggerShared.Helpers
{
    public class StatementVisualizationResult
    {
        public StatementVisualizationResult(SyntaxNode expressionBeingVisualized)
        {
            ExpressionBeingVisualized = expressionBeingVisualized;
            // Starts as succeeded with empty lists; the lists can be filled but not replaced.
            Succeeded = true;
            UnevaluatedNodes = new List<SyntaxNode>();
            ExpressionValues = new List<ExpressionWithValue>();
        }

        public SyntaxNode ExpressionBeingVisualized { get; private set; }

        public bool Succeeded { get; set; }
        public bool IsMissingDueToConflictingDebuggerOptions { get; set; }
        public string FailureReason { get; set; }
        public IList<SyntaxNode> UnevaluatedNodes { get; private set; }
        public IList<ExpressionWithValue> ExpressionValues { get; private set; }
    }
}
