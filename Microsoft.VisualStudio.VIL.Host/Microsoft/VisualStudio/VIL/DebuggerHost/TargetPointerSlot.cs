/*
 * Represents a pointer value in the debuggee: the ICorValue is the pointer variable itself. The
 * address it holds is read from target memory, IntPtr.Size bytes at the value's location, each
 * time it is needed rather than being cached. Loads and stores go through the memory manager's
 * virtual address for the CorValue, and only pointers to value types or to other pointers are
 * followed. Arithmetic and conversions compute an address and ask the slot factory for a new
 * pointer or integer slot instead of changing this one.
 */
using System;
using System.Text;
using Ilrun;
using System.Reflection.Adds;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A target pointer slot is a special slot indicating pointer to a value
    /// on the target process.
    /// </summary>
    internal class TargetPointerSlot : BaseAddressSlot, ICorValueSlot
    {
        /// <summary>
        /// Actual COM interface pointer to the Target object.
        /// </summary>
        private ICorValue m_value;

        /// <summary>
        /// Implementation of the CorValue property.
        /// </summary>
        public ICorValue CorValue
        {
            get { return m_value; }
        }

        /// <summary>
        /// returns the GlobalContext corresponding to the current process.
        /// </summary>
        internal GlobalContext GlobalContext
        {
            get { return Plumbing.GetGlobalContext(this.CorValue); }
        }

        /// <summary>
        /// Provide a TargetPointerSlot by given one ICorValue object.
        /// </summary>
        /// <param name="value">ICorValue pointing to the target.</param>
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
        internal TargetPointerSlot(ICorValue value) : base(Plumbing.GetIHost(value.AppDomain))
        {
            m_value = value;
        }

        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override Type GetTypeX()
        {
            // This is the pointer type itself, so GetElementType gives the pointed-to type that
            // loads and stores check.
            return m_value.LmrType;
        }

        /// <summary>
        /// Debugging string representation.
        /// </summary>
        public override string ToString()
        {
            return "Target pointer: " + GetTypeX();
        }

        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            // The bytes come from the held address as a native-sized unsigned integer, copying
            // length bytes from slotOffset. For example, on a 64-bit process, slotOffset 0 and
            // length 8 copy the whole address.
            Array.Copy(PrimitiveImpl.GetBytes(new PrimitiveValue((UIntPtr)GetAddressValue())), slotOffset, buffer, bufferOffset, length);
        }

        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override bool IsNull()
        {
            // Null means the held address is zero, read fresh from target memory on each call.
            return GetAddressValue() == 0;
        }

        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override void StoreIndirect(Slot value)
        {
            // Get the type the pointer points to.
            Type typeObject = GetTypeX().GetElementType();

            // Our slot model does not support synthetic pointers to the reference
            // notion as C++ dont have any such notion. We can revisit this decision 
            // at this layer but to get this feature implemented in the user interface
            // pointers to the reference notion has to be supported.
            if (!typeObject.IsValueType && !typeObject.IsPointer) {
                throw new InterpreterExecutionException("Synthetic pointers to reference types are not supported");
            }

            // Get the target representation.
            ICorValue pointedValue = (LoadIndirect() as ICorValueSlot).CorValue;

            // Get the target address.
            IVirtualAddress address = GlobalContext.MemoryManager.GetVirtualAddressForCorValue(pointedValue);

            // Retrieve bytes from value and write.
            byte[] bytes = SlotDecoder.GetBytes(value);
            // The pointed-to value is found by loading through this pointer first. The new value's
            // bytes are then written at that value's address, starting at its first byte.
            address.WriteMemory(bytes);
        }

        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override Slot LoadIndirect()
        {
            // the static type of the *pointer will be the componenttype of the pointer itself.
            // since CLR does not provide type info (static typing info) on the value that pointer
            // points to, LMR will create the types for sub pieces of the CLR value.  later those
            // types will be used to derive the static type of the value that this pointer points to.
            Type typeObject = GetTypeX().GetElementType();

            // Our slot model does not support synthetic pointers to the reference
            // notion as C++ dont have any such notion. We can revisit this decision 
            // at this layer but to get this feature implemented in the user interface
            // pointers to the reference notion has to be supported.
            if (!typeObject.IsValueType && !typeObject.IsPointer)
            {
                throw new InterpreterExecutionException("Synthetic pointers to reference types are not supported");
            }

            // The read starts at the memory manager's address for this pointer's CorValue and
            // follows the reference stored there.
            IVirtualAddress address = GlobalContext.MemoryManager.GetVirtualAddressForCorValue(CorValue);

            return address.ReadReference();
        }

        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override void BulkLoadIndirect(int slotOffset, byte[] data, int offset, int length)
        {
            // Bulk reads copy length bytes from slotOffset at that same address into data,
            // starting at offset.
            GlobalContext.MemoryManager.GetVirtualAddressForCorValue(CorValue).ReadMemory((long)slotOffset, data, offset, length);
        }

        /// <summary>
        /// Gets the virtual address for the address of this slot.
        /// </summary>
        /// <returns>The virtual address</returns>
        public override VirtualAddress GetVirtualAddress()
        {
            // Unlike the object slot, the address reported is the one the pointer holds, not where
            // the pointer itself lives.
            return new VirtualAddress(null, (long)GetAddressValue());
        }

        #region Type Coercion Operation
        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override long GetAsPointerWorker()
        {
            return (long)GetAddressValue();
        }

        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override Slot PointerAdd(int offset)
        {
          // The offset is a byte count, not scaled by the element size: held address 0x1000 plus 8
          // gives 0x1008. A negative int widens to a large ulong, so the unchecked sum wraps round
          // to a lower address, e.g. 0x1000 plus -4 gives 0xFFC.
          ulong value = (ulong)GetAsPointerWorker() + (ulong)offset;
          return SlotFactory.CreatePointerSlotFromAddress(CorValue.LmrType, value);
        }

        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override Slot ConvertToPointer(Type pointerType)
        {
            // Converting to the same pointer type returns this slot; any other type gets a new
            // slot at the same held address.
            if (pointerType.Equals(m_value.LmrType))
            {
                return this;
            }

            return SlotFactory.CreatePointerSlotFromAddress(pointerType, GetAddressValue());
        }

        /// <summary>
        /// See documentation in the base class.
        /// </summary>
        public override Slot ConvertToInteger(CorElementType integerType)
        {
            // The integer slot carries the held address untyped, tagged with the requested element
            // type.
            return SlotFactory.CreateUntypedAddressSlot(GetAddressValue(), integerType);
        }

        /// <summary>
        /// Gets the address of the already existing pointer slot. 
        /// We dont use GetAddress method as that has different semantics.
        /// </summary>
        private ulong GetAddressValue()
        {
            // This reads IntPtr.Size bytes at the CorValue's own address, which is the pointer
            // variable, and decodes them as the address it holds.
            return VAUtility.ReadMemoryAsAddress(
              GlobalContext.MemoryManager.GetVirtualAddressForRawAddressRange(CorValue.Address, IntPtr.Size));
        }
        #endregion

    }
}
