/*
 * Accessibility levels a symbol can have, Public through Private.
 */
namespace Microsoft.CodeAnalysis.Shared.Utilities
{
    public enum SymbolVisibility
    {
        Public,
        Internal,
        Protected,
        Private
    }
}
