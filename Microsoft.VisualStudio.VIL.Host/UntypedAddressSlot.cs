/*
 * Lets an address slot be viewed as a native or narrower integer, or as void*, while still
 * pointing at the same target. It wraps a DefaultSlot address and a target type, given either
 * directly or as a built-in element type. Byte reads, null checks, virtual addresses and indirect
 * loads and stores are forwarded to the wrapped address. Conversions back to an integer or to
 * void* create new wrappers around the same inner address instead of nesting wrappers. Pointer
 * addition is done on the inner address and then converted back to this slot's integer width.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal class UntypedAddressSlot : DefaultSlot
    {
        private DefaultSlot m_addr;
        private Type m_type;
        /// <summary>
        /// The raw element type of m_type, used for width checks and integer conversions.
        /// </summary>
        private CorElementType m_corType;

        internal UntypedAddressSlot(Slot pointer, CorElementType targetType)
            : base(pointer.Host)
        {
            m_addr = pointer as DefaultSlot;
            m_type = m_addr.Host.TypeUniverse.GetBuiltInType(targetType);
            m_corType = targetType;
        }

        internal UntypedAddressSlot(Slot pointer, Type type)
            : base(pointer.Host)
        {
            m_addr = pointer as DefaultSlot;
            m_type = type;
            m_corType = Utility.GetRawElementType(m_type);
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            m_addr.GetBytes(buffer, bufferOffset, slotOffset, length);
        }

        public override string ToString()
        {
            return "Untyped Address: " + m_addr.ToString();
        }

        /// <summary>
        /// An address is truncated when its view type is narrower than a native pointer. For
        /// example, if the reported size of the element type is 4 while IntPtr.Size is 8, the value
        /// cannot be dereferenced or turned back into a pointer. Pointer and byref views always
        /// count as full width.
        /// </summary>
        private bool IsTruncated()
        {
            int valueSize;
            if (m_type.IsPointer || m_type.IsByRef)
            {
                valueSize = IntPtr.Size;
            }
            else
            {
                valueSize = PrimitiveImpl.GetSize(m_corType);
            }
            return valueSize < IntPtr.Size;
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[] { m_addr }; }
        }

        public override bool IsNull()
        {
            return m_addr.IsNull();
        }

        public override Slot LoadIndirect()
        {
            // Dereferencing is only allowed on full-width views; the read itself is done by the
            // wrapped address.
            Assert.Verify(!this.IsTruncated(), "Attempt to dereference truncated pointer");
            return m_addr.LoadIndirect();
        }

        public override void StoreIndirect(Slot value)
        {
            Assert.Verify(!this.IsTruncated(), "Attempt to dereference truncated pointer");
            m_addr.StoreIndirect(value);
        }

        public override Slot GetField(FieldInfo field)
        {
            // For native int and native uint views, reading the m_value field returns the address
            // as a void*, built from the field's own type universe, instead of the default field
            // read.
            if ((this.m_corType == CorElementType.ELEMENT_TYPE_I) || (this.m_corType == CorElementType.ELEMENT_TYPE_U))
            {
                if (String.Equals(field.Name, "m_value", StringComparison.Ordinal))
                {
                    Type ptrType = LmrPlumbing.GetTypeUniverseForType(field.DeclaringType).GetBuiltInType(CorElementType.ELEMENT_TYPE_VOID).MakePointerType();
                    return this.ConvertToPointer(ptrType);
                }
            }
            return base.GetField(field);
        }

        public override Slot ConvertToInteger(CorElementType integerType)
        {
            // An inner address that does not use pointer arithmetic semantics converts itself.
            // Otherwise the same width returns this, and any other width re-wraps the inner
            // address rather than this wrapper.
            if (!m_addr.UsesPointerArithmeticSemantics)
            {
                return m_addr.ConvertToInteger(integerType);
            }
            if (integerType == m_corType)
            {
                return this;
            }
            return new UntypedAddressSlot(m_addr, integerType);
        }

        public override VirtualAddress GetVirtualAddress()
        {
            return m_addr.GetVirtualAddress();
        }

        public override Slot PointerAdd(int offset)
        {
            Slot slot = m_addr;
            // A non-pointer inner address is first viewed as an sbyte pointer so that PointerAdd
            // can be applied to it.
            if (slot.GetTypeX().IsPointer == false)
            {
                Type pointerType = this.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_I1).MakePointerType();
                slot = slot.ConvertToPointer(pointerType);
            }
            // The sum is converted back to this slot's integer width, and a null sum is passed
            // through as null.
            DefaultSlot result = (DefaultSlot)slot.PointerAdd(offset);
            if (result != null)
            {
                return result.ConvertToInteger(m_corType);
            }
            return null;
        }

        protected internal override bool UsesPointerArithmeticSemantics
        {
            get { return true; }
        }

        public override Slot ConvertToPointer(Type pointerType)
        {
            // Converting to void* keeps the untyped view, returning this when it already is void*.
            // Any other pointer type is produced by the inner address.
            Assert.Verify(!IsTruncated(), "Attempt to convert truncated pointer back to pointer");
            if (DefaultHostUtility.IsVoidStar(pointerType))
            {
                if (DefaultHostUtility.IsVoidStar(this.m_type))
                {
                    return this;
                }
                return new UntypedAddressSlot(m_addr, pointerType);
            }

            return m_addr.ConvertToPointer(pointerType);
        }
    }
}
