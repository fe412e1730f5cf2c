using System;
using System.Linq;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using DebuggerHost;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// A ICorObjectValue that implements the strongly typed methods and properties of ICorObjectValue
    /// </summary>
    sealed internal class CorObjectValue : CorValue, ICorObjectValue
    {
        /// <summary>
        /// The constructor of CorObjectValue.
        /// </summary>
        /// <param name="objectValue">underlying object value</param>
        /// <param name="appDomain">underlying CorAppDomain</param>
        /// <remarks>This constructor is useful when constructing an actual object value from the debuggee process.</remarks>
        internal CorObjectValue(ICorDebugObjectValue objectValue, CorAppDomain appDomain)
            : base(objectValue, appDomain)
        {
        }

        /// <summary>
        /// This constructor is used to create a synthetic Object Value in some situations.
        /// </summary>
        /// <param name="state">contains the state of the newly created object value</param>
        /// <remarks>This constructor is useful when constructing a synthetic CorObjectValue objects.</remarks>
        internal CorObjectValue(CorValue.State state)
            : base(state)
        {
        }

        #region ICorObjectValue Members

        /// <summary>
        /// Determines if this object value is actually a COM Object
        /// </summary>
        public bool IsComObject
        {
            get { return ICorDebugValue is ICorDebugComObjectValue; }
        }

        /// <summary>
        /// Retreives the available COM object interfaces at the target.
        /// </summary>
        /// <param name="bIInspectableOnly">
        /// Set this flag to retrieve only the WinRT IInspectable interfaces. 
        /// Retrieves all interfaces if this flag is unset.</param>
        /// <returns>array of CorTypes</returns>
        public CorType[] GetCachedInterfaceTypes(bool bIInspectableOnly)
        {
            ICorDebugTypeEnum enumVal;

            ((ICorDebugComObjectValue)ICorDebugValue).GetCachedInterfaceTypes( bIInspectableOnly ? 1 : 0 , out enumVal);
            uint actual;
            enumVal.GetCount( out actual );
            ICorDebugType[] types = new ICorDebugType[ actual ];
            uint actualReturned;
            enumVal.Next(actual, types, out actualReturned);
            if (actualReturned != actual)
                throw new InvalidOperationException("Next() returned fewer items that expected");

            CorType[] ret = new CorType[ actual ];
            for (int i = 0; i < ret.Length; ++i)
                ret[i] = new CorType(types[i],  AppDomain);
            return ret;
        }

        /// <summary>
        /// Retreives the available COM object interface pointers at the target
        /// </summary>
        /// <param name="bIInspectableOnly">
        /// Set this flag to retrieve only the WinRT IInspectable interfaces.
        /// Retrieves all interfaces if this flag is unset.</param>
        /// <param name="celt">number of pointers</param>
        /// <param name="celtFetched">pointers actually retrieved</param>
        /// <param name="ptrs">the actual pointers</param>
        public void GetCachedInterfacePointers(bool bIInspectableOnly, int celt, out int celtFetched, ulong[] ptrs)
        {
            ((ICorDebugComObjectValue)ICorDebugValue).GetCachedInterfacePointers(bIInspectableOnly ? 1 : 0, celt, out celtFetched, ptrs);
        }

        /// <summary>
        /// Determines if the underlying object value supports exception stack traces
        /// </summary>
        public bool SupportsExceptionStackTrace
        {
            get { return ICorDebugValue is ICorDebugExceptionObjectValue; }
        }

        /// <summary>
        /// Gets the native stackframe pointers that correspond to where the specified System.Exception happened.
        /// </summary>
        /// <param name="maxFrames">maximum number of frames to retrieve</param>
        /// <returns>array of native stackframe pointers</returns>
        public CorDebugExceptionObjectStackFrame[] GetExceptionStackTrace(int maxFrames)
        {
            ICorDebugExceptionObjectValue debugExceptionValue = ICorDebugValue as ICorDebugExceptionObjectValue;
            if ( debugExceptionValue == null )
                throw new ExceptionStackTraceNotSupportedException();

            ICorDebugExceptionObjectCallStackEnum callStackEnum;
            int hr = debugExceptionValue.EnumerateExceptionCallStack(out callStackEnum);

            if (hr != (int)HResult.S_OK)
                throw new ExceptionStackTraceNotSupportedException();

            uint actual;
            callStackEnum.GetCount(out actual);
            CorDebugExceptionObjectStackFrame[] stackFrames = new CorDebugExceptionObjectStackFrame[Math.Min((long)actual, (long)maxFrames)];

            uint actualReturned;
            hr = callStackEnum.Next((uint)stackFrames.Length, stackFrames, out actualReturned);

            if (hr != (int)HResult.S_OK)
                throw new ExceptionStackTraceNotSupportedException();

            return stackFrames;
        }

        /// <summary>
        /// Retrieves the value of a field in the underlying object.
        /// </summary>
        /// <remarks>Non-static fields are accessed via the this pointer. Invalid fields return null.</remarks>
        /// <param name="field">target field</param>
        /// <returns>if the field is valid, returns the value of the field, otherwise returns null.</returns>
        public HResult TryGetFieldValue(FieldInfo field, out ICorValue result)
        {
            AssemblyResolver loader = (AssemblyResolver)LmrPlumbing.GetTypeUniverseForField(field);
            CorAppDomain appDomain = loader.AppDomain;
            CorModule corModule = loader.TryGetCorModule(field.Module);
            if (corModule == null)
            {
                result = null;
                return HResult.E_FAIL;
            }
            CorClass corClass = corModule.GetClassFromToken(field.DeclaringType.MetadataToken);

            return TryGetFieldValue(corClass, field.MetadataToken, out result);
        }

        /// <summary>
        /// Retrieves the value of a field in the underlying object.
        /// </summary>
        /// <remarks>Non-static fields are accessed via the this pointer. Invalid fields return null.</remarks>
        /// <param name="managedClass">the class type</param>
        /// <param name="fieldToken">the field token</param>
        /// <returns>if the field is valid, returns the value of the field, otherwise returns null.</returns>
        public HResult TryGetFieldValue(CorClass managedClass, int fieldToken, out ICorValue result)
        {
            result = null;

            ICorDebugValue icdValue;
            int actual = ICorDebugObjectValue.GetFieldValue(managedClass.m_class, (uint)fieldToken, out icdValue);
            
            if (actual == (int)HResult.S_OK)
            {
                result = new CorValue(icdValue, managedClass.AppDomain);                
            }
         
            return (HResult)actual;
        }
        #endregion

        ///<summary>
        /// A strongly typed version of the underlying ICorDebugObjectValue        
        ///</summary>
        private new ICorDebugObjectValue ICorDebugObjectValue
        {
            get { return (ICorDebugObjectValue)m_state.ICorDebugValue; }
        }
    }
}
