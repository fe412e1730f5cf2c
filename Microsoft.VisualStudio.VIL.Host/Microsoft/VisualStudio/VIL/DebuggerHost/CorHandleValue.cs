using System;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using DebuggerHost;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A ICorHandleValue object that implements the strongly typed methods and properties of ICorHandleValue
    /// </summary>
    sealed internal class CorHandleValue : CorReferenceValue, ICorHandleValue
    {
        /// <summary>
        /// The constructor for the CorHandleValue class.
        /// </summary>
        /// <param name="handleValue">underlying COM interface</param>
        /// <param name="appDomain">underlying AppDomain</param>
        /// <remarks>This constructor is useful when constructing an actual CorHandleValue object.</remarks>
        internal CorHandleValue(ICorDebugHandleValue handleValue, CorAppDomain appDomain) : base(handleValue, appDomain)
        {
        }

        /// <summary>
        /// This constructor is used to create a Handle Value object.
        /// </summary>
        /// <param name="state">state object with various info required to construct the Handle Value</param>
        /// <remarks>This constructor is useful when constructing a synthethic CorHandleValue object.</remarks>
        internal CorHandleValue(CorValue.State state) : base(state)
        {
        }

        #region IHandleValue members

        /// <summary>
        /// Disposes the underlying handle value. You must use this when you create a heap value handle using 
        /// CreateHandle() or TryCreateHandle().
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "hr")]
        public void Dispose()
        {
            HandleValue.Dispose();
        }

        /// <summary>
        /// CorDebugHandleType of the underlying handle value.
        /// </summary>
        public CorDebugHandleType HandleType
        {
            get 
            {
                CorDebugHandleType handleType;
                HandleValue.GetHandleType(out handleType);
                return handleType;
            }
        }

        /// <summary>
        /// A strongly typed wrapper around the underlying ICorDebugHandleValue interface
        /// </summary>
        private ICorDebugHandleValue HandleValue
        {
            get { return (ICorDebugHandleValue)ICorDebugValue; }
        }

        #endregion
    }
}
