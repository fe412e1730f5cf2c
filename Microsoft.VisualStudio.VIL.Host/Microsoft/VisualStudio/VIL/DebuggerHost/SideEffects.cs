/*
 * Side effects of an evaluation stay on the debugger's side until they are flushed: writes go to
 * a TargetBuffer2 that shadows the debuggee's memory (MemoryManager2 hands out addresses into it),
 * static fields go to one repository per app domain. SideEffectBag holds both; flushing commits
 * them to the debuggee, emptying forgets them. PersistentValue keeps a debuggee object alive (a
 * strong handle) across the debuggee running, and TargetAddressSlot is the interpreter's address
 * of a value that lives in the debuggee.
 */
using System;
using System.Collections.Generic;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// An address in the shadow of the debuggee's memory.
    /// </summary>
    internal interface IVirtualAddress
    {
        void ReadMemory(long offset, byte[] buffer, int bufferOffset, int length);
        void WriteMemory(byte[] bytes);
        Slot ReadReference();
        ObjectData ObjectData { get; set; }
    }

    /// <summary>
    /// What the interpreter keeps about a debuggee object beside its memory.
    /// </summary>
    internal class ObjectData
    {
        internal ExceptionStackTrace ExceptionStackTrace { get; set; }
    }

    internal static class VAUtility
    {
        /// <summary>
        /// The pointer-sized value at the address, as an address.
        /// </summary>
        internal static ulong ReadMemoryAsAddress(IVirtualAddress address)
        {
            byte[] bytes = new byte[IntPtr.Size];
            address.ReadMemory(0, bytes, 0, bytes.Length);
            return IntPtr.Size == 8 ? BitConverter.ToUInt64(bytes, 0) : BitConverter.ToUInt32(bytes, 0);
        }
    }

    internal class MemoryManager2
    {
        private readonly TargetBuffer2 m_buffer;

        internal MemoryManager2(GlobalContext context)
        {
            m_buffer = new TargetBuffer2(context);
        }

        internal TargetBuffer2 Buffer
        {
            get { return m_buffer; }
        }

        public IVirtualAddress GetVirtualAddressForCorValue(ICorValue value)
        {
            return new TargetVirtualAddress(m_buffer, value.Address, value);
        }

        public IVirtualAddress GetVirtualAddressForRawAddressRange(ulong address, int size)
        {
            return new TargetVirtualAddress(m_buffer, address, null);
        }

        /// <summary>
        /// The debuggee stopped again: what was read before may have changed.
        /// </summary>
        public void OnDebugTargetBreak()
        {
            m_buffer.Reset();
        }

        public void Reset()
        {
            m_buffer.Reset();
        }

        private sealed class TargetVirtualAddress : IVirtualAddress
        {
            private readonly TargetBuffer2 m_buffer;
            private readonly ulong m_address;
            private readonly ICorValue m_value;

            internal TargetVirtualAddress(TargetBuffer2 buffer, ulong address, ICorValue value)
            {
                m_buffer = buffer;
                m_address = address;
                m_value = value;
            }

            public void ReadMemory(long offset, byte[] buffer, int bufferOffset, int length)
            {
                m_buffer.ReadMemory(m_address + (ulong)offset, buffer, bufferOffset, length);
            }

            public void WriteMemory(byte[] bytes)
            {
                m_buffer.WriteMemory(m_address, bytes, 0, bytes.Length);
            }

            public Slot ReadReference()
            {
                return m_buffer.ReadReference(m_value);
            }

            public ObjectData ObjectData
            {
                get { return m_buffer.GetObjectDataForAddress(m_address); }
                set { m_buffer.SetObjectDataForAddress(m_address, value); }
            }
        }
    }

    internal class SideEffectBag : IDisposable
    {
        private readonly GlobalContext m_context;
        private readonly MemoryManager2 m_memoryManager;
        private readonly Dictionary<CorAppDomain, DebuggerContextStaticFieldRepository> m_staticFields =
            new Dictionary<CorAppDomain, DebuggerContextStaticFieldRepository>();

        internal SideEffectBag(GlobalContext context)
        {
            m_context = context;
            m_memoryManager = new MemoryManager2(context);
        }

        internal MemoryManager2 MemoryManager
        {
            get { return m_memoryManager; }
        }

        internal StaticFieldRepository GetStaticFieldRepository(VirtualAppDomain appDomain)
        {
            DebuggerContextStaticFieldRepository repository;
            if (!m_staticFields.TryGetValue(appDomain.AppDomain, out repository))
            {
                repository = new DebuggerContextStaticFieldRepository(m_context);
                m_staticFields.Add(appDomain.AppDomain, repository);
            }
            return repository;
        }

        /// <summary>
        /// Commits the buffered writes to the debuggee; false when some could not be.
        /// </summary>
        internal bool Flush()
        {
            return m_memoryManager.Buffer.Flush();
        }

        /// <summary>
        /// Forgets the evaluation's side effects without committing them.
        /// </summary>
        internal void Empty()
        {
            m_memoryManager.Buffer.Empty();
            DisposeStaticFields();
        }

        public void Dispose()
        {
            m_memoryManager.Buffer.Empty();
            DisposeStaticFields();
        }

        private void DisposeStaticFields()
        {
            foreach (DebuggerContextStaticFieldRepository repository in m_staticFields.Values)
            {
                repository.Dispose();
            }
            m_staticFields.Clear();
        }
    }

    /// <summary>
    /// A slot whose debuggee object is held by a strong handle, so it outlives the debuggee running.
    /// </summary>
    internal sealed class PersistentValue : IDisposable
    {
        private readonly ICorHandleValue m_handle;

        private PersistentValue(Slot slot, ICorHandleValue handle)
        {
            Slot = slot;
            m_handle = handle;
        }

        internal static PersistentValue Create(Slot slot)
        {
            ICorValueSlot valueSlot = slot as ICorValueSlot;
            if (valueSlot == null || slot.IsNull())
            {
                return new PersistentValue(slot, null);
            }
            ICorValue value = valueSlot.CorValue;
            ICorReferenceValue reference = value.CastToReferenceValue();
            if (reference != null)
            {
                value = reference.Dereference();
            }
            ICorHeapValue heapValue = value.CastToHeapValue();
            if (heapValue == null)
            {
                return new PersistentValue(slot, null);
            }
            ICorHandleValue handle = heapValue.CreateHandle(CorDebugHandleType.HANDLE_STRONG);
            return new PersistentValue(Plumbing.GetGlobalContext(handle).GetSlotForCorValue(handle), handle);
        }

        internal Slot Slot { get; }

        public void Dispose()
        {
            if (m_handle != null)
            {
                m_handle.Dispose();
            }
        }
    }

    /// <summary>
    /// The address of a value in the debuggee (a by-ref to it).
    /// </summary>
    internal class TargetAddressSlot : BaseAddressSlot, ICorValueSlot
    {
        private readonly ICorValue m_value;

        internal TargetAddressSlot(ICorValue value)
            : base(Plumbing.GetIHost(value.AppDomain))
        {
            m_value = value;
        }

        public ICorValue CorValue
        {
            get { return m_value; }
        }

        private GlobalContext GlobalContext
        {
            get { return Plumbing.GetGlobalContext(m_value); }
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        public override Type GetTypeX()
        {
            return m_value.LmrType.MakeByRefType();
        }

        /// <summary>
        /// What lies at the address: a pointer stays a pointer, a reference is followed (through the
        /// buffer, which holds the evaluation's writes), an object is a TargetStringSlot or
        /// TargetObjectSlot2, a box a copy of its value, and a primitive, enum or struct is read from
        /// the target's bytes.
        /// </summary>
        public override Slot LoadIndirect()
        {
            Type type = m_value.LmrType;
            if (type.IsPointer)
            {
                return new TargetPointerSlot(m_value);
            }
            if (m_value.CastToReferenceValue() != null)
            {
                return GlobalContext.MemoryManager.Buffer.ReadReference(m_value);
            }
            ICorBoxValue box = m_value.CastToBoxValue();
            if (box != null)
            {
                return SlotFactory.CreateBox(GlobalContext.GetSlotForCorValue(box.GetObject()));
            }
            if (!type.IsValueType)
            {
                ICorStringValue text = m_value.CastToStringValue();
                return text != null ? new TargetStringSlot((CorStringValue)text) : new TargetObjectSlot2(m_value);
            }
            if (type.IsPrimitive || type.IsEnum)
            {
                byte[] data = new byte[m_value.Size];
                BulkLoadIndirect(0, data, 0, data.Length);
                Slot primitive = Utility.GetPrimitiveSlotFromBytes(SlotFactory, type.IsEnum ? Utility.GetUnderlyingEnumType(type) : type, data);
                return type.IsEnum ? Utility.GetSlotForEnum(SlotFactory, type, primitive) : primitive;
            }
            return GlobalContext.GetSlotForStructCorValue(m_value.CastToObjectValue(), type);
        }

        public override void StoreIndirect(Slot value)
        {
            Type type = m_value.LmrType;
            if (type.IsValueType || type.IsPointer)
            {
                GlobalContext.MemoryManager.GetVirtualAddressForCorValue(m_value).WriteMemory(SlotDecoder.GetBytes(value));
            }
            else
            {
                GlobalContext.MemoryManager.Buffer.WriteReference(m_value, m_value.Address, value);
            }
        }

        public override void BulkLoadIndirect(int slotOffset, byte[] data, int offset, int length)
        {
            GlobalContext.MemoryManager.GetVirtualAddressForCorValue(m_value).ReadMemory(slotOffset, data, offset, length);
        }

        public override string ToString()
        {
            return "Address of debuggee value: " + m_value.LmrType;
        }
    }
}
