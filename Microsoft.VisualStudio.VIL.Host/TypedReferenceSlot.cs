/*
 * Models a typed reference as the referenced slot plus the type it refers to; the slot's own type
 * is the built-in typed-by-reference type. It is never null and lists the referenced slot as its
 * only child. It intercepts a method named GetPointerOnStack to wrap itself in a
 * TypedReferencePointerOnStackSlot, and all other calls go to DefaultSlot.
 */
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    internal class TypedReferenceSlot : DefaultSlot
    {
        private Slot m_slot;
        private Type m_type;
        private Type m_refType;

        internal TypedReferenceSlot(Slot slot, Type refType)
            : base(slot.Host)
        {
            m_slot = slot;
            m_refType = refType;
            m_type = slot.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_TYPEDBYREF);
        }

        internal Slot RefSlot 
        {
            get { return m_slot; }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[]{m_slot}; }
        }

        public override bool IsNull()
        {
            return false;
        }

        public override string ToString()
        {
            return "Typed reference: " + m_slot.ToString();
        }

        /// <summary>
        /// A value-type copy is a new wrapper over the same referenced slot and type, so the copy
        /// still points at the same target.
        /// </summary>
        public override Slot MakeValueTypeCopy()
        {
            return new TypedReferenceSlot(this.m_slot, this.m_refType);
        }

        internal override Slot TryExecute(VirtualMachine virtualMachine, MethodBase method, CallArgs callArguments, out bool useInterpreter)
        {
            // Matched by method name only, regardless of declaring type or visibility.
            if (method.Name.Equals("GetPointerOnStack"))
            {
                useInterpreter = false;
                return new TypedReferencePointerOnStackSlot(this);
            }
            return base.TryExecute(virtualMachine, method, callArguments, out useInterpreter);
        }
    }
}
