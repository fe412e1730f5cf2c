/*
 * Wraps a raw native address together with its LMR pointer type so that the interpreter can read
 * through pointers obtained from host code. ConvertToPointer and PointerAdd return new slots
 * rather than changing this one. LoadIndirect marshals the pointed-to structure into a host object
 * and turns it into a slot through the factory, while stores through the pointer always throw.
 */
using System;
using System.Runtime.InteropServices;

namespace HostObjectSlot
{
    using Microsoft.VisualStudio.Debugger.Metadata;

	using Ilrun;

    internal class HostPointerSlot : BaseAddressSlot
    {
		nint m_addr;
        Microsoft.VisualStudio.Debugger.Metadata.Type m_type;
        HostObjectSlotFactory m_fac;

        internal HostPointerSlot(nint addr, Microsoft.VisualStudio.Debugger.Metadata.Type type, HostObjectSlotFactory fac): base(fac.Host)
        {
            m_addr = addr;
            m_type = type;
            m_fac = fac;
        }

        public override Microsoft.VisualStudio.Debugger.Metadata.Type GetTypeX()
        {
            return m_type;
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            // The bytes come from the address value itself, not from the memory it points to.
            Utility.GetSlotForObject(this.SlotFactory, m_addr).GetBytes(buffer, bufferOffset, slotOffset, length);
        }

        public override Slot ConvertToPointer(Microsoft.VisualStudio.Debugger.Metadata.Type pointerType)
        {
            return new HostPointerSlot(m_addr, pointerType, m_fac);
        }
        public override long GetAsPointerWorker()
        {
            return (long)m_addr;
        }
        public override Slot PointerAdd(int offset)
        {
            // The offset is added in bytes and is not scaled by the element size. For example,
            // address 0x1000 with offset 8 gives 0x1008.
            return new HostPointerSlot(new IntPtr((long)m_addr + offset), m_type, m_fac);
        }
        public override Slot LoadIndirect()
        {
			var hostType = HostAdapter.GetHostTypeFromLmrType(m_type.GetElementType());
			object hostObj = Marshal.PtrToStructure(m_addr, hostType);
			return m_fac.GetSlotForObject(hostObj, m_type.GetElementType());
        }
        public override void StoreIndirect(Slot value)
        {
            throw new AssertedInterpreterExecutionException("StoreIndirect() not supported for HostPointerSlot");
        }
    }
}
