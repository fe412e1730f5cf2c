/*
 * Reports an object's size and field offsets by querying its value in the debuggee: the size is
 * the value's Size, and each offset is the field's address minus the object's start address.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.VisualStudio.Debugger.Metadata;

using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Object layout using ICorValues
    /// </summary>
    internal class CorValueObjectLayout : IObjectLayout
    {
        internal CorValueObjectLayout(ICorValue value)
        {
            m_value = value;
        }

        public Int32 ObjectSize
        {
            get { return m_value.Size; }
        }

        public Int32 GetFieldOffset(FieldInfo field)
        {
            ICorValue value = m_value;
            UInt64 start = value.Address;

            // An object at 0x1000 whose field sits at 0x1008 gives an offset of 8.
            return (Int32)(
                        CorValueUtility.GetFieldValue(value.CastToObjectValue(), field).Address - start
                        );
        }

        private ICorValue m_value;
    }
}
