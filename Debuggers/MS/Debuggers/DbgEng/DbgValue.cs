/*
 * Wraps a pointer to an unmanaged _DEBUG_VALUE and reads it back as numbers. The leading bytes
 * hold the value, and the int at byte offset 0x1c holds a type tag. CreateLegacyStruct writes
 * both, Type reads the tag, and the reading conversions reinterpret the leading bytes at the
 * requested width. Only the byte, ushort, uint, ulong, float and double conversions read data; the
 * rest of IConvertible throws InvalidCastException. Both disposal paths pass _innerVal to
 * Module1.delete.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.Globalization;
using System.Security;

namespace MS.Debuggers.DbgEng
{
    public class DbgValue : IConvertible, IDisposable
    {
        unsafe _DEBUG_VALUE* _innerVal;

        /// <summary>
        /// Set by DisposeManaged; the finalize path leaves it false.
        /// </summary>
        bool disposed;

        unsafe private void MarshalFinalize()
        {
            global::Module1.delete(_innerVal);
        }

        /// <summary>
        /// Dispatches on the runtime type of value, not on a target type: a boxed int takes the
        /// Int32 case even when a byte would fit. The Convert calls only unbox, so the culture
        /// never changes the result. Each case writes the number at offset 0 at its own width and
        /// the tag at 0x1c, and signed and unsigned types of the same width share a tag. A null
        /// value throws NullReferenceException from GetType; bool, char, decimal, string and any
        /// other type throw ArgumentException.
        /// </summary>
        internal unsafe static void CreateLegacyStruct(object value, _DEBUG_VALUE* legacyStruct)
        {
            switch (System.Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte:
                    *((sbyte*)legacyStruct) = (sbyte)Convert.ToSByte((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 1;
                    break;

                case TypeCode.Byte:
                    *((byte*)legacyStruct) = Convert.ToByte((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 1;
                    break;

                case TypeCode.Int16:
                    *((short*)legacyStruct) = Convert.ToInt16((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 2;
                    break;

                case TypeCode.UInt16:
                    *((ushort*)legacyStruct) = Convert.ToUInt16((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 2;
                    break;

                case TypeCode.Int32:
                    *((int*)legacyStruct) = Convert.ToInt32((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 3;
                    break;

                // The cast is unchecked, so the bit pattern is kept: 4294967295u is stored as -1,
                // the same four bytes, under the shared tag 3.
                case TypeCode.UInt32:
                    *((int*)legacyStruct) = (int)Convert.ToUInt32((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 3;
                    break;

                case TypeCode.Int64:
                    *((long*)legacyStruct) = (long)Convert.ToInt64((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 4;
                    break;

                // Same for 64 bits: ulong.MaxValue is stored as long -1 with tag 4.
                case TypeCode.UInt64:
                    *((long*)legacyStruct) = (long)Convert.ToUInt64((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 4;
                    break;

                case TypeCode.Single:
                    *((float*)legacyStruct) = Convert.ToSingle((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 5;
                    break;

                case TypeCode.Double:
                    *((double*)legacyStruct) = Convert.ToDouble((object)value, CultureInfo.CurrentCulture);
                    *(int*)((byte*)legacyStruct + 0x1c) = 6;
                    break;
                default:
                    throw new ArgumentException("Unsupported value type.", "value");
            }
        }

        unsafe private void DisposeManaged()
        {
            if (this.disposed) return;
            global::Module1.delete(_innerVal);
            this.disposed = true;
        }

        /// <summary>
        /// Reads back the tag that CreateLegacyStruct writes at offset 0x1c and casts it to
        /// DbgValueType without checking that it is a defined member.
        /// </summary>
        public unsafe DbgValueType Type
        {
            get
            {
                return (DbgValueType)(*(int*)((byte*)this._innerVal + 0x1c));
            }
        }

        #region IConvertible 成员

        /// <summary>
        /// Returns the type code of the wrapper class itself, which is TypeCode.Object, not the
        /// code of the stored value.
        /// </summary>
        public virtual TypeCode GetTypeCode()
        {
            return System.Type.GetTypeCode(GetType());
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public virtual bool ToBoolean(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        /// <summary>
        /// Like the other reading conversions, this ignores Type and the format provider and reads
        /// the leading bytes at its own width. For example, after CreateLegacyStruct stores
        /// (ushort)0x1234, ToByte returns 0x34 on little-endian hardware.
        /// </summary>
        public virtual unsafe byte ToByte(IFormatProvider provider)
        {
            return *(byte*)this._innerVal;
        }

        [return: MarshalAs(UnmanagedType.U2)]
        public virtual char ToChar(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual DateTime ToDateTime(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual decimal ToDecimal(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual unsafe double ToDouble(IFormatProvider provider)
        {
            return *(double*)this._innerVal;
        }

        /// <summary>
        /// The signed conversions throw InvalidCastException, as do bool, char, decimal, DateTime,
        /// string and ToType, even when Type holds the tag of a signed value.
        /// </summary>
        public virtual short ToInt16(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual int ToInt32(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual long ToInt64(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual sbyte ToSByte(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual unsafe float ToSingle(IFormatProvider provider)
        {
            return *(float*)this._innerVal;
        }

        public virtual string ToString(IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual object ToType(Type conversionType, IFormatProvider provider)
        {
            throw new InvalidCastException();
        }

        public virtual unsafe ushort ToUInt16(IFormatProvider provider)
        {
            return *(ushort*)this._innerVal;
        }

        public virtual unsafe uint ToUInt32(IFormatProvider provider)
        {
            return *(uint*)this._innerVal;
        }

        public virtual unsafe ulong ToUInt64(IFormatProvider provider)
        {
            return *(ulong*)this._innerVal;
        }

        #endregion

        /// <summary>
        /// Each explicit operator passes a null provider to the matching ToX method, so (uint)value
        /// reads four bytes exactly as ToUInt32 does; a null value throws NullReferenceException.
        /// </summary>
        public static explicit operator byte(DbgValue value)
        {
            return value.ToByte(null);
        }

        public static explicit operator double(DbgValue value)
        {
            return value.ToDouble(null);
        }

        public static explicit operator float(DbgValue value)
        {
            return value.ToSingle(null);
        }

        public static explicit operator ushort(DbgValue value)
        {
            return value.ToUInt16(null);
        }

        public static explicit operator uint(DbgValue value)
        {
            return value.ToUInt32(null);
        }

        public static explicit operator ulong(DbgValue value)
        {
            return value.ToUInt64(null);
        }

        /// <summary>
        /// True runs DisposeManaged, which deletes _innerVal once and sets disposed; false deletes it
        /// without touching the flag. Both paths pass the same pointer to Module1.delete.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                DisposeManaged();
            }
            else
            {
                MarshalFinalize();
            }
        }

        /// <summary>
        /// SuppressFinalize follows because the unmanaged structure has already been passed to
        /// Module1.delete.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    
}
