using System;

namespace Ilrun
{
    #region Tool Interface Layer

    /// <summary>
    /// The root of the hierarchy
    /// </summary>
    public abstract class WrapperBase : System.MarshalByRefObject
    {
        // COM object
        private object m_comObject;

        /// <summary>
        /// Constructs the wrapper
        /// </summary>
        /// <param name="value"></param>
        protected WrapperBase(object value)
        {
            m_comObject = value;
        }

        /// <summary>
        /// Equals
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            if (!(obj is WrapperBase))
            {
                return false;
            }
            return (((WrapperBase)obj).COMObject == COMObject);
        }

        /// <summary>
        /// GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return COMObject.GetHashCode();
        }

        /// <summary>
        /// operator==
        /// </summary>
        /// <param name="operand"></param>
        /// <param name="operand2"></param>
        /// <returns></returns>
        public static bool operator ==(WrapperBase operand, WrapperBase operand2)
        {
            if (Object.ReferenceEquals(operand, operand2)) return true;
            if (Object.ReferenceEquals(operand, null)) return false;
            return operand.Equals(operand2);
        }

        /// <summary>
        /// operator!=
        /// </summary>
        /// <param name="operand"></param>
        /// <param name="operand2"></param>
        /// <returns></returns>
        public static bool operator !=(WrapperBase operand, WrapperBase operand2)
        {
            return !(operand == operand2);
        }

        /// <summary>
        /// the COM Object that's being wrapped
        /// </summary>
        protected virtual object COMObject
        {
            get { return m_comObject; }
        }
    }

    #endregion
}
