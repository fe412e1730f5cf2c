using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Helpers.Simplify
{
    /// <summary>
    /// Supplies the value a call, property getter, operator or conversion (s) at node n returns,
    /// without the visitor running it; null when the value can't be had.
    /// </summary>
    public interface IInvocationResultObtainer
    {
        IDataValue GetInvocationReturnValue(SemanticModel model, ISymbol s, SyntaxNode n);
    }
}
