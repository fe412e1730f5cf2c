using System;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Simplify
{
    /// <summary>
    /// A HUD that may show an exception over code; Simplify stays off the nodes it covers.
    /// </summary>
    public interface IExceptionHudAware
    {
        event EventHandler ExceptionHudUpdated;

        bool IsShowingExceptionOverNode(SyntaxNode syntaxNode);
    }
}
