using System;
using System.Linq;
using System.Reflection.Adds;
using Ilrun;
using DebuggerHost;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// References either a strip boxed type or an actual object.
    /// 
    ///   po foo
    ///   Box<T> = {foo}
    ///   po printf("%p\n", &foo)
    ///   0x12345678
    ///   po foo = 4
    ///   Box<T> = 4
    ///   po ((int*)printf("%p\n", &foo))[0] = (int)0xcccccccc
    ///   Box<T> = <invalid pointer>
    ///   
    /// </summary>
    sealed internal class CorBoxStrippedReferenceValue : ICorReferenceValue
    {
        // Contains the strongly typed adapter over the original reference value
        ICorReferenceValue m_boxRef;

        internal CorBoxStrippedReferenceValue(ICorReferenceValue refToBox)
        {
            m_boxRef = refToBox;
        }

        #region ICorReferenceValue Members

        /// <summary>
        /// Indicates if the underlying referene value is null
        /// </summary>
        public bool IsNull
        {
            get { return m_boxRef.IsNull; }
        }

        /// <summary>
        /// Returns the managed address of the underlying object
        /// </summary>
        /// <remarks>
        /// If the reference is null, this returns 0. If the reference is valid, then this returns the underlying value of the
        /// camouflage box.
        /// </remarks>
        public long Value
        {
            get
            {
                // A reference whose value is null returns 0
                if (m_boxRef.IsNull)
                    return 0;

                // A reference whose value is an object, return the address of the box content, not of the box itself.
                return (long)Dereference().Address;
            }
        }

        /// <summary>
        /// Dereferences the underlying reference
        /// </summary>
        /// <returns>strongly typed object within the camouflage box</returns>
        /// <remarks>This is guaranteed to work since the camouflage box has already disclosed what was in its content.</remarks>
        public ICorValue Dereference()
        {
            // Underlying value is valid because Box<T> constructs hide its character.
            return m_boxRef.Dereference().CastToBoxValue().GetObject();
        }

        /// <summary>
        /// Dereferences the underlying reference
        /// </summary>
        /// <param name="result">strongly typed object within the camouflage box</param>
        /// <returns>result code from dereferencing the box</returns>
        public HResult TryDereference(out ICorValue result)
        {
            ICorValue underlyingValue;
            HResult tryDerefBox;

            // TryDereference the camouflag box itself and check for valid hresult.
            tryDerefBox = m_boxRef.TryDereference(out underlyingValue);
            if (tryDerefBox != HResult.S_OK)
            {
                result = null;
                return tryDerefBox;
            }

            result = underlyingValue.CastToBoxValue().GetObject();
            return tryDerefBox;
        }

        /// <summary>
        /// Sets the value of the underlying reference
        /// </summary>
        /// <param name="address">address to set value to</param>
        public void SetValue(long address)
        {
            throw new CorDebugFailureException("CorBoxStrippedReferenceValue::SetValue() not implemented",
                        HResult.E_FAIL);
        }

        /// <summary>
        /// The underlying CorAppDomain of the value
        /// </summary>
        public CorAppDomain AppDomain
        {
            get { return m_boxRef.AppDomain; }
        }

        /// <summary>
        /// The address of the reference (not the underlying value)
        /// </summary>
        public ulong Address
        {
            get { return 0; }
        }

        /// <summary>
        /// The size of the reference (pointer)
        /// </summary>
        public int Size
        {
            get { return IntPtr.Size; }
        }

        /// <summary>
        /// The LMR type of the underlying value
        /// </summary>
        public Microsoft.VisualStudio.Debugger.Metadata.Type LmrType
        {
            get { return m_boxRef.LmrType; }
        }

        /// <summary>
        /// The CorElementType of the reference (always an ELEMENT_TYPE_BYREF)
        /// </summary>
        public CorElementType Type
        {
            get { return CorElementType.ELEMENT_TYPE_BYREF; }
        }

        public bool IsSynthetic
        {
            get { return false; }
        }
        #endregion

        #region ICorValue Members

        /// <summary>
        /// Cast to ICorHeapValue
        /// </summary>
        /// <returns></returns>
        public ICorHeapValue CastToHeapValue()
        {
            return null;
        }

        /// <summary>
        /// Cast to ICorArrayValue
        /// </summary>
        /// <returns></returns>
        public ICorArrayValue CastToArrayValue()
        {
            return null;
        }

        /// <summary>
        /// Cast to ICorStringValue
        /// </summary>
        /// <returns></returns>
        public ICorStringValue CastToStringValue()
        {
            return null;
        }

        /// <summary>
        /// Cast to ICorBoxValue
        /// </summary>
        /// <returns></returns>
        public ICorBoxValue CastToBoxValue()
        {
            return null;
        }

        /// <summary>
        /// Cast to ICorObjectValue
        /// </summary>
        /// <returns></returns>
        public ICorObjectValue CastToObjectValue()
        {
            return null;
        }

        /// <summary>
        /// Cast to ICorReferenceValue
        /// </summary>
        /// <returns></returns>
        public ICorReferenceValue CastToReferenceValue()
        {
            return this;
        }

        /// <summary>
        /// Cast to ICorGenericValue
        /// </summary>
        /// <returns></returns>
        public ICorGenericValue CastToGenericValue()
        {
            return null;
        }

        /// <summary>
        /// Cast to ICorHandleValue
        /// </summary>
        /// <returns></returns>
        public ICorHandleValue CastToHandleValue()
        {
            return null;
        }

        /// <summary>
        /// Asserts that the underlying COM object has not been neutered
        /// </summary>
        public void AssertNotNeutered()
        {
            m_boxRef.AssertNotNeutered();
        }
       
        #endregion
    }
}
