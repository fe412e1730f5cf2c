/*
 * Implements the interpreter's IL arithmetic, shift, negation, conversion and compare
 * instructions, each named by its IL mnemonic. Every operation first decodes its slots to
 * PrimitiveValue and sorts them into the four stack kinds with GetKind. That kind picks the path:
 * double when either operand is F, int32 when both are I4, and 64-bit otherwise. A 64-bit result
 * is boxed as long or IntPtr and turned back into a slot through the VirtualMachine's slot
 * factory. Compare does not build a slot: it answers a bool for the branch. Operands that are not
 * primitives go to the pointer or reference rules.
 */
using System;
using System.Globalization;

namespace Ilrun
{
    /// <summary>
    /// The arithmetic, comparison and conversion instructions over the evaluation stack types
    /// (int32, int64, native int, F). Overflow and division by zero raise the host's exceptions,
    /// which the interpreter hands to the interpreted program.
    /// </summary>
    internal static class Arithmetic
    {
        /// <summary>
        /// The stack categories the operation rules tell apart. A slot's PrimitiveType is folded
        /// into one of them by GetKind.
        /// </summary>
        private enum StackKind
        {
            I4,
            I8,
            I,
            F,
        }

        private static StackKind GetKind(PrimitiveValue value)
        {
            switch (value.PrimType)
            {
                case PrimitiveType.R4:
                case PrimitiveType.R8:
                    return StackKind.F;
                case PrimitiveType.I8:
                case PrimitiveType.U8:
                    return StackKind.I8;
                case PrimitiveType.I:
                case PrimitiveType.U:
                    return StackKind.I;
                default:
                    return StackKind.I4;
            }
        }

        private static double ToDouble(PrimitiveValue value)
        {
            return System.Convert.ToDouble(value.BoxedValue, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Takes the raw bits as a long without a range check. A U8 above long.MaxValue therefore
        /// becomes a negative long, and the unsigned operations below turn it back into ulong.
        /// </summary>
        private static long ToInt64(PrimitiveValue value)
        {
            return unchecked((long)PrimitiveImpl.GetRawBits(value.BoxedValue));
        }

        /// <summary>
        /// Handles the two-operand instructions. The slot returned holds an int, long, IntPtr or
        /// double, depending on the kinds of a and b.
        /// </summary>
        internal static Slot Binary(VirtualMachine vm, string op, Slot a, Slot b)
        {
            // Pointer arithmetic. When the left operand is a byref or pointer, add and sub move it
            // by the right operand read as an int32. For example, sub with b = 8 gives
            // a.PointerAdd(-8).
            if ((op == "add" || op == "sub") && a.GetTypeX() != null && (a.GetTypeX().IsByRef || a.GetTypeX().IsPointer))
            {
                int offset = SlotDecoder.GetAsInt32(b);
                return a.PointerAdd(op == "add" ? offset : -offset);
            }
            // From here on, both operands must decode as primitives.
            PrimitiveValue pa = SlotDecoder.GetAsPrimitive(a);
            PrimitiveValue pb = SlotDecoder.GetAsPrimitive(b);
            StackKind ka = GetKind(pa);
            StackKind kb = GetKind(pb);
            object result;

            // For shifts, only the left operand's kind sets the width of the result. The right
            // operand is always cut down to an int count, whatever its own kind.
            if (op == "shl" || op == "shr" || op == "shr.un")
            {
                int shift = unchecked((int)ToInt64(pb));
                result = Shift(op, ka, pa, shift);
            }
            else if (ka == StackKind.F || kb == StackKind.F)
            {
                // If either side is F, both sides are widened to double, so I4 plus F gives a
                // double. The bitwise, unsigned and overflow forms have no floating point meaning
                // and throw. A division by zero gives an infinity or NaN rather than an exception.
                double x = ToDouble(pa);
                double y = ToDouble(pb);
                switch (op)
                {
                    case "add": result = x + y; break;
                    case "sub": result = x - y; break;
                    case "mul": result = x * y; break;
                    case "div": result = x / y; break;
                    case "rem": result = x % y; break;
                    default: throw new InterpreterExecutionException("Invalid operation on floating point values: " + op);
                }
            }
            else if (ka == StackKind.I4 && kb == StackKind.I4)
            {
                // Both operands are int32. The uint copies share their bits and serve the .un
                // forms.
                int x = unchecked((int)ToInt64(pa));
                int y = unchecked((int)ToInt64(pb));
                uint ux = unchecked((uint)x);
                uint uy = unchecked((uint)y);
                switch (op)
                {
                    case "add": result = unchecked(x + y); break;
                    case "sub": result = unchecked(x - y); break;
                    case "mul": result = unchecked(x * y); break;
                    // Signed division or remainder by zero throws DivideByZeroException, and
                    // int.MinValue / -1 throws an ArithmeticException. These host exceptions reach
                    // the interpreted program.
                    case "div": result = x / y; break;
                    case "rem": result = x % y; break;
                    // Unsigned division works on the same bits. For example, -1 div.un 2 is
                    // 0xFFFFFFFF / 2 = 0x7FFFFFFF = 2147483647.
                    case "div.un": result = unchecked((int)(ux / uy)); break;
                    case "rem.un": result = unchecked((int)(ux % uy)); break;
                    case "and": result = x & y; break;
                    case "or": result = x | y; break;
                    case "xor": result = x ^ y; break;
                    // The signed .ovf forms throw OverflowException once the exact result leaves
                    // the int range. For example, int.MaxValue add.ovf 1 throws.
                    case "add.ovf": result = checked(x + y); break;
                    case "sub.ovf": result = checked(x - y); break;
                    case "mul.ovf": result = checked(x * y); break;
                    // The unsigned .ovf forms check in uint and then take the bits back as an int.
                    // For example, sub.ovf.un of 0 - 1 throws, while 0xFFFFFFFF add.ovf.un 0 gives
                    // -1.
                    case "add.ovf.un": result = unchecked((int)checked(ux + uy)); break;
                    case "sub.ovf.un": result = unchecked((int)checked(ux - uy)); break;
                    case "mul.ovf.un": result = unchecked((int)checked(ux * uy)); break;
                    default: throw new InterpreterExecutionException("Invalid operation " + op);
                }
            }
            else
            {
                // At least one side is I8 or native int and neither is F. Both sides are computed
                // as 64-bit values.
                long x = ToInt64(pa);
                long y = ToInt64(pb);
                ulong ux = unchecked((ulong)x);
                ulong uy = unchecked((ulong)y);
                long r;
                switch (op)
                {
                    case "add": r = unchecked(x + y); break;
                    case "sub": r = unchecked(x - y); break;
                    case "mul": r = unchecked(x * y); break;
                    case "div": r = x / y; break;
                    case "rem": r = x % y; break;
                    case "div.un": r = unchecked((long)(ux / uy)); break;
                    case "rem.un": r = unchecked((long)(ux % uy)); break;
                    case "and": r = x & y; break;
                    case "or": r = x | y; break;
                    case "xor": r = x ^ y; break;
                    case "add.ovf": r = checked(x + y); break;
                    case "sub.ovf": r = checked(x - y); break;
                    case "mul.ovf": r = checked(x * y); break;
                    case "add.ovf.un": r = unchecked((long)checked(ux + uy)); break;
                    case "sub.ovf.un": r = unchecked((long)checked(ux - uy)); break;
                    case "mul.ovf.un": r = unchecked((long)checked(ux * uy)); break;
                    default: throw new InterpreterExecutionException("Invalid operation " + op);
                }
                // An I8 on either side makes the result int64. Otherwise it is a native int, for
                // example I4 5 add I 3 gives IntPtr(8).
                if (ka == StackKind.I8 || kb == StackKind.I8)
                {
                    result = r;
                }
                else
                {
                    // In a 32-bit process a native int is 32 bits wide, so the result of a signed
                    // .ovf form must also fit in an int. For example, 0x7FFFFFFF add.ovf 1 gives
                    // 0x80000000 as a long, and checked((int)r) throws.
                    if (op.EndsWith(".ovf", StringComparison.Ordinal) && IntPtr.Size == 4)
                    {
                        r = checked((int)r);
                    }
                    result = new IntPtr(r);
                }
            }
            return Utility.GetSlotForObject(vm.SlotFactory, result);
        }

        /// <summary>
        /// C# masks the shift count, to 5 bits for int and 6 bits for long, so an int32 shifted by
        /// 33 moves by 1. shr.un shifts in zeros by going through the unsigned type. For example,
        /// -8 shr.un 1 on an I4 is 0xFFFFFFF8 &gt;&gt; 1 = 0x7FFFFFFC.
        /// </summary>
        private static object Shift(string op, StackKind kind, PrimitiveValue value, int shift)
        {
            switch (kind)
            {
                case StackKind.I4:
                    {
                        int x = unchecked((int)ToInt64(value));
                        if (op == "shl") return x << shift;
                        if (op == "shr") return x >> shift;
                        return unchecked((int)((uint)x >> shift));
                    }
                case StackKind.I8:
                case StackKind.I:
                    {
                        long x = ToInt64(value);
                        long r = op == "shl" ? x << shift : op == "shr" ? x >> shift : unchecked((long)((ulong)x >> shift));
                        // A native int value stays a native int after the shift.
                        return kind == StackKind.I8 ? (object)r : new IntPtr(r);
                    }
            }
            // Only F operands reach this throw.
            throw new InterpreterExecutionException("Cannot shift a floating point value");
        }

        /// <summary>
        /// Handles the one-operand instructions. "neg" negates, and for the integer kinds any other
        /// op is taken as "not", a bitwise complement.
        /// </summary>
        internal static Slot Unary(VirtualMachine vm, string op, Slot a)
        {
            PrimitiveValue pa = SlotDecoder.GetAsPrimitive(a);
            object result;
            switch (GetKind(pa))
            {
                case StackKind.F:
                    if (op != "neg")
                    {
                        throw new InterpreterExecutionException("Cannot apply not to a floating point value");
                    }
                    result = -ToDouble(pa);
                    break;
                case StackKind.I4:
                    {
                        int x = unchecked((int)ToInt64(pa));
                        // The negation is unchecked, so neg of int.MinValue stays int.MinValue.
                        result = op == "neg" ? unchecked(-x) : ~x;
                    }
                    break;
                default:
                    {
                        long x = ToInt64(pa);
                        long r = op == "neg" ? unchecked(-x) : ~x;
                        result = GetKind(pa) == StackKind.I8 ? (object)r : new IntPtr(r);
                    }
                    break;
            }
            return Utility.GetSlotForObject(vm.SlotFactory, result);
        }

        /// <summary>
        /// The conv family: conv.X truncates; conv.ovf.X checks the range of the signed source
        /// (conv.ovf.X.un of the unsigned one) and throws OverflowException.
        /// </summary>
        internal static Slot Convert(VirtualMachine vm, string op, Slot a)
        {
            // A slot that does not decode as a primitive is a reference or an address, and it is
            // handed back without a numeric conversion.
            PrimitiveValue pa = SlotDecoder.TryGetAsPrimitive(a);
            if (pa == null)
            {
                // Addresses and object references converted to native integers stay as they are; a pinned
                // string becomes the address of its object, its characters at the offset to string data.
                return a is StringSlot ? DefaultHostUtility.GetAddressOfFirstChar(a).PointerAdd(-((DefaultSlot)a).DefaultHost.GetOffsetToStringData()) : a;
            }
            // Splits the mnemonic into its parts. For example, "conv.ovf.u4.un" sets both flags
            // and leaves target "u4", while "conv.i8" leaves "i8".
            bool fOverflow = op.StartsWith("conv.ovf.", StringComparison.Ordinal);
            bool fUnsignedSource = op.EndsWith(".un", StringComparison.Ordinal);
            string target = op.Substring(fOverflow ? "conv.ovf.".Length : "conv.".Length);
            if (fUnsignedSource && target.EndsWith(".un", StringComparison.Ordinal))
            {
                target = target.Substring(0, target.Length - 3);
            }

            object value = pa.BoxedValue;
            // conv.r.un reads the raw bits as an unsigned 64-bit value and gives a double. It
            // returns before GetTarget, which has no entry for its target "r".
            if (op == "conv.r.un")
            {
                return Utility.GetSlotForObject(vm.SlotFactory, (double)PrimitiveImpl.GetRawBits(value));
            }

            PrimitiveType to = GetTarget(target);
            if (!fOverflow)
            {
                if ((to == PrimitiveType.U8 || to == PrimitiveType.U) && GetKind(pa) == StackKind.I4)
                {
                    // conv.u8 and conv.u zero-extend an int32
                    value = unchecked((uint)PrimitiveImpl.GetRawBits(value));
                }
                // Without .ovf, the value is truncated or wrapped into the target type.
                object converted = PrimitiveImpl.ConvertUnchecked(value, to);
                // The value is rounded to float and then held as a double again, because F values
                // here are kept as doubles. For example, 0.1 becomes 0.10000000149011612.
                if (to == PrimitiveType.R4)
                {
                    converted = (double)(float)converted;
                }
                return Utility.GetSlotForObject(vm.SlotFactory, converted);
            }

            object checkedValue;
            if (GetKind(pa) == StackKind.F)
            {
                double d = ToDouble(pa);
                checkedValue = CheckedFromDouble(d, to);
            }
            else if (fUnsignedSource)
            {
                // For .un sources the raw bits are read as ulong. An int32 keeps only its low 32
                // bits, so -1 reads as 4294967295, and conv.ovf.u1.un of it then throws.
                ulong u = PrimitiveImpl.GetRawBits(value);
                if (GetKind(pa) == StackKind.I4)
                {
                    u = unchecked((uint)u);
                }
                checkedValue = CheckedFromUInt64(u, to);
            }
            else
            {
                // A signed integer source is range-checked from its long value.
                checkedValue = CheckedFromInt64(ToInt64(pa), to);
            }
            return Utility.GetSlotForObject(vm.SlotFactory, checkedValue);
        }

        /// <summary>
        /// Maps the target name, with its prefix and any ".un" already removed, to a PrimitiveType.
        /// An unknown name throws.
        /// </summary>
        private static PrimitiveType GetTarget(string target)
        {
            switch (target)
            {
                case "i1": return PrimitiveType.I1;
                case "i2": return PrimitiveType.I2;
                case "i4": return PrimitiveType.I4;
                case "i8": return PrimitiveType.I8;
                case "u1": return PrimitiveType.U1;
                case "u2": return PrimitiveType.U2;
                case "u4": return PrimitiveType.U4;
                case "u8": return PrimitiveType.U8;
                case "r4": return PrimitiveType.R4;
                case "r8": return PrimitiveType.R8;
                case "i": return PrimitiveType.I;
                case "u": return PrimitiveType.U;
            }
            throw new InterpreterExecutionException("Unknown conversion target " + target);
        }

        /// <summary>
        /// Each cast is checked and throws OverflowException when the value is out of range. For
        /// example, conv.ovf.u1 throws for 256 and for -1, and passes 255.
        /// </summary>
        private static object CheckedFromInt64(long l, PrimitiveType to)
        {
            checked
            {
                switch (to)
                {
                    case PrimitiveType.I1: return (sbyte)l;
                    case PrimitiveType.I2: return (short)l;
                    case PrimitiveType.I4: return (int)l;
                    case PrimitiveType.I8: return l;
                    case PrimitiveType.U1: return (byte)l;
                    case PrimitiveType.U2: return (ushort)l;
                    case PrimitiveType.U4: return (uint)l;
                    case PrimitiveType.U8: return (ulong)l;
                    // The native targets check against 32 bits in a 32-bit process and against 64
                    // bits otherwise.
                    case PrimitiveType.I: return new IntPtr(IntPtr.Size == 4 ? (int)l : l);
                    case PrimitiveType.U: return new UIntPtr(IntPtr.Size == 4 ? (uint)l : (ulong)l);
                }
            }
            throw new InterpreterExecutionException("Invalid checked conversion");
        }

        /// <summary>
        /// The source is unsigned, so only the upper bound can fail. For example, conv.ovf.i8.un of
        /// 2^63 throws.
        /// </summary>
        private static object CheckedFromUInt64(ulong u, PrimitiveType to)
        {
            checked
            {
                switch (to)
                {
                    case PrimitiveType.I1: return (sbyte)u;
                    case PrimitiveType.I2: return (short)u;
                    case PrimitiveType.I4: return (int)u;
                    case PrimitiveType.I8: return (long)u;
                    case PrimitiveType.U1: return (byte)u;
                    case PrimitiveType.U2: return (ushort)u;
                    case PrimitiveType.U4: return (uint)u;
                    case PrimitiveType.U8: return u;
                    case PrimitiveType.I: return new IntPtr(IntPtr.Size == 4 ? (int)u : (long)u);
                    case PrimitiveType.U: return new UIntPtr(IntPtr.Size == 4 ? (uint)u : u);
                }
            }
            throw new InterpreterExecutionException("Invalid checked conversion");
        }

        /// <summary>
        /// NaN is rejected first. A checked cast from double rounds toward zero and throws once the
        /// result is out of range, so conv.ovf.u1 gives 255 for 255.9 and throws for 256.0.
        /// </summary>
        private static object CheckedFromDouble(double d, PrimitiveType to)
        {
            if (double.IsNaN(d))
            {
                throw new OverflowException();
            }
            checked
            {
                switch (to)
                {
                    case PrimitiveType.I1: return (sbyte)d;
                    case PrimitiveType.I2: return (short)d;
                    case PrimitiveType.I4: return (int)d;
                    case PrimitiveType.I8: return (long)d;
                    case PrimitiveType.U1: return (byte)d;
                    case PrimitiveType.U2: return (ushort)d;
                    case PrimitiveType.U4: return (uint)d;
                    case PrimitiveType.U8: return (ulong)d;
                    case PrimitiveType.I: return new IntPtr((long)d);
                    case PrimitiveType.U: return new UIntPtr((ulong)d);
                }
            }
            throw new InterpreterExecutionException("Invalid checked conversion");
        }

        /// <summary>
        /// The branch and compare instructions, named by their long branch form (beq, bge.un...).
        /// </summary>
        internal static bool Compare(string op, Slot a, Slot b)
        {
            // A null slot is never decoded as a primitive, so it always takes the reference rules
            // below.
            PrimitiveValue pa = a.IsNull() ? null : SlotDecoder.TryGetAsPrimitive(a);
            PrimitiveValue pb = b.IsNull() ? null : SlotDecoder.TryGetAsPrimitive(b);
            if (pa == null || pb == null)
            {
                // object references: only (in)equality; "a > null" (cgt.un) tests for non-null.
                bool equal = Slot.IsEqual(a, b);
                // With a reference, only equality is defined. bgt.un is true for any unequal pair,
                // blt.un is never true, bge.un is true when the slots are equal or a is not null,
                // and ble.un is true when they are equal or a is null.
                switch (op)
                {
                    case "beq": return equal;
                    case "bne.un": return !equal;
                    case "bgt.un": return !equal;
                    case "blt.un": return false;
                    case "bge.un": return equal || !a.IsNull();
                    case "ble.un": return equal || a.IsNull();
                }
                throw new InterpreterExecutionException("Invalid comparison of object references: " + op);
            }

            // The ".un" suffix is removed before the switch below, for example "bge.un" becomes
            // "bge".
            bool fUnsigned = op.EndsWith(".un", StringComparison.Ordinal);
            string baseOp = fUnsigned ? op.Substring(0, op.Length - 3) : op;
            int cmp;
            if (GetKind(pa) == StackKind.F || GetKind(pb) == StackKind.F)
            {
                double x = ToDouble(pa);
                double y = ToDouble(pb);
                // If either value is NaN, the pair is unordered, and the result is just whether
                // the op is a .un form. bne.un is such a form.
                if (double.IsNaN(x) || double.IsNaN(y))
                {
                    // unordered: only the .un forms (and bne.un) are true
                    return fUnsigned;
                }
                cmp = x.CompareTo(y);
            }
            else if (GetKind(pa) == StackKind.I4 && GetKind(pb) == StackKind.I4)
            {
                int x = unchecked((int)ToInt64(pa));
                int y = unchecked((int)ToInt64(pb));
                // For the .un forms the same bits are compared as unsigned. For example, blt.un
                // with -1 and 1 compares 0xFFFFFFFF with 1 and is false.
                cmp = fUnsigned ? unchecked((uint)x).CompareTo(unchecked((uint)y)) : x.CompareTo(y);
            }
            else
            {
                // Mixed I4, I8 and native int operands are compared as 64-bit values, unsigned for
                // the .un forms.
                long x = ToInt64(pa);
                long y = ToInt64(pb);
                cmp = fUnsigned ? unchecked((ulong)x).CompareTo(unchecked((ulong)y)) : x.CompareTo(y);
            }

            // cmp is negative, zero or positive, and each base op tests it against zero.
            switch (baseOp)
            {
                case "beq": return cmp == 0;
                case "bne": return cmp != 0;
                case "bge": return cmp >= 0;
                case "bgt": return cmp > 0;
                case "ble": return cmp <= 0;
                case "blt": return cmp < 0;
            }
            throw new InterpreterExecutionException("Invalid comparison " + op);
        }
    }
}
