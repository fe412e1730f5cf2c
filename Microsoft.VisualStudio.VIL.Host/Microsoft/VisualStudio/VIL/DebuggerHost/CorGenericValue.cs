using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection.Adds;
using DebuggerHost;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// An ICorGenericValue that implements the strongly typed methods and properties of ICorGenericValue
    /// </summary>
    sealed internal class CorGenericValue : CorValue, ICorGenericValue
    {
        /// <summary>
        /// The constructor of CorGenericValue.
        /// </summary>
        /// <param name="genericValue">underlying generic value</param>
        /// <param name="appDomain">underlying CorAppDomain</param>
        /// <remarks>This constructor is useful when constructing an actual generic value from the debuggee process.</remarks>
        internal CorGenericValue(ICorDebugGenericValue genericValue, CorAppDomain appDomain)
            : base(genericValue, appDomain)
        {
        }

        /// <summary>
        /// This constructor is used to create a Generic Value in some situations.
        /// </summary>
        /// <param name="state">contains the state of the newly created ICorGenericValue</param>
        internal CorGenericValue(CorValue.State state )
            : base(state)
        {
        }

        #region ICorGenericValue Members
        /// <summary>
        /// Retrieve a copy of the underlying generic value as an array of bytes.
        /// </summary>
        /// <returns>copy of the underyling value as a byte array</returns>
        public unsafe byte[] GetValueAsByteArray()
        {
            if (Address == 0 )
            {
                byte[] val = new byte[Size];
                fixed (byte* p = &val[0])
                    ((ICorDebugGenericValue)ICorDebugValue).GetValue(new IntPtr((void*)p));
                return val;
            }
            else
            {
                // Re-read the value when the process memory has been written since it was cached.
                if ( m_state.CachedValue == null || m_state.ProcessWriteCount != AppDomain.Process.WriteCount)
                {
                    m_state.CachedValue = new byte[Size];
                    AppDomain.Process.ReadMemory(Address, m_state.CachedValue);
                    m_state.ProcessWriteCount = AppDomain.Process.WriteCount;
                }
                return m_state.CachedValue;
            }
        }

        /// <summary>
        /// Sets the value of the underlying generic value to the supplied byte array
        /// </summary>
        /// <param name="arr">byte array</param>
        public unsafe void SetValueAsByteArray(byte[] arr)
        {
            if (arr.Length != Size)
                throw new InterpreterExecutionException("Array must have the correct size");

            fixed (byte* p = &(arr[0]))
                ((ICorDebugGenericValue)ICorDebugValue).SetValue(new IntPtr((void*)p));

            // Since we cannot reliably update the cached value, throw out all cached results.
            AppDomain.Process.WriteCount++;
        }
        #endregion
    }
}
