/*
 * Stands in for a value read out of a field that holds it, so that code asking for the value's LMR
 * type gets the declared field type, while address, size, element type, casts and byte access
 * still come from the wrapped debuggee value.
 */
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A primitive value of the debuggee seen as the field of another type that holds it (IntPtr's
    /// single pointer field): every call goes to the value, only the type is the field's.
    /// </summary>
    internal class IntPtrFieldValue : ICorGenericValue
    {
        private readonly ICorValue m_value;
        private readonly Type m_fieldType;

        internal IntPtrFieldValue(ICorValue value, Type fieldType)
        {
            m_value = value;
            m_fieldType = fieldType;
        }

        public void AssertNotNeutered() { m_value.AssertNotNeutered(); }
        public CorAppDomain AppDomain { get { return m_value.AppDomain; } }
        public ulong Address { get { return m_value.Address; } }
        public bool IsSynthetic { get { return m_value.IsSynthetic; } }
        public int Size { get { return m_value.Size; } }
        /// <summary>
        /// This is the one member that answers from the wrapper, so LmrType and the Type property
        /// below can disagree: LmrType is the field's type, Type is the wrapped value's element
        /// type.
        /// </summary>
        public Type LmrType { get { return m_fieldType; } }
        public CorElementType Type { get { return m_value.Type; } }
        public ICorHeapValue CastToHeapValue() { return m_value.CastToHeapValue(); }
        public ICorArrayValue CastToArrayValue() { return m_value.CastToArrayValue(); }
        public ICorStringValue CastToStringValue() { return m_value.CastToStringValue(); }
        public ICorBoxValue CastToBoxValue() { return m_value.CastToBoxValue(); }
        public ICorObjectValue CastToObjectValue() { return m_value.CastToObjectValue(); }
        public ICorReferenceValue CastToReferenceValue() { return m_value.CastToReferenceValue(); }
        public ICorHandleValue CastToHandleValue() { return m_value.CastToHandleValue(); }
        /// <summary>
        /// Returns the wrapper and not the wrapped value's own cast, so a caller that casts to a
        /// generic value still sees the field's LmrType.
        /// </summary>
        public ICorGenericValue CastToGenericValue() { return this; }
        /// <summary>
        /// The bytes are the wrapped value's, reached through its own generic cast; the wrapper
        /// adds no conversion.
        /// </summary>
        public byte[] GetValueAsByteArray() { return m_value.CastToGenericValue().GetValueAsByteArray(); }
        public void SetValueAsByteArray(byte[] value) { m_value.CastToGenericValue().SetValueAsByteArray(value); }
    }
}
