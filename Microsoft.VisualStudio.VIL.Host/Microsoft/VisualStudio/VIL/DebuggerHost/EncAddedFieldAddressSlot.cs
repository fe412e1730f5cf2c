using System;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Corresponds to a field that was added by EnC (Edit and Continue).
    /// </summary>
    internal class EncAddedFieldAddressSlot : BaseAddressSlot
    {
        private FieldInfo m_field;

        public EncAddedFieldAddressSlot(FieldInfo field, IHost host)
            : base(host)
        {
            m_field = field;
        }

        #region Slot methods

        public override string ToString()
        {
            return string.Format("Address of EnC added field {0}.{1}", m_field.DeclaringType, m_field.Name);
        }

        public override Type GetTypeX()
        {
            return m_field.FieldType.MakeByRefType();
        }

        public override Slot LoadIndirect()
        {
            // All EnC added fields are initialized to their default values
            Type type = m_field.FieldType;
            return Plumbing.GetGlobalContext(this).GetLocalContext().VM.GetDefaultValueForType2 (type);
        }

        public override void StoreIndirect(Slot value)
        {
            throw GetFieldAccessException();
        }

        public override Slot ConvertToInteger(CorElementType integerType)
        {
            throw GetFieldAccessException();
        }

        public override Slot ConvertToPointer(Type pointerType)
        {
            throw GetFieldAccessException();
        }

        private Exception GetFieldAccessException()
        {
            // We can't access EnC added fields at all because debugger hasn't provided an address for the field.
            return new CorDebugFailureException(unchecked((HResult)(int)0x80131342));
        }
        #endregion
    }
}
