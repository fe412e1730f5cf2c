using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.Precognition
{
    /// <summary>
    /// A set of methods (by symbol) that precognition may evaluate without asking.
    /// </summary>
    public interface IMethodRepository
    {
        bool Contains(ISymbol s);
    }
}
