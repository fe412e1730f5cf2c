using System;
using System.Linq;
using System.Reflection.Adds;
using DebuggerHost;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// An ICorArrayValue that implements the strongly typed methods and properties of ICorArrayValue
    /// </summary>
    sealed internal class CorArrayValue : CorValue, ICorArrayValue
    {
        /// <summary>
        /// The constructor of CorArrayValue.
        /// </summary>
        /// <param name="arrayValue">underlying array value</param>
        /// <param name="appDomain">underlying CorAppDomain</param>
        /// <remarks>This constructor is useful when constructing an actual array value from the debuggee process.</remarks>
        internal CorArrayValue(ICorDebugArrayValue arrayValue, CorAppDomain appDomain)
            : base(arrayValue, appDomain)
        {
        }

        /// <summary>
        /// This constructor is used to create an Array Value in some situations.
        /// </summary>
        /// <param name="state">contains the state (ICorArrayValue) to use when constructing a CorArrayValue.</param>
        internal CorArrayValue(CorValue.State state)
            : base(state)
        {
        }

        /// <summary>
        /// An strongly typed interface for the ICorArrayValue that is contained in m_state
        /// </summary>
        private ICorDebugArrayValue ArrayVal
        {
            get { return (ICorDebugArrayValue)m_state.ICorDebugValue; }
        }

        #region ICorArrayValue Members

        /// <summary>
        /// Retrives the base indicies of the array
        /// </summary>
        /// <param name="cdim">Number of dimensions in the indicies array</param>
        /// <param name="indices">array of size cdim. The base indicies are placed into this array.</param>
        public void GetBaseIndicies(uint cdim, uint[] indices)
        {
            ArrayVal.GetBaseIndicies(cdim, indices);
        }

        /// <summary>
        /// Returns the base indicies of the array
        /// </summary>
        /// <returns>array of base indicies</returns>
        /// <remarks>
        /// This is a convenience method that wraps GetBaseIndicies() and it calls GetBaseIndicies() with 
        /// cDim == Rank of the array.
        /// </remarks>
        public int[] GetBaseIndicies()
        {
            uint[] array = new uint[this.Rank];
            GetBaseIndicies((uint)array.Length, array);

            int[] signedArr = new int[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                signedArr[i] = (int)array[i];
            }
            return signedArr;
        }

        /// <summary>
        /// The count of elements in the underlying array
        /// </summary>
        public int Count
        {
            get 
            {
                uint count;
                ArrayVal.GetCount(out count);
                return (int)count;
            }
        }

        /// <summary>
        /// The rank (or number of dimensions) in the underlying array
        /// </summary>
        public int Rank
        {
            get 
            {
                uint rank;
                ArrayVal.GetRank(out rank);
                return (int)rank;
            }
        }

        /// <summary>
        /// Indicates whether the underlying array has base indicies
        /// </summary>
        public bool HasBaseIndicies
        {
            get
            {
                int hasBaseIndicies;
                ArrayVal.HasBaseIndicies(out hasBaseIndicies);
                return (hasBaseIndicies != 0) ? true : false;
            }
        }

        /// <summary>
        /// Retrieves the dimensions of the underlying array
        /// </summary>
        /// <returns>array of dimensions</returns>
        public int[] GetDimensions()
        {
            uint[] dims = new uint[Rank];
            ArrayVal.GetDimensions((uint)dims.Length, dims);

            return Array.ConvertAll<uint, int>(dims, delegate(uint u) { return (int)u; });
        }

        /// <summary>
        /// Retrieves the dimensions of the underlying array
        /// </summary>
        /// <param name="cdim">the size of the array</param>
        /// <param name="dims">the array to hold the dimensions</param>
        public void GetDimensions(uint cdim, uint[] dims)
        {
            ArrayVal.GetDimensions(cdim, dims);
        }

        /// <summary>
        /// Obtains the Value object in the array given an array of indices representing the element in the one dimensional or multidimensional array
        /// </summary>
        /// <param name="indices">array of indicies. The size of the array should equal Rank</param>
        /// <returns>the array element. Invalid array indexes return null</returns>
        public ICorValue GetElement(int[] indices)
        {
            if (IsFirstElement(indices) && m_state.FirstArrayElement != null)
                return m_state.FirstArrayElement;

            ICorDebugValue resultValue;
            ArrayVal.GetElement((uint)indices.Length, indices, out resultValue);
            CorValue result = resultValue == null 
                ? null 
                : new CorValue(resultValue, this.AppDomain);

            PostGetElement(indices, result);

            return result;
        }

        private void PostGetElement(int[] indices, CorValue result)
        {
            // Post-getElement hook to memoize the results
            if (IsFirstElement(indices))
                m_state.FirstArrayElement = result;

            if (result == null)
                return;

            // Post-getElement for exacttype
            if (m_state.ArrayElementType == null)
            {
                if (this.ExactType.LmrType.GetElementType().IsValueType)
                    m_state.ArrayElementType = result.ExactType;
            }
            else
            {
                result.SetExactType(m_state.ArrayElementType);
            }
        }

        /// <summary>
        /// Check if the indices refer to the first element of the array
        /// </summary>
        /// <param name="indices">array of indices. The size of the array should equal Rank</param>
        /// <returns>bool to indicate whether the indices point to the first element</returns>
        private bool IsFirstElement(int[] indices)
        {
            int[] firstElementIndices = new int[indices.Length];
            if (HasBaseIndicies)
            {
                firstElementIndices = this.GetBaseIndicies();
            }

            // Check every index
            for (int i = 0; i < indices.Length; i++)
            {
                if (indices[i] != firstElementIndices[i])
                    return false;
            }

            // All of the indices are equal to their respective base indices
            return true;
        }

        /// <summary>
        /// Retrieves the element in a single dimensional array. 
        /// </summary>
        /// <param name="position">index of the element starting from base indicies and ending at Count-Rank+1</param>
        /// <returns>the object representing the element. invalid array indices return null.</returns>
        /// <remarks> 
        /// This is not defined for multidimensional arrays. See GetElement()
        /// </remarks>
        public ICorValue GetElementAtPosition(int position)
        {
            // To improve efficiency of certain algorithms, memoize the effect of 
            // retrieving the first element of the array. The next element should be
            // retrieved lazily on-demand.
            if (position == 0 && m_state.FirstArrayElement != null)
            {
                return m_state.FirstArrayElement;
            }

            ICorDebugValue resultValue;
            ArrayVal.GetElementAtPosition((uint)position, out resultValue);
            CorValue result = resultValue == null 
                ? null 
                : new CorValue(resultValue, AppDomain);

            PostGetElement(new int[] { HasBaseIndicies ? position + GetBaseIndicies()[0] : position }, result);

            return result;
        }
        #endregion
    
}
}
