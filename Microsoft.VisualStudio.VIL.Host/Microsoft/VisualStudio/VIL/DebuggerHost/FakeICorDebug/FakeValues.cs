/*
 * Values the interpreter hands to the expression evaluator as ICorDebug COM objects of its own:
 * a value made from a slot (where the debuggee has none, e.g. under .NET Native), a handle the
 * interpreter holds on a debuggee object, and the handle that identifies an async method.
 */
using System;
using System.Runtime.InteropServices;
using Ilrun;
using CDI = Microsoft.VisualStudio.CorDebugInterop;

namespace Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug
{
    /// <summary>
    /// The process the fake values belong to: the global context's debuggee.
    /// </summary>
    internal class FakeProcess
    {
        internal FakeProcess(GlobalContext context)
        {
            Context = context;
            FakeValueFactory = new FakeValueFactory(this);
        }

        internal GlobalContext Context { get; }

        internal FakeValueFactory FakeValueFactory { get; }
    }

    internal class FakeValueFactory
    {
        private readonly FakeProcess m_process;

        internal FakeValueFactory(FakeProcess process)
        {
            m_process = process;
        }

        /// <summary>
        /// A primitive value of the interpreter as an ICorDebugGenericValue holding its bytes.
        /// </summary>
        internal ICorDebugValue CreateFakeValueForSlot(Slot slot)
        {
            return new FakeGenericValue((CDI.CorElementType)slot.GetTypeX().GetCorElementType(), SlotDecoder.GetBytes(slot));
        }

        /// <summary>
        /// The COM pointer (with a reference the receiver releases) the expression evaluator takes a handle as.
        /// </summary>
        internal static IntPtr GetNativeHandleValueToPassToEE(ICorDebugHandleValue handle)
        {
            return Marshal.GetComInterfaceForObject(handle, typeof(ICorDebugHandleValue));
        }
    }

    internal static class CorValueWrapperFactory
    {
        /// <summary>
        /// The fake value over a debuggee value: heap objects can be held by fake handles.
        /// </summary>
        internal static ICorDebugValue GetFakeValue(ICorValue value, FakeProcess process)
        {
            ICorHeapValue heapValue = value.CastToHeapValue();
            if (heapValue != null)
            {
                return new ObjectHeapValue(heapValue, process);
            }
            return ((CorValue)value).ICorDebugValue;
        }
    }

    internal sealed class FakeGenericValue : ICorDebugGenericValue
    {
        private readonly CDI.CorElementType m_type;
        private readonly byte[] m_bytes;

        internal FakeGenericValue(CDI.CorElementType type, byte[] bytes)
        {
            m_type = type;
            m_bytes = bytes;
        }

        public void GetType(out CDI.CorElementType pType)
        {
            pType = m_type;
        }

        public void GetSize(out uint pSize)
        {
            pSize = (uint)m_bytes.Length;
        }

        public int GetAddress(out ulong pAddress)
        {
            pAddress = 0;
            return (int)HResult.S_OK;
        }

        public void CreateBreakpoint(out CDI.ICorDebugValueBreakpoint ppBreakpoint)
        {
            throw new COMException("A fake value has no breakpoints", (int)HResult.E_NOTIMPL);
        }

        public void GetValue(IntPtr pTo)
        {
            Marshal.Copy(m_bytes, 0, pTo, m_bytes.Length);
        }

        public void SetValue(IntPtr pFrom)
        {
            throw new COMException("A fake value cannot be written", (int)HResult.E_NOTIMPL);
        }
    }

    /// <summary>
    /// A debuggee heap object that fake handles can be made on.
    /// </summary>
    internal abstract class AbstractObjectHeapValue : ICorDebugValue
    {
        protected AbstractObjectHeapValue(FakeProcess process)
        {
            Process = process;
        }

        internal FakeProcess Process { get; }

        public abstract void GetType(out CDI.CorElementType pType);

        public abstract void GetSize(out uint pSize);

        public abstract int GetAddress(out ulong pAddress);

        public void CreateBreakpoint(out CDI.ICorDebugValueBreakpoint ppBreakpoint)
        {
            throw new COMException("A fake value has no breakpoints", (int)HResult.E_NOTIMPL);
        }

        /// <summary>
        /// A handle on the object, as a COM pointer (the handle keeps the object while it lives).
        /// </summary>
        public int CreateHandle(CDI.CorDebugHandleType type, out IntPtr ppHandle)
        {
            ppHandle = FakeValueFactory.GetNativeHandleValueToPassToEE(new FakeHandleValue(this, type));
            return (int)HResult.S_OK;
        }
    }

    internal sealed class ObjectHeapValue : AbstractObjectHeapValue
    {
        private readonly ICorHeapValue m_value;

        internal ObjectHeapValue(ICorHeapValue value, FakeProcess process)
            : base(process)
        {
            m_value = value;
        }

        public override void GetType(out CDI.CorElementType pType)
        {
            pType = (CDI.CorElementType)m_value.Type;
        }

        public override void GetSize(out uint pSize)
        {
            pSize = (uint)m_value.Size;
        }

        public override int GetAddress(out ulong pAddress)
        {
            pAddress = m_value.Address;
            return (int)HResult.S_OK;
        }
    }

    /// <summary>
    /// A handle on a value: the reference it holds is the value's address.
    /// </summary>
    internal class FakeHandleValue : ICorDebugHandleValue
    {
        private readonly ICorDebugValue m_target;
        private readonly CDI.CorDebugHandleType m_type;
        private bool m_fDisposed;

        internal FakeHandleValue(ICorDebugValue target, CDI.CorDebugHandleType type)
        {
            m_target = target;
            m_type = type;
        }

        public void GetType(out CDI.CorElementType pType)
        {
            pType = CDI.CorElementType.Class;
        }

        public void GetSize(out uint pSize)
        {
            pSize = (uint)IntPtr.Size;
        }

        public int GetAddress(out ulong pAddress)
        {
            pAddress = 0;
            return (int)HResult.S_OK;
        }

        public void CreateBreakpoint(out CDI.ICorDebugValueBreakpoint ppBreakpoint)
        {
            throw new COMException("A fake value has no breakpoints", (int)HResult.E_NOTIMPL);
        }

        public void IsNull(out int pbNull)
        {
            pbNull = m_fDisposed ? 1 : 0;
        }

        public void GetValue(out ulong pValue)
        {
            pValue = 0;
            if (!m_fDisposed)
            {
                m_target.GetAddress(out pValue);
            }
        }

        public void SetValue(ulong value)
        {
            throw new COMException("A fake handle cannot be written", (int)HResult.E_NOTIMPL);
        }

        public int Dereference(out ICorDebugValue ppValue)
        {
            ppValue = m_fDisposed ? null : m_target;
            return m_fDisposed ? (int)HResult.E_FAIL : (int)HResult.S_OK;
        }

        public void DereferenceStrong(out ICorDebugValue ppValue)
        {
            Dereference(out ppValue);
        }

        public void GetHandleType(out CDI.CorDebugHandleType pType)
        {
            pType = m_type;
        }

        public int Dispose()
        {
            m_fDisposed = true;
            return (int)HResult.S_OK;
        }
    }

    /// <summary>
    /// The handle that identifies an async method to the expression evaluator: under .NET Native
    /// it holds the task's id rather than the task.
    /// </summary>
    internal sealed class FakeAsyncMethodIdentityHandleValue : FakeHandleValue
    {
        internal FakeAsyncMethodIdentityHandleValue(ICorDebugValue taskIdValue)
            : base(taskIdValue, CDI.CorDebugHandleType.HANDLE_STRONG)
        {
        }
    }
}
