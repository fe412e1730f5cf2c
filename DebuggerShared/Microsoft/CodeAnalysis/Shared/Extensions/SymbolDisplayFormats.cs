namespace Microsoft.CodeAnalysis.Shared.Extensions
{
    public static class SymbolDisplayFormats
    {
        /// <summary>
        /// A symbol's own name (with type parameters), keywords escaped: Red for an enum field.
        /// </summary>
        public static readonly SymbolDisplayFormat NameFormat = new SymbolDisplayFormat(
            globalNamespaceStyle: SymbolDisplayGlobalNamespaceStyle.Omitted,
            typeQualificationStyle: SymbolDisplayTypeQualificationStyle.NameOnly,
            genericsOptions: SymbolDisplayGenericsOptions.IncludeTypeParameters,
            miscellaneousOptions: SymbolDisplayMiscellaneousOptions.EscapeKeywordIdentifiers | SymbolDisplayMiscellaneousOptions.UseSpecialTypes);
    }
}
