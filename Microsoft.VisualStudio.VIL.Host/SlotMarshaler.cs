using System.Collections;
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;

namespace Ilrun
{
    /// <summary>
    /// Policy class for converting a slot value to the type of the operation,
    /// marshaling the value to the other domain, or vice versa.
    /// </summary>
    internal abstract class SlotMarshaler<T>
    {
        protected abstract T MarshalTypeSlot(Slot typeSlot);

        protected abstract T MarshalAssemblySlot(Slot assemblySlot);

        protected abstract T MarshalValueArray(T[] elements, Microsoft.VisualStudio.Debugger.Metadata.Type arrayType);

        protected abstract T MarshalStringSlot(Slot slot);

        protected abstract T MarshalPrimitiveSlot(Slot slot);

        protected abstract T MarshalNullSlot(Slot slot);

        protected abstract T MarshalEnumSlot(Slot slot);

        protected abstract T MarshalDecimalSlot(Slot slot);

        /// <summary>
        /// Map from slot objects to their marshaled data.  This acts as a cache for objects
        /// that have been previously transformed (say for slots used multiple times or when
        /// doing recursive recusion of complex data).
        /// </summary>
        private Dictionary<Slot, T> m_cache = new Dictionary<Slot, T>(new SlotComparer());

        private sealed class SlotComparer : IEqualityComparer<Slot>
        {
            public bool Equals(Slot x, Slot y)
            {
                return object.ReferenceEquals(x, y);
            }
            public int GetHashCode(Slot obj)
            {
                return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
            }
        }

        public T ConvertSlotToValue(Slot slot)
        {
            T value;
            if (m_cache.TryGetValue(slot, out value))
            {
                return value;
            }

            // Transform slot into the output data
            value = MarshalSlot(slot);

            if (!m_cache.ContainsKey(slot))
            {
                m_cache.Add(slot, value);
            }

            return value;
        }

        protected virtual T MarshalSlot(Slot slot)
        {
            // Get the type
            Microsoft.VisualStudio.Debugger.Metadata.Type slotType = slot.GetTypeX();

            // If this is a primitive type then just pass the value
            if (slotType.IsPrimitive)
            {
                return MarshalPrimitiveSlot(slot);
            }
            if (slotType.IsEnum)
            { 
                return MarshalEnumSlot(slot);
            }

            // If this is a null reference, then return it it's raw form
            if (slot.IsNull())
            {
                return MarshalNullSlot(slot);
            }

            // For byref, pointer, and array types return their respective values
            if (slotType.IsByRef)
            {
                return MarshalByRefSlot(slot);
            }
            
            if (slotType.IsPointer)
            {
                return MarshalPointerSlot(slot);
            }

            if (slotType.IsArray)
            {
                return MarshalArraySlot(slot);
            }

            // Handle strings and safe transportable types
            ITypeUniverse typeUniverse = slot.TypeUniverse;

            if (typeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING).Equals(slotType))
            {
                return MarshalStringSlot(slot);
            }
            else if (!slot.Host.IsTransparentProxy(slotType)
                && Stuff.IsInst(slot, typeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_SYSTEM_TYPE), true))
            {
                return MarshalTypeSlot(slot);
            }
            else
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type decimalType = typeUniverse.GetKnownTypeNoThrow(KnownType.System_Decimal);
                if (decimalType != null && decimalType.Equals(slotType))
                {
                    return MarshalDecimalSlot(slot);
                }

                Microsoft.VisualStudio.Debugger.Metadata.Type assemblyType = typeUniverse.GetKnownTypeNoThrow(KnownType.System_Reflection_Assembly);
                if (assemblyType != null && !slot.Host.IsTransparentProxy(slotType) && Stuff.IsInst(slot, assemblyType, true))
                {
                    return MarshalAssemblySlot(slot);
                }
            }

            // For complex types create the wrapper class
            return MarshalComplexObjectSlot(slot);
        }

        protected virtual T MarshalArraySlot(Slot slot)
        {
            int length = slot.GetArrayLength();
            T[] array = new T[length];
            for (int i = 0; i < length; ++i)
            {
                array[i] = ConvertSlotToValue(slot.GetElement(i));
            }

            return MarshalValueArray(array, slot.GetTypeX());
        }

        protected virtual T MarshalComplexObjectSlot(Slot slot)
        {
            Microsoft.VisualStudio.Debugger.Metadata.Type slotType = slot.GetTypeX();
            IList<FieldInfo> fields = Utility.GetAllInstanceFields(slotType);

            Dictionary<FieldInfo, T> fieldValues = new Dictionary<FieldInfo, T>(fields.Count);
            foreach (FieldInfo field in fields)
            {
                Slot fieldValue = slot.GetField(field);
                fieldValues.Add(field, ConvertSlotToValue(fieldValue));
            }
            return MarshalComplexObjectData(slotType, fieldValues);
        }

        #region Unsupported

        protected virtual T MarshalPointerSlot(Slot slot)
        {
            throw new System.NotSupportedException();
        }

        protected virtual T MarshalByRefSlot(Slot slot)
        {
            throw new System.NotSupportedException();
        }

        protected virtual T MarshalComplexObjectData(Microsoft.VisualStudio.Debugger.Metadata.Type objectType, IDictionary<FieldInfo, T> fieldValues)
        {
            throw new System.NotSupportedException();
        }
        #endregion
    }
}
