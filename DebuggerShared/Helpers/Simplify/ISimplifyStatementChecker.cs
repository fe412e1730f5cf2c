using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Helpers.Simplify
{
    /// <summary>
    /// One rule a statement must pass before it is visualized; FailureReason tells the user why not.
    /// </summary>
    public interface ISimplifyStatementChecker
    {
        string FailureReason { get; }

        bool IsSupported(SyntaxNode statement, IEnumerable<ResolvedSyntaxNode> resolvedSubNodes);
    }
}
