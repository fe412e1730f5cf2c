namespace Microsoft.CodeAnalysis.Shared.Extensions
{
    /// <summary>
    /// The icon of a symbol. Each kind with an accessibility holds Public, Protected, Private,
    /// Internal in that order, so GetGlyph moves from Public by a fixed offset.
    /// </summary>
    public enum Glyph
    {
        None,
        Assembly,
        ClassPublic, ClassProtected, ClassPrivate, ClassInternal,
        ConstantPublic, ConstantProtected, ConstantPrivate, ConstantInternal,
        DelegatePublic, DelegateProtected, DelegatePrivate, DelegateInternal,
        EnumPublic, EnumProtected, EnumPrivate, EnumInternal,
        EnumMember,
        Error,
        EventPublic, EventProtected, EventPrivate, EventInternal,
        ExtensionMethodPublic, ExtensionMethodProtected, ExtensionMethodPrivate, ExtensionMethodInternal,
        FieldPublic, FieldProtected, FieldPrivate, FieldInternal,
        InterfacePublic, InterfaceProtected, InterfacePrivate, InterfaceInternal,
        Keyword,
        Label,
        Local,
        MethodPublic, MethodProtected, MethodPrivate, MethodInternal,
        ModulePublic, ModuleProtected, ModulePrivate, ModuleInternal,
        Namespace,
        Operator,
        Parameter,
        PropertyPublic, PropertyProtected, PropertyPrivate, PropertyInternal,
        RangeVariable,
        StructurePublic, StructureProtected, StructurePrivate, StructureInternal,
        TypeParameter
    }
}
