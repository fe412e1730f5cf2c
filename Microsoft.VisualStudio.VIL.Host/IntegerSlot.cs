using System;
using System.Collections.Generic;
using System.Diagnostics;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// Special class for the representation of a variety of primitive types, including chars, booleans, signed
    /// and unsigned integer. This class should not be used to represent floating-point or IntPtr/UIntPtr types.
    /// </summary>
    /// <remarks>
    /// The reason this class exists is to save the complexity of creating a class per primitive type 
    /// (bool, short, int, unsigned long, byte, etc). While each primitive type actually has a slightly 
    /// different representation in a given instance of the CLR (eg., only the lower byte is valid for byte), 
    /// we happily create I4 values for the bool values of TRUE and FALSE and not be very worried. 
    /// </remarks>
    [DebuggerDisplay("{DebuggerDisplay()}")]
    internal class IntegerSlot : DefaultSlot
    {
        Integer m_value;
        Type m_type;

        /// <summary>
        /// Factory constructor used for making an IntegerSlot from an Integer value. The type of the slot will be
        /// the default type to which the Integer value maps.
        /// </summary>
        internal IntegerSlot(Integer value, IHost host)
            : base(host)
        {
            m_value = value;
            m_type = host.TypeUniverse.GetBuiltInType(m_value.Type);
        }
        
        /// <summary>
        /// This slot type contains a few special optimizations, and this is one of them. Here, if the primitive contains
        /// all valid bits for its type, copying ita way we already know how to is much more efficient than attempting
        /// to copy each byte
        /// </summary>
        public override void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            if (m_value.AreAllBitsValidForType())
            {
                var primitiveValueBytes = PrimitiveImpl.GetBytes(m_value.GetAsPrimitiveValue());
                Array.Copy(primitiveValueBytes, slotOffset, buffer, bufferOffset, length);
            }
            else
            {
                base.GetBytes(buffer, bufferOffset, slotOffset, length);
            }
        }

        public override Type GetTypeX()
        {
            return m_type;
        }

        public override string ToString()
        {
            return m_value.ToString();
        }

        /// <summary>
        /// An IntegerSlot is only used to implement the supported primitive types (boolean, char, int8, int16,
        /// int32, int64, unsigned int8, unsigned int16, unsigned int32, and unsigned int64, native int, and native unsigned int).
        /// Field access on such a slot is delegated to the CLR version in use.
        /// </summary>
        public override Slot GetField(FieldInfo field)
        {
            return ClrVersionUtility.GetClrVersion(Host).GetFieldOfPrimitive(this, field);
        }

        internal override Integer GetAsIntegerValue()
        {
            return m_value;
        }

        internal override ICollection<Slot> ChildSlots
        {
            get { return new Slot[0]; }
        }

        internal override Slot TryAutoMarshal(Type expected)
        {
            if (expected.IsEnum)
            {
                Slot hostConvertedValue = TryAutoMarshal(Utility.GetUnderlyingEnumType(expected));
                return SlotFactory.GetSlotForEnum(expected, hostConvertedValue);
            }
            else if (expected.IsPrimitive)
            {
                PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromTypeX(expected);
                return new IntegerSlot(m_value.ConvertUnsafe(primitiveType), Host);
            }
            return base.TryAutoMarshal(expected);
        }

        internal string DebuggerDisplay()
        {
            return "Integer: " + m_value.ToString();
        }


    }

}
