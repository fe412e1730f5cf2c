/*
 * A native-integer typed slot that only wraps a TypedReferenceSlot and is produced when
 * GetPointerOnStack is called on one. It exposes the wrapped typed reference through
 * TypedReference and as its single child slot.
 */
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal class TypedReferencePointerOnStackSlot : DefaultSlot
    {
        private TypedReferenceSlot m_slot;
        private Type m_type;

        internal TypedReferencePointerOnStackSlot(TypedReferenceSlot slot)
            : base(slot.Host)
        {
            m_slot = slot;
            m_type = slot.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_I);
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[] { m_slot }; }
        }

        internal TypedReferenceSlot TypedReference
        {
            get { return m_slot; }
        }
    }
}
