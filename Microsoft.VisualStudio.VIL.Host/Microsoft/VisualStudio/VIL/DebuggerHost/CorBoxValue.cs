using System;
using Ilrun;
using DebuggerHost;
using System.Runtime.InteropServices;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// An ICorBoxValue that implements the strongly typed methods and properties of ICorBoxValue
    /// </summary>
    sealed internal class CorBoxValue : CorValue, ICorBoxValue
    {
        /// <summary>
        /// The constructor of CorBoxValue.
        /// </summary>
        /// <param name="boxedValue">underlying ICorDebugBoxValue object.</param>
        /// <param name="appDomain">underlying CorAppDomain object.</param>
        /// <remarks>This constructor is useful when constructing an actual object value from the debuggee process.</remarks>
        internal CorBoxValue(ICorDebugBoxValue boxedValue, CorAppDomain appDomain)
            : base(boxedValue, appDomain)
        {
        }

        /// <summary>
        /// This constructor is used to create a Boxed Value in some situations.
        /// </summary>
        /// <param name="state">state object to use when constructing the ICorBoxValue.</param>
        internal CorBoxValue(CorValue.State state) 
            : base( state )
        {
        }

        #region ICorBoxValue Members
        /// <summary>
        /// Boxed objects are really a pointer to an object - this method returns the underlying object.
        /// </summary>
        /// <returns>underlying object.</returns>
        public ICorObjectValue GetObject()
        {
            try
            {
                ICorDebugObjectValue objectVal;
                ((ICorDebugBoxValue)m_state.ICorDebugValue).GetObject(out objectVal);
                return objectVal == null 
                    ? null 
                    : new CorObjectValue(objectVal, AppDomain);
            }
            catch (COMException e) when ( e.GetErrorCode() == (int)HResult.CORDBG_E_CLASS_NOT_LOADED )
            {
                throw new CorDebugFailureException((HResult)e.GetErrorCode());
            }
        }

        #endregion
    }
}
