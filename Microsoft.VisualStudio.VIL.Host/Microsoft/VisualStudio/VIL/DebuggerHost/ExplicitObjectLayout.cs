/*
 * Answers object-size and field-offset queries from a size and a field-to-offset map given by its
 * creator, computing nothing itself.
 */
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger.Metadata;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class ExplicitObjectLayout : IObjectLayout
    {
        private int m_size;
        private Dictionary<FieldInfo, int> m_fieldOffsets;

        internal ExplicitObjectLayout(int size, Dictionary<FieldInfo, int> fieldOffsets)
        {
            m_size = size;
            m_fieldOffsets = fieldOffsets;
        }

        #region IObjectLayout members
        public int ObjectSize
        {
            get
            {
                return m_size;
            }
        }

        /// <summary>
        /// A field absent from the map makes the lookup throw KeyNotFoundException, which the catch
        /// rethrows unchanged to the caller.
        /// </summary>
        public int GetFieldOffset(FieldInfo field)
        {
            int offset;
            try
            {
                offset = m_fieldOffsets[field];
            }
            catch (KeyNotFoundException)
            {
                throw;
            }
            return offset;
        }
        #endregion IObjectLayout members
    }
}
