using System;
using System.Text;
using System.Reflection.Adds;
using DebuggerHost;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// An ICorStringValue that implements the strongly typed methods and properties of ICorStringValue
    /// </summary>
    sealed internal class CorStringValue : CorHeapValue, ICorStringValue
    {
        /// <summary>
        /// Creates a CorStringValue
        /// </summary>
        /// <param name="state"></param>
        internal CorStringValue(CorValue.State state) : base(state)
        {
        }

        #region ICorStringValue Members

        /// <summary>
        /// The value of the underlying string
        /// </summary>
        public string String
        {
            get 
            {
                // GetString does not work when length is zero.
                if ( Length == 0 )
                    return "";

                uint pcchstr;
                char[] strFromCor = new char[this.Length];
                ((ICorDebugStringValue)ICorDebugValue).GetString((uint)strFromCor.Length, out pcchstr, strFromCor);

                return new String(strFromCor);                                       
            }
        }

        /// <summary>
        /// Compatibility for porting abstraction layer.
        /// </summary>
        public void GetString(uint cchString, out uint pcchString, char[] str)
        {
            ((ICorDebugStringValue)ICorDebugValue).GetString(cchString, out pcchString , str);
        }

        /// <summary>
        /// The length of the underlying string
        /// </summary>
        public int Length
        {
            get 
            {
                uint actualLength;
                ((ICorDebugStringValue)ICorDebugValue).GetLength(out actualLength);
                return (int)actualLength;
            }
        }
        #endregion
    }
}
