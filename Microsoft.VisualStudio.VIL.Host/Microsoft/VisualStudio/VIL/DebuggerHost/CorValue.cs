/*
 * The interpreter's view of a value in the debuggee. ICorValue and its kin are what the
 * interpreter and the agile wrappers (ICorValue2.cs) program against. CorValue wraps one raw
 * ICorDebugValue; every view of the same value (CastToObjectValue, CastToArrayValue, ...) shares
 * one CorValue.State, so caches such as the exact type, the first array element or the backing
 * heap handle are filled once per value whatever view asked first.
 */
using System;
using System.Reflection.Adds;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    #region Value interfaces

    internal interface ICorValue
    {
        void AssertNotNeutered();
        CorAppDomain AppDomain { get; }
        ulong Address { get; }
        bool IsSynthetic { get; }
        int Size { get; }
        Microsoft.VisualStudio.Debugger.Metadata.Type LmrType { get; }
        CorElementType Type { get; }
        ICorHeapValue CastToHeapValue();
        ICorArrayValue CastToArrayValue();
        ICorStringValue CastToStringValue();
        ICorBoxValue CastToBoxValue();
        ICorObjectValue CastToObjectValue();
        ICorReferenceValue CastToReferenceValue();
        ICorHandleValue CastToHandleValue();
        ICorGenericValue CastToGenericValue();
    }

    internal interface ICorHeapValue : ICorValue
    {
        HeapValueHandle GetHeapValueHandle();
        ICorHandleValue CreateHandle(CorDebugHandleType type);
        ICorHandleValue TryCreateHandle(CorDebugHandleType type);
    }

    internal interface ICorObjectValue : ICorValue
    {
        bool SupportsExceptionStackTrace { get; }
        CorDebugExceptionObjectStackFrame[] GetExceptionStackTrace(int maxFrames);
        HResult TryGetFieldValue(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field, out ICorValue result);
        HResult TryGetFieldValue(CorClass cls, int fieldToken, out ICorValue result);
    }

    internal interface ICorReferenceValue : ICorValue
    {
        bool IsNull { get; }
        long Value { get; }
        ICorValue Dereference();
        HResult TryDereference(out ICorValue result);
        void SetValue(long address);
    }

    internal interface ICorHandleValue : ICorReferenceValue, IDisposable
    {
        CorDebugHandleType HandleType { get; }
    }

    internal interface ICorArrayValue : ICorValue
    {
        int Count { get; }
        int Rank { get; }
        bool HasBaseIndicies { get; }
        int[] GetDimensions();
        void GetDimensions(uint cdim, uint[] dims);
        int[] GetBaseIndicies();
        ICorValue GetElement(int[] indices);
        ICorValue GetElementAtPosition(int position);
    }

    internal interface ICorGenericValue : ICorValue
    {
        byte[] GetValueAsByteArray();
        void SetValueAsByteArray(byte[] value);
    }

    internal interface ICorStringValue : ICorValue
    {
        string String { get; }
        int Length { get; }
        void GetString(uint cchString, out uint pcchString, char[] str);
    }

    internal interface ICorBoxValue : ICorValue
    {
        ICorObjectValue GetObject();
    }

    #endregion

    /// <summary>
    /// Wraps a raw ICorDebugValue bound to an app domain.
    /// </summary>
    internal class CorValue : WrapperBase, ICorValue
    {
        /// <summary>
        /// What all views of one debuggee value share.
        /// </summary>
        internal sealed class State
        {
            /// <summary>
            /// Only the raw value and its app domain are fixed here; every other field starts empty
            /// and is filled later by whichever view first needs it.
            /// </summary>
            internal State(ICorDebugValue value, CorAppDomain appDomain)
            {
                ICorDebugValue = value;
                AppDomain = appDomain;
            }

            internal readonly ICorDebugValue ICorDebugValue;
            internal readonly CorAppDomain AppDomain;
            /// <summary>
            /// Filled lazily by the ExactType getter or set directly by SetExactType; null means
            /// not fetched yet.
            /// </summary>
            internal CorType ExactType;
            internal HeapValueHandle BackingHandle;
            internal byte[] CachedValue;
            internal int ProcessWriteCount;
            internal CorValue FirstArrayElement;
            internal CorType ArrayElementType;
        }

        /// <summary>
        /// Every view made by the CastTo methods is built over this same State object, so a cache
        /// filled through one view is seen by all the others.
        /// </summary>
        protected State m_state;

        /// <summary>
        /// Builds a brand-new State, so a wrapper made this way shares no caches with any other
        /// wrapper, even one over the same raw ICorDebugValue.
        /// </summary>
        internal CorValue(ICorDebugValue value, CorAppDomain appDomain)
            : this(new State(value, appDomain))
        {
        }

        /// <summary>
        /// Views pass an existing State here, so no new caches are created; the WrapperBase part is
        /// given the same raw value the State holds.
        /// </summary>
        internal CorValue(State state)
            : base(state.ICorDebugValue)
        {
            m_state = state;
        }

        internal ICorDebugValue ICorDebugValue
        {
            get { return m_state.ICorDebugValue; }
        }

        public CorAppDomain AppDomain
        {
            get { return m_state.AppDomain; }
        }

        /// <summary>
        /// A neutered value (the debuggee ran since it was fetched) fails every call; asking for
        /// its type is the cheapest call that shows it.
        /// </summary>
        public void AssertNotNeutered()
        {
            // The element type fetched here is thrown away; the call is made only for its failure.
            // Its COMException is rethrown as CorDebugFailureException carrying the same error
            // code.
            try
            {
                Microsoft.VisualStudio.CorDebugInterop.CorElementType type;
                m_state.ICorDebugValue.GetType(out type);
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                throw new CorDebugFailureException((HResult)e.ErrorCode);
            }
        }

        /// <summary>
        /// Returns the raw HRESULT without throwing, for callers that can handle a value with no
        /// address; Address is the throwing form.
        /// </summary>
        public HResult TryGetAddress(out ulong address)
        {
            return (HResult)m_state.ICorDebugValue.GetAddress(out address);
        }

        public ulong Address
        {
            get
            {
                ulong address;
                HResult hr = TryGetAddress(out address);
                // On failure the HRESULT is passed on inside CorDebugFailureException, and no
                // address is returned.
                if (HRUtility.Failed(hr))
                {
                    throw new CorDebugFailureException(hr);
                }
                return address;
            }
        }

        public bool IsSynthetic
        {
            // A CorValue always wraps a real ICorDebugValue, so it always reports false here.
            get { return false; }
        }

        public int Size
        {
            get
            {
                uint size;
                m_state.ICorDebugValue.GetSize(out size);
                return (int)size;
            }
        }

        public CorElementType Type
        {
            get
            {
                // The interop enum is converted to the interpreter's CorElementType by numeric
                // value, not by name.
                Microsoft.VisualStudio.CorDebugInterop.CorElementType type;
                m_state.ICorDebugValue.GetType(out type);
                return (CorElementType)type;
            }
        }

        public CorType ExactType
        {
            get
            {
                // The first caller, through any view, pays for the GetExactType call; later
                // callers reuse the cached CorType. The cast throws InvalidCastException if the
                // raw value lacks ICorDebugValue2.
                if (m_state.ExactType == null)
                {
                    ICorDebugType type;
                    ((ICorDebugValue2)m_state.ICorDebugValue).GetExactType(out type);
                    m_state.ExactType = new CorType(type, AppDomain);
                }
                return m_state.ExactType;
            }
        }

        /// <summary>
        /// Array elements of a value type all have the array's element type; CorArrayValue hands
        /// the one it learnt from the first element on to the others.
        /// </summary>
        internal void SetExactType(CorType type)
        {
            // Overwrites any cached type without checking it, so the lazy GetExactType call is
            // skipped from then on.
            m_state.ExactType = type;
        }

        public Microsoft.VisualStudio.Debugger.Metadata.Type LmrType
        {
            // Goes through ExactType, so reading LmrType can trigger the same lazy fetch.
            get { return ExactType.LmrType; }
        }

        public bool IsReference
        {
            // The `is` test asks the raw COM object whether it supports the interface; no wrapper
            // is built.
            get { return m_state.ICorDebugValue is ICorDebugReferenceValue; }
        }

        public bool IsArray
        {
            get { return m_state.ICorDebugValue is ICorDebugArrayValue; }
        }

        public bool IsObject
        {
            get { return m_state.ICorDebugValue is ICorDebugObjectValue; }
        }

        public bool IsPrimitive
        {
            get
            {
                // Fetches Type again on every read, which is one COM call each time. Only the
                // numeric element types, bool and char count: R8 gives true, while STRING, OBJECT
                // and VOID give false.
                switch (Type)
                {
                    case CorElementType.BOOLEAN:
                    case CorElementType.CHAR:
                    case CorElementType.I1:
                    case CorElementType.U1:
                    case CorElementType.I2:
                    case CorElementType.U2:
                    case CorElementType.I4:
                    case CorElementType.U4:
                    case CorElementType.I8:
                    case CorElementType.U8:
                    case CorElementType.R4:
                    case CorElementType.R8:
                    case CorElementType.I:
                    case CorElementType.U:
                        return true;
                    default:
                        return false;
                }
            }
        }

        #region Views

        public ICorHeapValue CastToHeapValue()
        {
            // Like every CastTo method below, this returns null when the raw value lacks the
            // interface. Otherwise it returns a new wrapper over the shared State, so two calls
            // give two different objects with the same caches.
            return m_state.ICorDebugValue is ICorDebugHeapValue ? new CorHeapValue(m_state) : null;
        }

        public ICorArrayValue CastToArrayValue()
        {
            return m_state.ICorDebugValue is ICorDebugArrayValue ? new CorArrayValue(m_state) : null;
        }

        public ICorStringValue CastToStringValue()
        {
            return m_state.ICorDebugValue is ICorDebugStringValue ? new CorStringValue(m_state) : null;
        }

        public ICorBoxValue CastToBoxValue()
        {
            return m_state.ICorDebugValue is ICorDebugBoxValue ? new CorBoxValue(m_state) : null;
        }

        public ICorObjectValue CastToObjectValue()
        {
            return m_state.ICorDebugValue is ICorDebugObjectValue ? new CorObjectValue(m_state) : null;
        }

        public ICorReferenceValue CastToReferenceValue()
        {
            return m_state.ICorDebugValue is ICorDebugReferenceValue ? new CorReferenceValue(m_state) : null;
        }

        public ICorHandleValue CastToHandleValue()
        {
            return m_state.ICorDebugValue is ICorDebugHandleValue ? new CorHandleValue(m_state) : null;
        }

        public ICorGenericValue CastToGenericValue()
        {
            return m_state.ICorDebugValue is ICorDebugGenericValue ? new CorGenericValue(m_state) : null;
        }

        #endregion
    }

    /// <summary>
    /// A reference (pointer) value; CorHandleValue adds the handles the interpreter keeps alive.
    /// </summary>
    internal class CorReferenceValue : CorValue, ICorReferenceValue
    {
        /// <summary>
        /// Starts a fresh State, unlike the constructor below, which joins an existing one.
        /// </summary>
        internal CorReferenceValue(ICorDebugReferenceValue value, CorAppDomain appDomain)
            : base(value, appDomain)
        {
        }

        internal CorReferenceValue(CorValue.State state)
            : base(state)
        {
        }

        private ICorDebugReferenceValue ReferenceVal
        {
            // The cast throws InvalidCastException if this wrapper was built over a value that is
            // not a reference; CastToReferenceValue only builds one after checking.
            get { return (ICorDebugReferenceValue)m_state.ICorDebugValue; }
        }

        internal GlobalContext GlobalContext
        {
            get { return AppDomain.Process.GlobalContext; }
        }

        public bool IsHandle
        {
            get { return m_state.ICorDebugValue is ICorDebugHandleValue; }
        }

        public bool IsNull
        {
            get
            {
                // The COM call reports a BOOL as an int, and any non-zero value means the
                // reference is null.
                int isNull;
                ReferenceVal.IsNull(out isNull);
                return isNull != 0;
            }
        }

        public long Value
        {
            get
            {
                // The unsigned address from the debuggee is returned as a long.
                ulong value;
                ReferenceVal.GetValue(out value);
                return (long)value;
            }
            set
            {
                // The setter goes through SetValue, so both ways of writing bump the process write
                // count.
                SetValue(value);
            }
        }

        public void SetValue(long address)
        {
            ReferenceVal.SetValue((ulong)address);
            // Counts each write into the process's memory, for code that needs to know that memory
            // changed.
            AppDomain.Process.WriteCount++;
        }

        public ICorValue Dereference()
        {
            // Throws InvalidDereferenceException only when the HRESULT fails. A successful call
            // that yields no value returns null without throwing.
            ICorValue result;
            HResult hr = TryDereference(out result);
            if (HRUtility.Failed(hr))
            {
                throw new InvalidDereferenceException(hr);
            }
            return result;
        }

        public HResult TryDereference(out ICorValue result)
        {
            ICorDebugValue value;
            HResult hr = (HResult)ReferenceVal.Dereference(out value);
            // Each successful dereference gets a new CorValue with a fresh State, so two
            // dereferences of the same reference do not share caches. On failure, or when the
            // value is null, result is null and the HRESULT still goes back to the caller.
            result = (HRUtility.Failed(hr) || value == null) ? null : new CorValue(value, AppDomain);
            return hr;
        }
    }

    /// <summary>
    /// Keeps a heap value's backing handle alive while any copy handed out is undisposed; the
    /// value's own copy (CorValue.State.BackingHandle) is released by CorHeapValue.InternalReleaseHandle.
    /// </summary>
    internal sealed class HeapValueHandle : IDisposable
    {
        /// <summary>
        /// One Shared exists per created handle and is reached by all of its copies; Count is the
        /// number of those HeapValueHandle instances not yet disposed.
        /// </summary>
        private sealed class Shared
        {
            internal CorHeapValue Value;
            internal int Count;
        }

        private readonly Shared m_shared;
        private bool m_fDisposed;

        /// <summary>
        /// Every construction adds one to Count, so InternalCreate starts it at 1 and each Copy
        /// adds one more.
        /// </summary>
        private HeapValueHandle(Shared shared)
        {
            m_shared = shared;
            m_shared.Count++;
        }

        internal static HeapValueHandle InternalCreate(CorHeapValue value)
        {
            return new HeapValueHandle(new Shared { Value = value });
        }

        /// <summary>
        /// A disposed instance returns null even while other copies keep the shared value. Once the
        /// last copy is disposed, every copy returns null.
        /// </summary>
        internal CorHeapValue Value
        {
            get { return m_fDisposed ? null : m_shared.Value; }
        }

        internal HeapValueHandle Copy()
        {
            // The copy reaches the same Shared object, so the heap value is kept until both this
            // instance and the copy are disposed.
            return new HeapValueHandle(m_shared);
        }

        public void Dispose()
        {
            // A second Dispose on the same instance returns here, so it cannot lower the shared
            // count twice.
            if (m_fDisposed)
            {
                return;
            }
            m_fDisposed = true;
            // For example, create (Count 1), copy (2), dispose the copy (1), then dispose the
            // original (0); only that last step clears the shared value.
            if (--m_shared.Count == 0)
            {
                m_shared.Value = null;
            }
        }
    }
}
