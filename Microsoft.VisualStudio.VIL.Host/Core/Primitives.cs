/*
 * Maps between the interpreter's fourteen primitive kinds and three other views of a type: its
 * full type name, its metadata element type and its byte size. It also turns a wrapped primitive
 * into its bytes and converts boxed primitives between kinds without overflow checks.
 * `ConvertUnchecked` routes each non-floating input through `GetRawBits`, which widens it to 64
 * bits, and then narrows those bits to the target kind. `Integer` pairs a boxed value with the
 * kind found from its runtime type name, and builds its conversions from those helpers.
 */
using System;
using System.Globalization;
using System.Reflection.Adds;
using MType = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// The primitive kinds of the evaluation stack discipline (see PrimitiveValue).
    /// </summary>
    internal enum PrimitiveType
    {
        /// <summary>
        /// Zero and the default of the enum; the lookups return it to mean "no primitive kind".
        /// </summary>
        Null,
        Bool,
        Char,
        I1,
        U1,
        I2,
        U2,
        I4,
        U4,
        I8,
        U8,
        R4,
        R8,
        /// <summary>
        /// Native-sized integers, so their width follows the pointer size of the host process.
        /// </summary>
        I,
        U,
        /// <summary>
        /// Shares the value 0 with `Null`, so any comparison or switch treats the two names as the
        /// same value.
        /// </summary>
        TYPE_UNUSED = Null,
    }

    /// <summary>
    /// Names the "no primitive" answer of the PrimitiveImpl lookups.
    /// </summary>
    internal static class PrimitiveKind
    {
        /// <summary>
        /// Gives callers a name for the "not a primitive" result that compares equal to
        /// `PrimitiveType.Null`.
        /// </summary>
        public const PrimitiveType Null = PrimitiveType.Null;
    }

    internal static class PrimitiveImpl
    {
        internal static PrimitiveType GetPrimitiveTypeFromSystemType(System.Type type)
        {
            // Always throws for a name outside the switch, so a non-primitive such as
            // `System.Decimal` or an enum type raises an exception.
            return GetPrimitiveTypeFromSystemType(type.FullName, true);
        }

        /// <summary>
        /// Matching is exact and case-sensitive on the full name. With `fThrowOnError` false, an
        /// unknown name returns `Null` rather than raising.
        /// </summary>
        internal static PrimitiveType GetPrimitiveTypeFromSystemType(string fullName, bool fThrowOnError)
        {
            switch (fullName)
            {
                case "System.Boolean": return PrimitiveType.Bool;
                case "System.Char": return PrimitiveType.Char;
                case "System.SByte": return PrimitiveType.I1;
                case "System.Byte": return PrimitiveType.U1;
                case "System.Int16": return PrimitiveType.I2;
                case "System.UInt16": return PrimitiveType.U2;
                case "System.Int32": return PrimitiveType.I4;
                case "System.UInt32": return PrimitiveType.U4;
                case "System.Int64": return PrimitiveType.I8;
                case "System.UInt64": return PrimitiveType.U8;
                case "System.Single": return PrimitiveType.R4;
                case "System.Double": return PrimitiveType.R8;
                case "System.IntPtr": return PrimitiveType.I;
                case "System.UIntPtr": return PrimitiveType.U;
            }
            if (fThrowOnError)
            {
                throw new InterpreterExecutionException("Not a primitive type: " + fullName);
            }
            return PrimitiveType.Null;
        }

        /// <summary>
        /// Primitive kind of a universe type; enums and pointers are not primitives here.
        /// </summary>
        internal static PrimitiveType GetPrimitiveTypeFromTypeX(MType type)
        {
            // The `IsPrimitive` test runs before the name lookup, so null, enums, pointers and
            // structs return `Null` without a name comparison.
            if (type == null || !type.IsPrimitive)
            {
                return PrimitiveType.Null;
            }
            // Passes false so that an unmatched primitive name yields `Null` rather than an
            // exception.
            return GetPrimitiveTypeFromSystemType(type.FullName, false);
        }

        internal static int GetSize(CorElementType type)
        {
            return Utility.GetPrimitiveTypeSize(type);
        }

        /// <summary>
        /// Sizes follow the stored width of each kind: `Bool` is 1 byte and `Char` is 2. `Null` and
        /// any other value fall through to the exception.
        /// </summary>
        internal static int GetSize(PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.Bool:
                case PrimitiveType.I1:
                case PrimitiveType.U1:
                    return 1;
                case PrimitiveType.Char:
                case PrimitiveType.I2:
                case PrimitiveType.U2:
                    return 2;
                case PrimitiveType.I4:
                case PrimitiveType.U4:
                case PrimitiveType.R4:
                    return 4;
                case PrimitiveType.I8:
                case PrimitiveType.U8:
                case PrimitiveType.R8:
                    return 8;
                case PrimitiveType.I:
                case PrimitiveType.U:
                    // This is 8 in a 64-bit process and 4 in a 32-bit one.
                    return IntPtr.Size;
            }
            throw new InterpreterExecutionException("No size for primitive type " + type);
        }

        internal static CorElementType GetCorElementType(PrimitiveType type)
        {
            switch (type)
            {
                case PrimitiveType.Bool: return CorElementType.ELEMENT_TYPE_BOOLEAN;
                case PrimitiveType.Char: return CorElementType.ELEMENT_TYPE_CHAR;
                case PrimitiveType.I1: return CorElementType.ELEMENT_TYPE_I1;
                case PrimitiveType.U1: return CorElementType.ELEMENT_TYPE_U1;
                case PrimitiveType.I2: return CorElementType.ELEMENT_TYPE_I2;
                case PrimitiveType.U2: return CorElementType.ELEMENT_TYPE_U2;
                case PrimitiveType.I4: return CorElementType.ELEMENT_TYPE_I4;
                case PrimitiveType.U4: return CorElementType.ELEMENT_TYPE_U4;
                case PrimitiveType.I8: return CorElementType.ELEMENT_TYPE_I8;
                case PrimitiveType.U8: return CorElementType.ELEMENT_TYPE_U8;
                case PrimitiveType.R4: return CorElementType.ELEMENT_TYPE_R4;
                case PrimitiveType.R8: return CorElementType.ELEMENT_TYPE_R8;
                case PrimitiveType.I: return CorElementType.ELEMENT_TYPE_I;
                case PrimitiveType.U: return CorElementType.ELEMENT_TYPE_U;
            }
            throw new InterpreterExecutionException("No element type for primitive type " + type);
        }

        /// <summary>
        /// The casts unbox `BoxedValue` as the exact CLR type that `PrimType` names, so the two
        /// must agree or the cast fails. Bytes come out in the host's `BitConverter` order.
        /// </summary>
        internal static byte[] GetBytes(PrimitiveValue value)
        {
            object o = value.BoxedValue;
            switch (value.PrimType)
            {
                case PrimitiveType.Bool: return BitConverter.GetBytes((bool)o);
                case PrimitiveType.Char: return BitConverter.GetBytes((char)o);
                // `BitConverter` has no `sbyte` overload, so the value is reinterpreted as a byte:
                // -1 becomes 0xFF.
                case PrimitiveType.I1: return new[] { unchecked((byte)(sbyte)o) };
                case PrimitiveType.U1: return new[] { (byte)o };
                case PrimitiveType.I2: return BitConverter.GetBytes((short)o);
                case PrimitiveType.U2: return BitConverter.GetBytes((ushort)o);
                case PrimitiveType.I4: return BitConverter.GetBytes((int)o);
                case PrimitiveType.U4: return BitConverter.GetBytes((uint)o);
                case PrimitiveType.I8: return BitConverter.GetBytes((long)o);
                case PrimitiveType.U8: return BitConverter.GetBytes((ulong)o);
                case PrimitiveType.R4: return BitConverter.GetBytes((float)o);
                case PrimitiveType.R8: return BitConverter.GetBytes((double)o);
                // The native value is widened to the process's pointer width first, giving 8 bytes
                // on 64-bit and 4 on 32-bit.
                case PrimitiveType.I: return IntPtr.Size == 8 ? BitConverter.GetBytes(((IntPtr)o).ToInt64()) : BitConverter.GetBytes(((IntPtr)o).ToInt32());
                case PrimitiveType.U: return IntPtr.Size == 8 ? BitConverter.GetBytes(((UIntPtr)o).ToUInt64()) : BitConverter.GetBytes(((UIntPtr)o).ToUInt32());
            }
            throw new InterpreterExecutionException("No bytes for primitive type " + value.PrimType);
        }

        /// <summary>
        /// Unchecked conversion of a boxed primitive to the given primitive kind (the conv.* family).
        /// </summary>
        internal static object ConvertUnchecked(object value, PrimitiveType to)
        {
            // Floating inputs take their own path. Truncation toward zero has to happen on the
            // double, because `GetRawBits` rejects floats.
            if (value is float || value is double)
            {
                double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                unchecked
                {
                    switch (to)
                    {
                        // Any nonzero double, NaN included, gives true.
                        case PrimitiveType.Bool: return d != 0;
                        // Small targets go through `long` first and then wrap. For example, -1.5
                        // becomes -1 and then 255 for `U1`.
                        case PrimitiveType.Char: return (char)(long)d;
                        case PrimitiveType.I1: return (sbyte)(long)d;
                        case PrimitiveType.U1: return (byte)(long)d;
                        case PrimitiveType.I2: return (short)(long)d;
                        case PrimitiveType.U2: return (ushort)(long)d;
                        case PrimitiveType.I4: return (int)d;
                        case PrimitiveType.U4: return (uint)(long)d;
                        case PrimitiveType.I8: return (long)d;
                        case PrimitiveType.U8: return (ulong)d;
                        case PrimitiveType.R4: return (float)d;
                        case PrimitiveType.R8: return d;
                        case PrimitiveType.I: return new IntPtr((long)d);
                        case PrimitiveType.U: return new UIntPtr((ulong)d);
                    }
                }
            }
            else
            {
                // Marks sources whose 64 bits must be read as unsigned when converting to floating
                // point. `char` and `bool` count as unsigned.
                bool fUnsigned = value is byte || value is ushort || value is uint || value is ulong || value is UIntPtr || value is char || value is bool;
                // An integral input is sign- or zero-extended to 64 bits, so narrowing just keeps
                // the low bits. For example, int -1 gives all ones, and `U4` then yields
                // 4294967295.
                ulong bits = GetRawBits(value);
                long l = unchecked((long)bits);
                unchecked
                {
                    switch (to)
                    {
                        case PrimitiveType.Bool: return bits != 0;
                        case PrimitiveType.Char: return (char)bits;
                        case PrimitiveType.I1: return (sbyte)bits;
                        case PrimitiveType.U1: return (byte)bits;
                        case PrimitiveType.I2: return (short)bits;
                        case PrimitiveType.U2: return (ushort)bits;
                        case PrimitiveType.I4: return (int)bits;
                        case PrimitiveType.U4: return (uint)bits;
                        case PrimitiveType.I8: return l;
                        case PrimitiveType.U8: return bits;
                        // This choice is why `fUnsigned` exists. For `ulong.MaxValue`, the
                        // unsigned reading gives about 1.8E19, where the signed one would give -1.
                        case PrimitiveType.R4: return fUnsigned ? (float)bits : (float)l;
                        case PrimitiveType.R8: return fUnsigned ? (double)bits : (double)l;
                        case PrimitiveType.I: return new IntPtr(l);
                        case PrimitiveType.U: return new UIntPtr(bits);
                    }
                }
            }
            // Reached only when `to` is `Null` or outside the enum's listed kinds.
            throw new InterpreterExecutionException("Cannot convert to " + to);
        }

        /// <summary>
        /// Sign- or zero-extended 64 bits of an integral boxed primitive.
        /// </summary>
        internal static ulong GetRawBits(object value)
        {
            // The casts wrap rather than throw, because negative signed values are reinterpreted
            // as large unsigned bit patterns.
            unchecked
            {
                switch (value)
                {
                    case bool b: return b ? 1UL : 0UL;
                    case char c: return c;
                    // Signed kinds widen through `long` so the sign fills the upper bits. For
                    // example, sbyte -2 becomes 0xFFFFFFFFFFFFFFFE, while byte 254 stays 0xFE.
                    case sbyte sb: return (ulong)(long)sb;
                    case byte by: return by;
                    case short s: return (ulong)(long)s;
                    case ushort us: return us;
                    case int i: return (ulong)(long)i;
                    case uint ui: return ui;
                    case long l: return (ulong)l;
                    case ulong ul: return ul;
                    // `ToInt64` sign-extends a 32-bit pointer as well, so a negative `IntPtr`
                    // gives the same bits as a negative long.
                    case IntPtr ip: return (ulong)ip.ToInt64();
                    case UIntPtr up: return up.ToUInt64();
                }
            }
            // Reached for floats, doubles, null and any non-primitive object.
            throw new InterpreterExecutionException("Not an integral value: " + value);
        }
    }

    /// <summary>
    /// An integral value (bool, char, the signed and unsigned integers) with its exact primitive type.
    /// </summary>
    internal sealed class Integer
    {
        /// <summary>
        /// Keeps the caller's boxed object as given. `m_type` is derived from its runtime type, so
        /// the two always agree.
        /// </summary>
        private readonly object m_value;
        private readonly PrimitiveType m_type;

        internal Integer(object boxedValue)
        {
            // Throws if the runtime type is not one of the names the lookup matches. A null
            // argument fails earlier, at `GetType`.
            m_type = PrimitiveImpl.GetPrimitiveTypeFromSystemType(boxedValue.GetType());
            m_value = boxedValue;
        }

        internal CorElementType Type
        {
            // Computed on every read through `GetCorElementType`; nothing is cached.
            get { return PrimitiveImpl.GetCorElementType(m_type); }
        }

        internal PrimitiveType PrimitiveType
        {
            get { return m_type; }
        }

        internal object BoxedValue
        {
            get { return m_value; }
        }

        /// <summary>
        /// The result's kind is found again from the runtime type of the converted object, so it
        /// comes out as `type`. No overflow check is made.
        /// </summary>
        internal Integer ConvertUnsafe(PrimitiveType type)
        {
            return new Integer(PrimitiveImpl.ConvertUnchecked(m_value, type));
        }

        /// <summary>
        /// A bool holds one valid bit of its byte; every other integer uses all of its bits.
        /// </summary>
        internal bool AreAllBitsValidForType()
        {
            // The answer is false only for `Bool`.
            return m_type != PrimitiveType.Bool;
        }

        internal PrimitiveValue GetAsPrimitiveValue()
        {
            return new PrimitiveValue(m_value);
        }

        public override string ToString()
        {
            // Invariant formatting keeps the text independent of the current culture: -1 prints as
            // "-1", and a bool prints as "True" or "False".
            return System.Convert.ToString(m_value, CultureInfo.InvariantCulture);
        }
    }
}
