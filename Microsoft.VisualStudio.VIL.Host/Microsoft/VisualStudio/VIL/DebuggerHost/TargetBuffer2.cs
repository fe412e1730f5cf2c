using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ilrun;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class TargetBuffer2
    {
        // The way that the buffer works is really quite simple.  We divide
        // the entire address space in pointer-sized increments.  For each packet
        // of pointer-sized bytes we create an IMemoryData object that refers to that
        // memory.  Some IMemoryData objects track changes to a reference
        // and when flushed they commit back true reference assignments in
        // the target.  Other IMemoryData objects track primitive changes 
        // assignments and we commit them back to the target directly.
        internal TargetBuffer2(GlobalContext context)
        {
            m_context = context;
        }

        internal int Version
        {
            get { return m_version; }
        }

        [Conditional("DEBUG")]
        public void AssertNoNeuteredObjects()
        {
        }

        public void ReadMemory(ulong bufferOffset, byte[] array, int arrayOffset, int length)
        {
            ReadWriteMemory(bufferOffset, array, arrayOffset, length, false);
        }

        public void WriteMemory(ulong bufferOffset, byte[] array, int arrayOffset, int length)
        {
            ReadWriteMemory(bufferOffset, array, arrayOffset, length, true);
        }

        internal bool IsNullReference(ICorValue cv)
        {
            IMemoryData memoryDataForAddressIfAlreadyLoaded = GetMemoryDataForAddressIfAlreadyLoaded(cv.Address);
            if (memoryDataForAddressIfAlreadyLoaded != null)
            {
                // We are peeking into a buffer to see whether an already known (loaded) segment of memory
                // represents a null reference. If it is not loaded, the value itself is asked.
                return memoryDataForAddressIfAlreadyLoaded.IsNullReference();
            }
            else
            {
                return cv.CastToReferenceValue().IsNull;
            }
        }

        public Slot ReadReference(ICorValue cv)
        {
            return GetMemoryDataForAddress(cv.Address, cv, null).ReadReference(cv.LmrType, m_context);
        }

        public void WriteReference(ICorValue referenceValue, ulong offset, Slot slot)
        {
            GetMemoryDataForAddress(offset, referenceValue, slot).WriteReference(slot);
            IncrementVersion();
        }

        private void ReadWriteMemory(ulong bufferOffset, byte[] array, int arrayOffset, int length, bool fWrite)
        {
            int dataSize = IntPtr.Size;
            int startChunkNum = (int) (bufferOffset%(ulong) dataSize);

            // Read the partial first chunk if any
            if (startChunkNum != 0)
            {
                int n = Math.Min(dataSize - startChunkNum, length);
                ReadWritePartialChunk(bufferOffset, array, arrayOffset, n, fWrite);
                bufferOffset += (ulong) n;
                arrayOffset += n;
                length -= n;
            }

            if (length > 0)
            {
                if (length >= dataSize)
                {
                    if (fWrite)
                    {
                        WriteMemoryInternal(bufferOffset, array, arrayOffset, (length/dataSize)*dataSize);
                    }
                    else
                    {
                        ReadMemoryInternal(bufferOffset, array, arrayOffset, (length/dataSize)*dataSize);   
                    }
                }

                if (length%dataSize != 0)
                {
                    int n = length%dataSize;
                    ReadWritePartialChunk(bufferOffset + (ulong) (length - length%dataSize), array,
                        arrayOffset + (length - length%dataSize), n, fWrite);
                }
            }
        }

        private void ReadWritePartialChunk(ulong addr, byte[] array, int arrayOffset, int numBytesToCopy, bool fWrite)
        {
            ulong startChunkNum = addr%(ulong) IntPtr.Size;
            ulong startChunkAddr = addr - startChunkNum;

            byte[] dataToPutInReadBuffer = new byte[IntPtr.Size];
            ReadMemoryInternal(startChunkAddr, dataToPutInReadBuffer, 0, dataToPutInReadBuffer.Length);

            // Do the read or write and then write the chunk back out to the target as appropriate
            if (fWrite)
            {
                Array.Copy(array, arrayOffset, dataToPutInReadBuffer, (int) startChunkNum, numBytesToCopy);
                WriteMemoryInternal(startChunkAddr, dataToPutInReadBuffer, 0, dataToPutInReadBuffer.Length);
            }
            else
            {
                Array.Copy(dataToPutInReadBuffer, (int) startChunkNum, array, arrayOffset, numBytesToCopy);
            }
        }

        private void ReadMemoryInternal(ulong bufferOffset, byte[] array, int arrayOffset, int length)
        {
            List<IMemoryData> memoryData = GetMemoryDataForAddressRange(bufferOffset, length);
            for (int chunk = 0; chunk < memoryData.Count; chunk++)
            {
                // Hit the buffer or the target to get the memory
                memoryData[chunk].ReadBytes(array, arrayOffset + (chunk*IntPtr.Size));
            }
        }

        private void WriteMemoryInternal(ulong bufferOffset, byte[] array, int arrayOffset, int length)
        {
            List<IMemoryData> memoryData = GetMemoryDataForAddressRange(bufferOffset, length);
            for (int chunk = 0; chunk < memoryData.Count; chunk++)
            {
                memoryData[chunk].WriteBytes(array, arrayOffset + (chunk*IntPtr.Size));
            }
            IncrementVersion();
        }

        private IMemoryData GetMemoryDataForAddressIfAlreadyLoaded(ulong bufferOffset, bool cloneFromParentBuffer = false)
        {
            IMemoryData result;
            if (m_memoryData.TryGetValue(bufferOffset, out result))
                return result;
            else
                return null;
        }

        internal ObjectData GetObjectDataForAddress(ulong addr)
        {
            ObjectData result;
            if (m_objectData.TryGetValue(addr, out result) == false)
                return null;

            return result;
        }

        internal void SetObjectDataForAddress(ulong addr, ObjectData value)
        {
            m_objectData[addr] = value;
        }

        private List<IMemoryData> GetMemoryDataForAddressRange(ulong bufferOffset, int length)
        {          
            ulong step = (ulong) IntPtr.Size;
            List<IMemoryData> memList = new List<IMemoryData>();
            ulong i = bufferOffset;
            ulong j = bufferOffset;
            while (j < bufferOffset + (ulong) length)
            {
                IMemoryData memData = GetMemoryDataForAddressIfAlreadyLoaded(j, true);
                if (memData != null)
                {
                    //
                    // This address has already been loaded (because we need to maintain changes).
                    // Put everything before it in a big buffer.
                    // 
                    if (j > i)
                    {
                        memList.AddRange(CreateByteMemoryDataFromProcess(i, (int) (j - i)));
                    }
                    memList.Add(memData);
                    i = j + step;
                }
                j += step;
            }
            if((j - step >= i))
                memList.AddRange(CreateByteMemoryDataFromProcess(i, (int)(j - i)));

            return memList;
        }

        private IMemoryData GetMemoryDataForAddress(ulong bufferOffset, ICorValue value, Slot refValue)
        {
            Debug.Assert(value != null || refValue != null);

            IMemoryData result;
            if (m_memoryData.TryGetValue(bufferOffset, out result) == false)
            {
                if (value != null && value.CastToReferenceValue() != null)
                {
                    result = CreateReferenceDataFromCorValue(value);
                }
                else if (refValue != null)
                {
                    result = new RefMemoryData(value, refValue);
                }
                else
                {
                    result = CreateByteMemoryDataFromProcess(bufferOffset, IntPtr.Size)[0];
                }

                if (value == null || (value.Address != 0 && value.CastToHandleValue() == null))
                    m_memoryData[bufferOffset] = result;
            }

            return result;
        }

        private static IMemoryData CreateReferenceDataFromCorValue(ICorValue value)
        {
            Slot slot = GetSlotForReferenceValue(value);
            return new RefMemoryData(value, slot);
        }

        private static Slot GetSlotForReferenceValue(ICorValue value)
        {
            ICorReferenceValue refValue = value.CastToReferenceValue();
            if (refValue.IsNull)
            {
                return Plumbing.GetIHost(value.AppDomain).SlotFactory.CreateNullReference(value.LmrType);
            }
            if (refValue.Type == CorElementType.FunctionPointer)
            {
                return new TargetPointerSlot(value);
            }

            // Dereference the value to access the data we think it's pointing at.
            ICorValue pointedToValue = refValue.Dereference();

            Slot result;
            switch (value.Type)
            {
                case CorElementType.Byref:
                    result = new TargetAddressSlot(pointedToValue);
                    break;

                case CorElementType.String:
                case CorElementType.Pointer:
                case CorElementType.ValueType:
                case CorElementType.Class:
                case CorElementType.Array:
                case CorElementType.Object:
                case CorElementType.SzArray:
                    result = ((Slot)new TargetAddressSlot(pointedToValue)).LoadIndirect();
                    break;

                default:
                    throw new NotSupportedException();
            }
            return result;
        }

        private List<IMemoryData> CreateByteMemoryDataFromProcess(ulong bufferOffset, int length)
        {
            List<IMemoryData> dataList = new List<IMemoryData>();

            byte[] dataInRange = new byte[length];
            m_context.CorProcess.ReadMemory(bufferOffset, dataInRange);

            for (int i = 0; i < dataInRange.Length; i += IntPtr.Size)
            {
                ByteMemoryData memoryData = new ByteMemoryData(dataInRange, i, bufferOffset + (ulong) i, false);
                m_memoryData.Add(bufferOffset + (ulong) i, memoryData);
                dataList.Add(memoryData);
            }

            return dataList;
        }

        private void IncrementVersion()
        {
            m_version++;
        }

        internal void Reset()
        {
            m_objectData.Clear();
            m_memoryData.Clear();
            IncrementVersion();
        }

        internal void Empty()
        {
            m_memoryData.Clear();
        }

        #region Flush
		
        internal bool Flush()
        {
            try
            {
                return FlushImpl();
            }
            catch (COMException e)
            {
                throw new CorDebugFailureException((HResult) e.GetErrorCode());
            }
        }

        private bool FlushImpl()
        {
            // When we flush the target buffer, we first flush out the byte data.  References
            // need a func eval and we don't necessarly know if the target is in a good
            // state to perform a Func eval.  To figure that out we go ahead and flush
            // all the byte data and then try the references
            LocalContext local = m_context.GetLocalContextNoThrow();
            CorThread threadForFuncEval = (local != null) ? local.ActiveThread : null;
            bool remainingCanFlush = true;
            foreach (KeyValuePair<ulong, IMemoryData> pair in m_memoryData)
            {
	            remainingCanFlush = pair.Value.CanFlush(threadForFuncEval, m_context);
                if (remainingCanFlush == false)
                    break;
            }
            if (remainingCanFlush)
            {
                List<RefMemoryData> referencesThatNeedFuncEval = new List<RefMemoryData>();
                byte[] writeBuffer = null;
                int totalWriteBufferLen = 0;
                ulong firstWrittenAddress = 0;
                ulong nextAddress = 0;
                foreach (KeyValuePair<ulong, IMemoryData> pair in m_memoryData)
                {
                    RefMemoryData refMemData = pair.Value as RefMemoryData;
                    if (refMemData != null)
                    {
                        if (refMemData.CanFlushInPhase1())
                        {
                            refMemData.Flush(pair.Key, m_context.CorProcess);
                        }
                        else
                        {
                            referencesThatNeedFuncEval.Add(refMemData);    
                        }                        
                    }
                    else if (pair.Value.IsDirty())
                    {
                        firstWrittenAddress = pair.Key;
                        writeBuffer = new byte[IntPtr.Size];
                        totalWriteBufferLen = 0;
                        nextAddress = pair.Key;
                        do
                        {
                            IMemoryData data = m_memoryData[nextAddress];
                            byte[] bytes = data.GetData();
                            if (totalWriteBufferLen + bytes.Length > writeBuffer.Length)
                            {
                                Array.Resize(ref writeBuffer, Math.Max(writeBuffer.Length*2, totalWriteBufferLen + bytes.Length));
                            }
                            Array.Copy(bytes, 0, writeBuffer, totalWriteBufferLen, bytes.Length);
                            totalWriteBufferLen += bytes.Length;
                            data.SetIsDirty(false);
                            nextAddress += (ulong)IntPtr.Size;
                        } while (m_memoryData.ContainsKey(nextAddress) && m_memoryData[nextAddress].IsDirty() && !(m_memoryData[nextAddress] is RefMemoryData));
                        Array.Resize(ref writeBuffer, totalWriteBufferLen);
                        m_context.CorProcess.WriteMemory(firstWrittenAddress, writeBuffer);
                    }
                }
                if (referencesThatNeedFuncEval.Count > 0)
                {
                    m_memoryData.Clear();
                    List<PersistentValue> persistentList = new List<PersistentValue>(referencesThatNeedFuncEval.Count);
                    foreach (RefMemoryData refMemData in referencesThatNeedFuncEval)
                    {
                        persistentList.Add(PersistentValue.Create(refMemData.ValueSlot));    
                    }

                    try
                    {
                        CorValueMarshaler marshaller = new CorValueMarshaler(threadForFuncEval.CreateEval(), false);
                        foreach (RefMemoryData refMemData in referencesThatNeedFuncEval)
                        {
                            refMemData.Phase2Flush(marshaller);
                        }
                    }
                    catch (RealFuncEvalException)
                    {
                        return false;
                    }
                    catch (FuncEvalException)
                    {
                        return false;
                    }
                    finally
                    {
                        foreach (PersistentValue persistentValue in persistentList)
                        {
                            persistentValue.Dispose();
                        }
                    }
                }
            }

            return remainingCanFlush;
        }

        #endregion
        #region IMemoryData interface

        // Interface that represents a region of memory, independent of how that
        // region is being represented.  We have cases where the memory region
        // is simply a bunch of bytes or cases where it's really a reference
        // in the target.  Reading and writing to that memory abstracts over
        // the details of how we get/set the underlying values.
        private interface IMemoryData
        {
            void ReadBytes(byte[] array, int arrayOffset);
            void WriteBytes(byte[] array, int arrayOffset);
            bool IsNullReference();
            Slot ReadReference(Type type, GlobalContext context);
            void WriteReference(Slot slot);
            bool CanFlush(CorThread activeThread, GlobalContext context);
            void Flush(ulong address, CorProcess process);
            byte[] GetData();
            IMemoryData Clone();
            void AssertNoNeuteredObjects();
            bool IsDirty();
            void SetIsDirty(bool value);
        }
		
        // Represents a region of actual bytes in the target.
        private class ByteMemoryData : IMemoryData
        {
            internal ByteMemoryData(byte[] data, ulong addr) : this(data, 0, addr, false)
            {
            }

            internal ByteMemoryData(byte[] data, int offset, ulong addr, bool dirty)
            {
                m_data = new byte[IntPtr.Size];
                Array.Copy(data, offset, m_data, 0, IntPtr.Size);
                m_addr = addr;
                m_isDirty = dirty;
            }

            void IMemoryData.AssertNoNeuteredObjects()
            {
            }

            IMemoryData IMemoryData.Clone()
            {
                return new ByteMemoryData(m_data, 0, m_addr, m_isDirty);
            }

            byte[] IMemoryData.GetData()
            {
                return m_data;
            }

            bool IMemoryData.IsDirty()
            {
                return m_isDirty;
            }

            void IMemoryData.SetIsDirty(bool value)
            {
                m_isDirty = value;
            }

            public void ReadBytes(byte[] array, int arrayOffset)
            {
                Array.Copy(m_data, 0, array, arrayOffset, m_data.Length);
            }

            public void WriteBytes(byte[] array, int arrayOffset)
            {
                Array.Copy(array, arrayOffset, m_data, 0, m_data.Length);
                m_isDirty = true;
            }

			public bool IsNullReference()
            {
                switch (IntPtr.Size)
                {
                    case 4:
                        return BitConverter.ToInt32(m_data, 0) == 0;
                    case 8:
                        return BitConverter.ToInt64(m_data, 0) == 0;
                    default:
                        return false; // Probably shouldn't really happen, but leave it as "false" in general, meaning "definitely not"
                }
            }

            [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ReadReference")]
            [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ByteMemoryData")]
            public Slot ReadReference(Type type, GlobalContext context)
            {
                ulong refAddr = (IntPtr.Size == 4) ? BitConverter.ToUInt32(m_data, 0) : BitConverter.ToUInt64(m_data, 0);
                if (type.IsPointer)
                {
                    return context.GetValueAtAddress(type.GetElementType(), refAddr);
                }
                else
                {
                    ICorReferenceValue existingValue = context.CreateValueForTypeAtAddress(type, m_addr).CastToReferenceValue();
                    if (existingValue != null && existingValue.Value == (long)refAddr)
                    {
                        ICorValue dereferencedValue = existingValue.Dereference();
                        return context.GetSlotForCorValue(dereferencedValue);
                    }
                    throw new InterpreterExecutionException("ReadRefrence() not supported for byte memory data when we have a vil modification");
                }
            }

            [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "WriteReference")]
            [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ByteMemoryData")]
            public void WriteReference(Slot slot)
            {
                throw new InvalidOperationException("Shouldn't be calling WriteReference() on ByteMemoryData");
            }

            public bool CanFlush(CorThread activeThread, GlobalContext context)
            {
                return true;
            }
            
            public void Flush(ulong address, CorProcess process)
            {
                if (m_isDirty)
                {
                    process.WriteMemory(m_addr, m_data);
                    m_isDirty = false;
                }
            }

            private byte[] m_data;
            private bool m_isDirty;

            [SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
            private ulong m_addr;
        }
            
        // This represents a memory region which is actually a reference in the target.
        // The reference can be set to another target value or to a value that still
        // has to be marshaled into the target when the buffer is flushed.
        private class RefMemoryData : IMemoryData
        {
            internal RefMemoryData(ICorValue referenceValue, Slot valueBeingReferenced) : this(referenceValue, valueBeingReferenced, false)
            {                
            }

            internal RefMemoryData(ICorValue referenceValue, Slot valueBeingReferenced, bool isDirty)
            {
                m_referenceValue = referenceValue;
                m_valueBeingReferenced = valueBeingReferenced;
                m_isDirty = isDirty;
            }

            public Slot ValueSlot
            {
                get
                {
                    return m_valueBeingReferenced;
                }
            }

            public ICorValue ReferenceValue
            {
                get
                {
                    return m_referenceValue;
                }
            }

            IMemoryData IMemoryData.Clone()
            {
                return new RefMemoryData(m_referenceValue, m_valueBeingReferenced, m_isDirty);
            }

            public byte[] GetData()
            {
                byte[] bytes = new byte[IntPtr.Size];
                ReadBytes(bytes, 0);
                return bytes;
            }

            public bool IsDirty()
            {
                return m_isDirty;
            }

            public void SetIsDirty(bool value)
            {
                m_isDirty = value;
            }

            [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "RefMemoryData")]
            [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "ReadBytes")]
            public void ReadBytes(byte[] array, int arrayOffset)
            {
                ulong valueAddr;
                if(m_valueBeingReferenced.IsNull())
                {
                    // A null slot is written out as a zero address.
                    valueAddr = 0;
                }
                else
                {
                    ICorValueSlot cSlot = m_valueBeingReferenced as ICorValueSlot;
                    if (cSlot != null)
                    {
                        valueAddr = cSlot.CorValue.Address;
                    }
                    else
                    {
                        // The referenced value has no address in the target.
                        throw new InvalidOperationException("Shouldn't be calling ReadBytes() on RefMemoryData");
                    }
                }

                byte[] refData;
                if (IntPtr.Size == 4)
                    refData = BitConverter.GetBytes((int)valueAddr);
                else
                    refData = BitConverter.GetBytes(valueAddr);
                Array.Copy(refData, 0, array, arrayOffset, refData.Length);
            }

            [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "RefMemoryData")]
            [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "WriteBytes")]
            public void WriteBytes(byte[] array, int arrayOffset)
            {
                throw new InvalidOperationException("Shouldn't be calling WriteBytes() on RefMemoryData");
            }

            void IMemoryData.AssertNoNeuteredObjects()
            {
                m_referenceValue.AssertNotNeutered();
            }


            public bool IsNullReference()
            {
                return m_valueBeingReferenced.IsNull();
            }
            
            public Slot ReadReference(Type type, GlobalContext context)
            {
                CorAppDomain localReferenceValueAD = CorDebugUtility.GetAppDomainForType(m_valueBeingReferenced.GetTypeX());
                CorAppDomain localAppDomain = CorDebugUtility.GetAppDomainForType(type);
                if (localReferenceValueAD == localAppDomain)
                {
                    return m_valueBeingReferenced;
                }
                else
                {
                    Slot result;

                    if (m_valueBeingReferenced.IsNull())
                    {
                        result = Utility.GetSlotForNull(Plumbing.GetSlotFactory(type));
                    } 
                    else
                    {                       
                        ICorValueSlot cSlot = m_valueBeingReferenced as ICorValueSlot;
                        if (cSlot != null)
                        { 
                            // Make the value usable in the app domain of the requested type.
                            ICorValue agileValue = AgileValueFactory.CreateAgileValue(cSlot.CorValue, localAppDomain);
                            result = context.GetSlotForCorValue(agileValue);
                        }
                        else
                        {
                            throw new InterpreterExecutionException("Can't read reference - app domain mismatch");
                        }
                    }
                    return result;
                }
            }
            
            public void WriteReference(Slot slotBeingReferenced)
            {
                m_valueBeingReferenced = slotBeingReferenced;
                m_isDirty = true;
            }

            public bool CanFlush(CorThread activeThread, GlobalContext context)
            {
                if (CanFlushInPhase1())
                    return true;

                // If we can't do a real func eval we're not going to be able
                // to default a class or value type properly.  
                if (context.ShouldDoRealFuncEval() == false)
                    return false;

                // We need to trigger a func eval.  The question is whether we'll force
                // the current or another thread to run the func eval.  We have 3 basic cases we
                // need to be able to deal with:
                //
                // 1. Sometimes the current thread is null.  This happens because in VS we manage
                // to abort during frame unwinding.  The active frame doesn't have a thread
                // we'll do the func eval on another thread.  If the app is running it'll
                // be suspended and we'll re-activate it after the func eval.
                //
                // 2. Sometimes a thread is stuck, probably because it's trying to obtain the loader
                // lock.  However we need to figure out what thread we'll be doing the func
                // eval on because we need to know the type of what we're trying to marshal.
                // We conservatively should flush, which will generate a thread is busy
                // exception.
                //
                // 3. The current thread is available to perform a func eval.  This is the most
                // common case.

                // Check case #1 - thread is null
                if (activeThread == null)
                    return false;

                // Now check the threads on the target
                return CorValueMarshaler.CanMarshalSlot(m_valueBeingReferenced);
            }

            public void Flush(ulong addr, CorProcess process)
            {
                if (m_isDirty)
                {
                    ICorValueSlot cSlot = m_valueBeingReferenced as ICorValueSlot;
                    if (cSlot != null)
                    {
                        long newVal = (long)cSlot.CorValue.Address;
                        m_referenceValue.CastToReferenceValue().SetValue(newVal);
                        m_isDirty = false;
                    }
                    else if (m_valueBeingReferenced.IsNull())
                    {
                        long newval = 0;
                        m_referenceValue.CastToReferenceValue().SetValue(newval);
                        m_isDirty = false;
                    }
                }
            }

            public bool CanFlushInPhase1()
            {
                return (m_isDirty == false || m_valueBeingReferenced.IsNull() || m_valueBeingReferenced is ICorValueSlot);
            }

            public void Phase2Flush(CorValueMarshaler marshaller)
            {
                // The referenced value is not in the target yet, so it is marshaled
                // there first and the reference is then pointed at it.
                CorValue newVal = marshaller.ConvertSlotToValue(m_valueBeingReferenced);
                ((CorReferenceValue)m_referenceValue.CastToReferenceValue()).Value = newVal.CastToReferenceValue().Value;
                m_isDirty = false;
            }

            private ICorValue m_referenceValue;
            private Slot m_valueBeingReferenced;
            private bool m_isDirty;
        }
        private delegate void InternalReadWriteDelegate(ulong bufferOffset, byte[] array, int arrayOffset);

        #endregion

        
        private GlobalContext m_context;

        private int m_version;
        private Dictionary<ulong, IMemoryData> m_memoryData = new Dictionary<ulong, IMemoryData>();
        private Dictionary<ulong, ObjectData> m_objectData = new Dictionary<ulong, ObjectData>();
       
    }
}
