using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using MType = Microsoft.VisualStudio.Debugger.Metadata.Type;


namespace Ilrun
{
    /// <summary>
    /// This class represents the evaluation stack discipline, where Booleans are treated as I4s.  The system-specific signedness or unsignedness of system types
    /// are not represented in this type.  (E.g., both IntPtr and UIntPtr are both represented as PrimitiveType.I.)  So conversion to the correct signedness
    /// is still necessary and IL verification doesn't distinguish signedness (recall that the IL programming model has no concept of signedness, since it is just
    /// a typed assembly IL).
    /// 
    /// NOTE! This type has a don't-care policy wrt bad conversions such as to/from boolean and floating point.
    /// These cases can be checked in a number of places.
    /// </summary>
    class PrimitiveValue
    {

        internal PrimitiveValue(Object boxedValue)
        {
            PrimType = GetPrimTypeFromBoxedValue(boxedValue);
            BoxedValue = boxedValue;
        }

        public override string ToString()
        {
            return BoxedValue.ToString() + "{" + BoxedValue.GetType().ToString() + "}";
        }

    
        internal PrimitiveValue AsSigned()
        {
            switch (PrimType)
            {
                case PrimitiveType.I1:
                case PrimitiveType.I2:
                case PrimitiveType.I4:
                case PrimitiveType.I8:
                case PrimitiveType.R4:
                case PrimitiveType.R8:
                case PrimitiveType.Bool:
                case PrimitiveType.Char:
                case PrimitiveType.I:
                    return this;
                case PrimitiveType.U:
                    return new PrimitiveValue(new IntPtr((long)((UIntPtr)BoxedValue).ToUInt64()));
                case PrimitiveType.U1:
                    return new PrimitiveValue((sbyte)(byte)BoxedValue);
                case PrimitiveType.U2:
                    return new PrimitiveValue((short)(ushort)BoxedValue);
                case PrimitiveType.U4:
                    return new PrimitiveValue((int)(uint)BoxedValue);
                case PrimitiveType.U8:
                    return new PrimitiveValue((Int64)(ulong)BoxedValue);

                default:
                    throw new InvalidOperationException();
            }
        }

        internal PrimitiveValue AsUnsigned()
        {
            switch (PrimType)
            {
                case PrimitiveType.U1:
                case PrimitiveType.U2:
                case PrimitiveType.U4:
                case PrimitiveType.U8:
                case PrimitiveType.R4:
                case PrimitiveType.R8:
                case PrimitiveType.Bool:
                case PrimitiveType.Char:
                case PrimitiveType.U:
                    return this;
                case PrimitiveType.I:
                    return new PrimitiveValue(new UIntPtr((ulong)((IntPtr)BoxedValue).ToInt64()));
                case PrimitiveType.I1:
                    return new PrimitiveValue((byte)(sbyte)BoxedValue);
                case PrimitiveType.I2:
                    return new PrimitiveValue((ushort)(Int16)BoxedValue);
                case PrimitiveType.I4:
                    return new PrimitiveValue((UInt32)(Int32)BoxedValue);
                case PrimitiveType.I8:
                    return new PrimitiveValue((ulong)(Int64)BoxedValue);

                default:
                    throw new InvalidOperationException();
            }
        }

        public Int32 ValueAsInt32 { get { return (Int32)BoxedValue; } }
        public Int64 ValueAsInt64 { get { return (Int64)BoxedValue; } }
        public UInt32 ValueAsUInt32 { get { return (UInt32)BoxedValue; } }
        public IntPtr ValueAsIntPtr { get { return (IntPtr)BoxedValue; } }
        public UIntPtr ValueAsUIntPtr { get { return (UIntPtr)BoxedValue; } }
        public UInt64 ValueAsUInt64 { get { return (UInt64)BoxedValue; } }
        public double ValueAsDouble { get { return (double)BoxedValue; } }

        #region privates

        private static PrimitiveType GetPrimTypeFromBoxedValue(Object boxedValue)
        {
            return PrimitiveImpl.GetPrimitiveTypeFromSystemType(boxedValue.GetType());
        }


        internal PrimitiveType PrimType { get; private set; }

        internal Object BoxedValue { get; private set; }

        #endregion
    }


    // All slots implement this.  Values and references are both slots,
    // and they are for all intents and purposes the same thing.  Slots know
    // how to do everything.  If they can't do something (e.g. attempt to
    // store to a non l-value) they throw an error.
    // 
    // There are two important properties for Slots:
    //
    //   1) Keep track of the type of the primitive value in the slot.
    //      When values of a certain type are put on the evaluation stack,
    //      they contracted to the *exact* type requested - there are no
    //      implicit conversions between I4 and I8.
    //
    //   2) Adhere to the reference semantics of reference types, and the
    //      value semantics of value types.  Note that boxed types have
    //      reference semantics.  We want assignment of an object variable
    //      to a boxed value to share structure, whereas we want assignment
    //      of a value type object to copy the data.

    abstract class Slot
    {
        #region abstract
        /// <summary>
        /// Retrieves the host associated with this Slot.
        /// </summary>
        public abstract IHost Host { get; }

        /// <summary>
        /// Get the type of the object in the slot.
        /// </summary>
        public abstract MType GetTypeX();

        /// <summary>
        /// Get layout of the object in the slot
        /// </summary>
        public abstract IObjectLayout GetObjectLayout();

        /// <summary>
        /// Get layout of the object in the slot, treated as array
        /// </summary>
        /// <returns></returns>
        public abstract IObjectLayout GetArrayElementLayout();
        #endregion

        public virtual void GetBytes(byte[] buffer, int bufferOffset, int slotOffset, int length)
        {
            Illegal();
        }

        /// <summary>
        /// COMPAT: For as long as we store pointers as UIntPtr, we can implement conversions from them to plain numbers.
        /// This was never implemented in TameStack. It was previously implemented as a special case in the instruction,
        /// but I think it's better implemented in the slot's generic conversion routine.
        /// </summary>
        /// <returns></returns>
        public virtual long GetAsPointerWorker()
        {
            Illegal();
            return default(long);
        }

        /// <summary>
        /// Convert the slot to the type of pointer given. This is to ensure that conversions between
        /// a non-pointer type (e.g. fnptr) and another non-pointer type is not allowed.
        /// COMPAT: This was TameGetAsCorType in TameStack.
        /// </summary>
        /// <returns></returns>
        public virtual Slot ConvertToPointer(MType pointerType)
        {
            Illegal();
            return null;
        }
        
        public ISlotFactory SlotFactory
        {
            get { return Host.SlotFactory; }
        }

        /// <summary>
        /// Stores the contents of a byte array.
        /// </summary>
        public virtual void BulkStoreIndirect(byte[] data, int offset, int length)
        {
            Illegal();
        }

        /// <summary>
        /// Load the contents into a byte array.
        /// </summary>
        public virtual void BulkLoadIndirect(int slotOffset, byte[] data, int offset, int length)
        {
             // All slots provide a good default implementation of this by calling LoadIndirect repeatedly. Derived classes look here first, check whether
            // we know what we're doing, and optimize if we know that we do and that it is safe to do so.
            var byteType = TypeUniverse.GetBuiltInType(CorElementType.U1).MakePointerType();
            Slot p = ConvertToPointer(byteType);
            p = p.PointerAdd(slotOffset);

            for (int i = 0; i < length; i++)
            {
                if ((i & 1023) != 0 && Host.IsEvaluationCanceledOrTimedOut())
                {
                    throw new VilTimeoutException();
                }

                PrimitiveValue v = SlotDecoder.GetAsPrimitive(p.LoadIndirect());
                data[i + offset] = (byte)v.BoxedValue;

                if ((i + 1) >= length)
                {
                    break;
                }
                p = p.PointerAdd(1);
            }
        }

        /// <summary>
        /// Since we have it, go ahead and support pointer arithmetic semantics for all types, not just pointer types.
        /// This allows us to treat integers as pointer types easily.
        /// </summary>
        /// <returns></returns>
        public virtual Slot PointerAdd(int offset)
        {
            Illegal();
            return null;
        }

        protected internal virtual bool UsesPointerArithmeticSemantics
        {
            get { return this.GetTypeX().IsPointer; }
        }

        /// <summary>
        /// Does this reference the special "null" reference?
        /// </summary>
        /// <returns></returns>
        public virtual bool IsNull()
        {
            return false;
        }

        /// <summary>
        /// Shouldn't be calling this, since it only applies for lvalue slots.
        /// </summary>
        /// <returns></returns>
        public virtual VirtualAddress GetVirtualAddress()
        {
            MType slotType = this.GetTypeX();
            if (this.IsNull() || (slotType.IsValueType && !this.IsBox))
            {
                return new VirtualAddress((object)null, 0L);
            }
            else
            {
                return new VirtualAddress((object)this, 0L);
            }
        }

        /// <summary>
        /// This is "ref" on the right hand side.
        /// </summary>
        public virtual void StoreIndirect(Slot value)
        {
            Illegal();
        }

        /// <summary>
        /// This is "ref" on the left hand side. For components that do it legally,
        /// this always yields a link.
        /// </summary>
        public virtual Slot LoadIndirect()
        {
            Illegal();
            return null;
        }

        #region object field opcodes

        // For all of the following, "this" is of object type.

        public virtual Slot GetField(FieldInfo field)
        {
            Illegal();
            return null;
        }

        public virtual void SetField(Slot value, FieldInfo field)
        {
            Illegal();
        }

        public virtual Slot GetFieldAddress(FieldInfo field)
        {
            Illegal();
            return null;
        }

        #endregion

        #region array opcodes

        // For all of the following, "this" is of array type.

        public virtual void StoreElement(int index, Slot value)
        {
            Illegal();
        }

        public virtual void StoreElement(int[] indices, Slot value)
        {
            if (indices.Length == 1)
            {
                this.StoreElement(indices[0], value);
            }
            else
            {
                Illegal();
            }
        }

        public virtual Slot GetElement(Int32 index)
        {
            Illegal();
            return null;
        }

        public virtual Slot GetElement(int[] indices)
        {
            if (indices.Length == 1)
            {
                return GetElement(indices[0]);
            }
            else
            {
                Illegal();
                return null;
            }
        }

        public virtual Slot GetElementAddress(Int32 index)
        {
            Illegal();
            return null;
        }

        public virtual Slot GetElementAddress(int[] indices)
        {
            Illegal();
            return null;
        }

        public virtual int GetArrayLength()
        {
            Illegal();
            return default(int);
        }

        public virtual int[] GetLowerBounds()
        {
            Illegal();
            return null;
        }

        public virtual int[] GetDimensions()
        {
            MType slotType = this.GetTypeX();
            return new int[1] { this.GetArrayLength() };
        }

        #endregion

        #region boxed value operations

        /// <summary>
        /// Unbox a boxed slot.
        /// </summary>
        /// <returns></returns>
        public virtual Slot GetUnboxValue()
        {
            Illegal();
            return null;
        }

        public virtual bool IsBox
        {
            get { return false; }
        }

        public virtual bool IsComObject
        {
            get { return false; }
        }

        public virtual Slot MakeValueTypeCopy()
        {
            Illegal();
            return null;
        }

        internal virtual Slot TryAutoMarshal(MType expected)
        {
            Illegal();
            return null;
        }

        #endregion

        #region helpers

        internal bool IsValueType
        {
            get { 
                if(this.IsBox) 
                {
                    return false; 
                }
                return this.GetTypeX().IsValueType; 
            }
        }



        /// <summary>
        /// Default impl: all operations are illegal
        /// </summary>
        internal void Illegal()
        {
            throw new InterpreterExecutionException("Illegal operation on type");
        }
        #endregion

        #region "Object stuff"

        // Sealed; derived classes can't override these
        public sealed override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        public sealed override int GetHashCode()
        {
            return base.GetHashCode();
        }

        #endregion

        public static bool IsEqual(Slot s1, Slot s2)
        {
            return s1.Host.AreSlotsEqual(s1, s2);
        }


        public ITypeUniverse TypeUniverse
        {
            get { return LmrPlumbing.GetTypeUniverseForType(this.GetTypeX()); }
        }
    }


}
