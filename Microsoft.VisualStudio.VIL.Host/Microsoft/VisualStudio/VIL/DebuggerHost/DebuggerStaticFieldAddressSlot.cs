/*
 * Models the address of a static field as a by-ref slot: dereferencing reads through the static
 * field repository and storing writes through it, each with the VM of the current local context.
 */
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class DebuggerStaticFieldAddressSlot : BaseAddressSlot
    {
        private DebuggerContextStaticFieldRepository m_sfr;
        private FieldInfo m_field;

        internal DebuggerStaticFieldAddressSlot(DebuggerContextStaticFieldRepository sfr, FieldInfo field, IHost host)
            : base(host)
        {
            m_sfr = sfr;
            m_field = field;
        }

        /// <summary>
        /// The slot has no children; a new empty array is returned on every call.
        /// </summary>
        internal override System.Collections.Generic.ICollection<Slot> ChildSlots
        {
            get
            {
                // This slot is just an abstraction that allows us to read the address of a static field.
                return new Slot[0];
            }
        }

        public override string ToString()
        {
            return string.Format("Address of static field {0}.{1}", m_field.DeclaringType, m_field.Name);
        }

        /// <summary>
        /// A field of type Int32 gives Int32&amp;, a by-ref to the field's type.
        /// </summary>
        public override Type GetTypeX()
        {
            return m_field.FieldType.MakeByRefType();
        }

        public override Slot LoadIndirect()
        {
            return m_sfr.ReadStaticField(m_field, this.LocalContext.VM);
        }

        public override void StoreIndirect(Slot value)
        {
            m_sfr.WriteStaticField(m_field, value, this.LocalContext.VM);
        }

        /// <summary>
        /// Looked up on each access, not cached, so loads and stores use whichever local context is
        /// current at that moment.
        /// </summary>
        private LocalContext LocalContext
        {
            get
            {
                return m_sfr.GlobalContext.GetLocalContext();
            }
        }
    }
}
