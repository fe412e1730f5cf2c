using System;
using System.Reflection.Adds;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Contains a strongly typed wrapper around the HeapValue object.
    /// </summary>
    internal class CorHeapValue : CorValue, ICorHeapValue
    {
        /// <summary>
        /// Constructs an ICorHeapValue
        /// </summary>
        /// <param name="state">contains the state used to construct the ICorHeapValue</param>
        internal CorHeapValue(CorValue.State state)
            : base(state)
        {
        }

        /// <summary>
        /// Create a WinRT handle
        /// </summary>
        /// <returns>HeapValueHandle</returns>
        /// <remarks>This creates a WinRT Handle if necessary. Otherwise, it returns the backing handle.</remarks>
        public HeapValueHandle GetHeapValueHandle()
        {
            if (m_state.BackingHandle == null)
                m_state.BackingHandle = HeapValueHandle.InternalCreate(this);

            return m_state.BackingHandle.Copy();
        }

        /// <summary>
        /// This routine tries to dereference the underlying object and throws away the backing WinRT Handle.
        /// (So that the object can go away)
        /// </summary>
        internal void InternalReleaseHandle()
        {
            try
            {
                // GetAddress() gets promoted to the underlying diaeval which causes
                // the underlying heap object to get whacked when the WinRT handle is disposed later.
                ulong address;
                m_state.ICorDebugValue.GetAddress(out address);
            }
            catch (InvalidDereferenceException)
            {
                // If the value is already dead just ignore it.
            }
            m_state.BackingHandle.Dispose();
            m_state.BackingHandle = null;
        }

        // This helper method is used by CreateHandle() and TryCreateHandle()
        private CorHandleValue CreateHandleHelper(CorDebugHandleType type, bool fThrowOnError)
        {  
            //
            // DiaEval funceval does not support WinRT
            //
            if ( AppDomain.Process.GlobalContext.IsClrNativeCompilation() )
            {
                if (fThrowOnError)
                    throw new CorDebugFailureException(HResult.E_NOTIMPL);
                else
                    return null;
            }
            
            AssertNotNeutered();
            IntPtr handleValue;
            HResult hr = (HResult)(HeapVal as ICorDebugHeapValue2).CreateHandle( type,  out handleValue );

            if ( HRUtility.Failed(hr)  )
            {
                if (fThrowOnError)
                    throw HRUtility.GetExceptionForHR(hr);
                else
                    return null;
            }

            if ( handleValue == IntPtr.Zero )
                return null;

            object ppvObject = System.Runtime.InteropServices.Marshal.GetObjectForIUnknown(handleValue);

            // Foreground thread needs to release the Ref so finalizer thread can inspect later
            // (CorHandleValue holds arround the pointer in handleValue.)
            
            MarshalUtils.XPlatRelease( handleValue );


            return new CorHandleValue(ppvObject as ICorDebugHandleValue, AppDomain);
        }

        #region ICorHeapValue Members

        /// <summary>
        /// Creates a WinRT handle for the underlying object with the supplied handle type.
        /// </summary>
        /// <param name="type">handle type</param>
        /// <returns>an ICorHandleValue object to dispose of when finished. Will throw exceptions (and fail) on any HResult error.</returns>
        public ICorHandleValue CreateHandle(CorDebugHandleType type)
        {
            //
            // If this fails it throws
            //
            return CreateHandleHelper(type, true);
        }

        /// <summary>
        /// Creates a WinRT handle for the underlying object with the supplied handle type.
        /// </summary>
        /// <param name="type">handle type</param>
        /// <returns>null, if failed, or ICorHandleValue</returns>
        public ICorHandleValue TryCreateHandle(CorDebugHandleType type)
        {
            //
            // If this fails it returns NULL instead of throwing
            //
            return CreateHandleHelper(type, false);
        }

        #endregion
        private ICorDebugHeapValue HeapVal
        {
            get { return (ICorDebugHeapValue)ICorDebugValue; }
        }
    }
}
