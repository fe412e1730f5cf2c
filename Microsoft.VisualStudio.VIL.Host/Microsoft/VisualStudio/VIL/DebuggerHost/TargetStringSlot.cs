/*
 * Represents a target System.String by copying its text from the debuggee once at construction and
 * serving it from that copy. A field read tries ICorDebug first. When that fails, the length field
 * is answered from the cached text, and any other field goes through the string-specific field
 * address helper.
 */
using System;
using Ilrun;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;

namespace Microsoft.VisualStudio.VIL.DebuggerHost {
  /// <summary>
  /// This slot represents System.String objects in the target process.
  /// </summary>
  internal class TargetStringSlot : TargetObjectSlot2 {

    /// <summary>
    /// A cached read-only copy of the string.
    /// </summary>
    private string m_string;

    /// <summary>
    /// Name of the built-in String field for its us to access.
    /// </summary>
    private const string StringLengthFieldName = "m_stringLength";

    internal TargetStringSlot(CorStringValue value) : base(value.CastToObjectValue()) {
      // The copy is taken once, so later changes to the string in the target are not seen by this
      // slot.
      m_string = CorValue.CastToStringValue().String;
    }

    /// <summary>
    /// Reads the string value.
    /// </summary>
    /// <returns></returns>
    protected internal override string GetStringWorker() {
      return m_string;
    }

    /// <summary>
    /// See documentation in the base class.
    /// </summary>
    public override Slot GetField(FieldInfo field) {
      ICorValue value;
      // A successful ICorDebug read is wrapped in a slot by the global context. On failure, a
      // length read on the built-in string type comes from the cached copy, so "abc" yields 3.
      if (CorValue.CastToObjectValue().TryGetFieldValue(field, out value) == HResult.S_OK) {
        return GlobalContext.GetSlotForCorValue(value);
      }
      else if (Utility.IsBuiltInType(field.DeclaringType, CorElementType.ELEMENT_TYPE_STRING) &&
        field.Name.Equals(StringLengthFieldName)) {
        // We hit the special case - the string is not a user defined class and the fields
        // are not available in the metadata. We use an override read for the length
        Debug.Assert(m_string != null);

        return Utility.GetSlotForInteger(SlotFactory, m_string.Length);
      }
      else {
        // obtain the address of the field, then invoke LoadIndirect on the address
        return GetFieldAddress(field).LoadIndirect();
      }
    }

    /// <summary>
    /// Get the address of a field.
    /// </summary>
    public override Slot GetFieldAddress(FieldInfo field) {
      return DefaultHostUtility.GetFieldAddressOfString(this, field);
    }
  }
}
