using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud
{
    /// <summary>
    /// A HUD that may draw an annotation above a statement's line, where Simplify would otherwise go.
    /// </summary>
    public interface IAnnotationAboveLineObserver
    {
        bool HasAnnotationAboveLine(SyntaxNode syntaxNode);
    }
}
