/*
 * Creates a HighlightCodeOnFocusedBehavior for a given Roslyn syntax node.
 */
using DebuggerShared.Commands.Menus;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.ContextActions
{
    public interface IBehaviorFactory
    {
        HighlightCodeOnFocusedBehavior Create(SyntaxNode node);
    }
}
