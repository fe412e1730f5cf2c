using DebuggerShared.Helpers.Simplify;
using Microsoft.CodeAnalysis;

namespace DebuggerShared
{
    /// <summary>
    /// An enum value the extension computed: PrimitiveValue is the underlying number, Value the
    /// names as the debugger shows them (Red, A | B, or (E)5 when no name fits).
    /// </summary>
    internal class EnumDebugProperty : PrimitiveDebugProperty
    {
        private readonly INamedTypeSymbol _enumType;

        public EnumDebugProperty(INamedTypeSymbol enumType, object primitiveValue, string displayName = null)
            : base(primitiveValue, displayName ?? new DebuggerEnumValueFormatter().FormatEnum(enumType, primitiveValue, false))
        {
            _enumType = enumType;
            PrimitiveValue = primitiveValue;
        }

        public object PrimitiveValue { get; }

        public override string Value
        {
            get { return new DebuggerEnumValueFormatter().FormatEnum(_enumType, PrimitiveValue, false); }
            set { base.Value = value; }
        }

        public override string Type => _enumType.ToDisplayString();
    }
}
