/*
 * Turns interpreter slots into ICorDebug values in the debuggee by filling SlotMarshaler's
 * per-kind hooks. Slots that already wrap a debuggee value are passed through, with reference
 * types and boxed values wrapped in a new strong handle. Host-side strings, objects and arrays are
 * built remotely by func-evals on the single m_eval, and after each one WaitForFuncEvalComplete
 * waits and reads m_eval.Result, so evaluations run strictly one after another. Arrays are
 * allocated empty, then filled either by one raw memory write or element by element through
 * SetArrayElement. CanMarshalSlot is a static precheck over the slot graph.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using System.Runtime.InteropServices;
using System.Diagnostics.CodeAnalysis;
using System.Text;

using Microsoft.VisualStudio.Debugger.Metadata;

using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal class CorValueMarshaler : SlotMarshaler<CorValue>
    {
        /// <summary>
        /// The one evaluation object used for every remote allocation and call; its Result holds
        /// only the latest evaluation, so each result must be taken before the next evaluation
        /// starts.
        /// </summary>
        private CorEval m_eval;
        /// <summary>
        /// When true, WaitForFuncEvalComplete flushes the global context's side effects before
        /// every wait; the constructor defaults it to true.
        /// </summary>
        private bool m_flushSideEffectsDuringContinue;

        public CorValueMarshaler(CorEval eval, bool flushSideEffectsDuringContinue = true)
        {
            m_eval = eval;
            m_flushSideEffectsDuringContinue = flushSideEffectsDuringContinue;
        }

        /// <summary>
        /// Decides up front whether a slot graph can be marshaled: slots backed by a debuggee value
        /// pass, while synthetic, hooked, EncAddedFieldAddressSlot and delegate-bearing slots are
        /// refused.
        /// </summary>
        public static bool CanMarshalSlot(Slot slot)
        {
            // The slot's TypeUniverse must be an AssemblyResolver; any other universe makes this
            // cast throw InvalidCastException.
            AssemblyResolver resolver = (AssemblyResolver)slot.TypeUniverse;
            // these are to avoid infinite recursion from cyclic graphs
            Dictionary<Slot, object> visitedSlots = new Dictionary<Slot, object>();
            return CanMarshalSlotHelper(slot, resolver, visitedSlots);
        }

        private static bool CanMarshalSlotHelper(Slot slot, AssemblyResolver resolver, Dictionary<Slot, object> visitedSlots)
        {
            // The slot is marked visited before any test, so the ContainsKey check on DefaultSlot
            // children stops cycles, and a child still in progress counts as passing. The
            // ICorValueSlot test comes first, so a slot backed by a debuggee value is accepted
            // even when its type holds a delegate.
            visitedSlots.Add(slot, null);

            // First check if this slot has a CorValue we can use to marshal this slot "out" of the debuggee
            if (slot is ICorValueSlot)
                return true;

            // Next, see whether the slot is by symbol:
            if (slot is SyntheticSlot)
                return false;

            // Handle things tagged BaseAddressSlot
            {
                BaseAddressSlot baseAddressSlot = slot as BaseAddressSlot;
                if (baseAddressSlot != null)
                {
                    // A pointer-typed address slot is accepted as raw bits; any other address slot
                    // is judged by the value it points to, except an EncAddedFieldAddressSlot,
                    // which is refused.
                    if (slot.GetTypeX().IsPointer)
                    {
                        return true;
                    }
                    else if (baseAddressSlot is EncAddedFieldAddressSlot)
                        return false;
                    else
                        return CanMarshalSlotHelper(baseAddressSlot.LoadIndirect(), resolver, visitedSlots);
                }
            }

            if (slot is HookedObjectSlot)
                return false;

            // Get the type:
            Microsoft.VisualStudio.Debugger.Metadata.Type type = slot.GetTypeX();
            // Slots of synthetic types, and of types holding a delegate in their element type or
            // generic arguments, are refused.
            if (CorDebugUtility.IsSyntheticType(type))
                return false;

            // Dealing with delegates is too hard for now, so just don't attempt a FEE if the object even "has" a delegate
            if (TypeHasDelegate(type, resolver))
                return false;

            // A DefaultSlot passes only if every non-null child not yet visited passes; the first
            // failing child ends the walk with false.
            if (slot is DefaultSlot)
            {
                // Okay, we must examine the children.
                foreach (Slot child in ((DefaultSlot)slot).ChildSlots)
                {
                    if (child != null && !visitedSlots.ContainsKey(child))
                    {
                        if (!CanMarshalSlotHelper(child, resolver, visitedSlots))
                            return false;
                    }
                }
            }

            // A slot that reaches here without hitting any refusing test is accepted.
            return true;
        }

        /// <summary>
        /// Looks only at the type itself, its element type and its generic arguments, never its
        /// fields. For example Action&lt;int&gt;[] leads through the element type to
        /// Action&lt;int&gt;, a subclass of Delegate, and List&lt;Func&lt;int&gt;&gt; leads through
        /// the generic argument Func&lt;int&gt;; both give true.
        /// </summary>
        private static bool TypeHasDelegate(Microsoft.VisualStudio.Debugger.Metadata.Type type, AssemblyResolver resolver)
        {
            if (type.HasElementType)
                return TypeHasDelegate(type.GetElementType(), resolver);   // includes pointers and arrays

            if (type.IsSubclassOf(resolver.GetKnownType(KnownType.System_Delegate)))
                return true;

            // Open generic definitions are skipped because their arguments are only type
            // parameters.
            if (type.IsGenericType && !type.IsGenericTypeDefinition)
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type[] typeArgs = type.GetGenericArguments();
                foreach (Microsoft.VisualStudio.Debugger.Metadata.Type typeArg in typeArgs)
                {
                    if (TypeHasDelegate(typeArg, resolver))
                        return true;
                }
            }

            return false;
        }


        protected override CorValue MarshalSlot(Slot slot)
        {
            // Wrap COMExceptions as CorDebugFailureExceptions instead of letting the COMException escape.
            try
            {
                return base.MarshalSlot(slot);
            }
            catch (COMException e)
            {
                // The COMException's HRESULT is kept in the CorDebugFailureException, so callers
                // see CorDebug failures as one exception type.
                throw new CorDebugFailureException((HResult)e.GetErrorCode());
            }
        }

        protected override CorValue MarshalTypeSlot(Slot typeSlot)
        {
            // Only a Type object already living in the debuggee can be passed on; a host-side Type
            // has no remote counterpart here and is refused.
            if (typeSlot is TargetObjectSlotBase2)
            {
                return GetCorValueForTargetSlot((TargetObjectSlotBase2)typeSlot);
            }
            throw new InterpreterExecutionException("Cannot marshall Type to ICorDebugValue");
        }

        protected override CorValue MarshalAssemblySlot(Slot assemblySlot)
        {
            // Same rule as for Type slots: only an Assembly object already in the debuggee is
            // passed on.
            if (assemblySlot is TargetObjectSlotBase2)
            {
                return GetCorValueForTargetSlot((TargetObjectSlotBase2)assemblySlot);
            }
            throw new InterpreterExecutionException("Cannot marshall Assembly to ICorDebugValue");
        }

        /// <summary>
        /// Target arrays pass straight through; any other array is recreated in the debuggee with
        /// the slot's dimensions and lower bounds and then filled.
        /// </summary>
        protected override CorValue MarshalArraySlot(Slot slot)
        {
            if (slot is TargetObjectSlotBase2)
            {
                return GetCorValueForTargetSlot((TargetObjectSlotBase2)slot);
            }

            Microsoft.VisualStudio.Debugger.Metadata.Type elementType = slot.GetTypeX().GetElementType();

            // Unbox target and host slots and allocate remote storage.
            CorValue arrayHandleValue = InjectUninitializedArrayIntoDebuggee(elementType, slot.GetDimensions(), slot.GetLowerBounds());

            // Operator precedence reads this as primitive value type, or pointer, or enum; these
            // elements go through one raw memory copy. Enum elements use their underlying type's
            // element kind and pointers use ELEMENT_TYPE_I, so the byte size per element matches.
            if (elementType.IsPrimitive && elementType.IsValueType || elementType.IsPointer || elementType.IsEnum)
            {
                CorElementType rawElementType;
                if (elementType.IsEnum)
                {
                    rawElementType = Utility.GetRawElementType(Utility.GetUnderlyingEnumType(elementType));
                }
                else if (elementType.IsPointer)
                {
                    rawElementType = CorElementType.ELEMENT_TYPE_I;
                }
                else
                {
                    rawElementType = Utility.GetRawElementType(elementType);
                }

                // Marshal the array slot elements to the remote value
                BulkFillArray(slot, arrayHandleValue, rawElementType);
            }
            else
            {
                // Recursively marshal the array slot elements to "remote values"
                CorValue[] elements = new CorValue[slot.GetArrayLength()];
                // Every element is converted first, which may run func-evals of its own, and only
                // then written in; i is passed to GetElementAtPosition as a flat position.
                for (int i = 0; i < elements.Length; i++)
                {
                    elements[i] = ConvertSlotToValue(slot.GetElement(i));
                }

                // Copy the array slot elements to the remote value
                for (int i = 0; i < elements.Length; i++)
                {
                    SetArrayElement(arrayHandleValue, i, elements[i]);
                }
            }
            return arrayHandleValue;
        }

        // For large arrays with small number of dimensions (which includes _all_ single/multidimensional arrays with non-reference types), one FEE per
        // element is prohibitively slow, so we do a little dirty work here instead of general purpose array filling.
        private void BulkFillArray(Slot slot, CorValue arrayHandleValue, CorElementType rawElementType)
        {
            // Copies the host array's element bytes in one WriteMemory call. For an int[1000] the
            // buffer is 1000 × 4 = 4000 bytes, read from the host's element 0 address and written
            // at the debuggee's element 0 address. An empty array writes nothing, as it has no
            // element 0 to address.
            int elementCount = slot.GetArrayLength();
            if (elementCount != 0)
            {
                // The size is element count times the raw primitive size, so the copy treats the
                // elements as packed back to back in both processes.
                byte[] buffer = new byte[elementCount * Utility.GetPrimitiveTypeSize(rawElementType)];
                Slot element0Address = slot.GetElementAddress(0);
                element0Address.BulkLoadIndirect(0, buffer, 0, buffer.Length);
                // at this moment, arrayHandleValue could be one of a few layers of abstraction over the actual underlying array, but in the debuggee process itself
                ICorArrayValue array = arrayHandleValue.CastToHandleValue().Dereference().CastToArrayValue();
                // We don't use array.Address because it is adulterated.  We want the precise elem0 address in the debuggee
                ICorValue arrayElement0 = array.GetElementAtPosition(0);
                array.AppDomain.Process.WriteMemory(arrayElement0.Address, buffer);
            }
        }

        private CorValue InjectUninitializedArrayIntoDebuggee(Microsoft.VisualStudio.Debugger.Metadata.Type elementType, int[] dimensions, int[] lowerBounds = null)
        {
            int rank = dimensions.Length;

            // Need start indices for each rank, default them to zero if user-supplied array is null
            AssemblyResolver universe = (AssemblyResolver)Plumbing.GetAssemblyResolver(elementType);

            // Picks the allocation route: CorDebug NewParameterizedArray is used only for
            // one-dimensional arrays of primitives and reference types. For example int[5] uses
            // CorDebug, while a two-dimensional int array, or an array of a struct, an enum, a
            // pointer or IntPtr goes through Array.CreateInstance in the debuggee.
            CorValue arrayHandleValue;
            if (rank > 1 ||  // multidimensional and jagged arrays can't be created with the FuncEval API
                elementType.IsPointer || elementType.IsEnum || // pointers and enums can't be created with FuncEval.NewParameterizedObject
               (elementType.IsValueType && !elementType.IsPrimitive) || // can't do FuncEval.NewParameterizedObject on value types
                elementType.Equals(universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_I)) || elementType.Equals(universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_U)) // native int/uint not supported
               )
            {
                arrayHandleValue = InjectUninitializedArrayUsingReflection(universe, elementType, dimensions, lowerBounds);
            }
            else
            {
                // Only the first lower bound is used here; a null lowerBounds gives 0.
                arrayHandleValue = InjectUninitializedArrayUsingCorDebug(elementType, dimensions[0], lowerBounds != null ? lowerBounds[0] : 0);
            }
            return arrayHandleValue;
        }

        /// <summary>
        /// Allocates a rank-1 array of the given length and lower bound with one func-eval and
        /// returns the value it yields.
        /// </summary>
        private CorValue InjectUninitializedArrayUsingCorDebug(Microsoft.VisualStudio.Debugger.Metadata.Type elementType, int length, int lowerBound)
        {
            CorType elementCorType = CorDebugUtility.GetCorTypeForTypeX(elementType);
            m_eval.NewParameterizedArray(elementCorType, 1, length, lowerBound);
            return WaitForFuncEvalComplete();
        }

        /// <summary>
        /// Builds the array by calling code inside the debuggee: a new string holding the element
        /// type's assembly-qualified name, Type.GetType on it, then Array.CreateInstance. Each
        /// intermediate value's handle goes into debuggeeData and is disposed when the using block
        /// ends, after CreateInstance has finished; the returned array is not added, so it outlives
        /// this call.
        /// </summary>
        private CorValue InjectUninitializedArrayUsingReflection(ITypeUniverse universe, Microsoft.VisualStudio.Debugger.Metadata.Type elementType, int[] dimensions, int[] lowerBounds)
        {
            using (CDisposableArray debuggeeData = new CDisposableArray())
            {
                // This is the runtime's System.Type
                Microsoft.VisualStudio.Debugger.Metadata.Type typeType = universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_TYPE);
                Microsoft.VisualStudio.Debugger.Metadata.Type stringType = universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING);
                // Our goal here is to call System.Array.CreateInstance(typeof(elementType), dims, bounds) and get back the new result.
                // First get typeof(elementType) -- we code this up as a Type.GetType(elementtype.AssemblyQualifiedName), because the other "trick" we know of--
                // loading System.Type[] and filling it with the parameter Type just to get the elementTypeParam lying around in debuggee memory somewhere--
                // is non-trivially much more expensive.
                Microsoft.VisualStudio.Debugger.Metadata.MethodInfo getTypeFromNameMethod = typeType.GetMethod("GetType", new Microsoft.VisualStudio.Debugger.Metadata.Type[] { stringType });
                // A missing Type.GetType(string) stops the build with
                // AssertedInterpreterExecutionException before any remote call runs.
                if (getTypeFromNameMethod == null)
                    throw new AssertedInterpreterExecutionException("Unable to find Type.GetType method");
                m_eval.NewString(elementType.AssemblyQualifiedName);
                CorValue[] args = new CorValue[1] { WaitForFuncEvalComplete() };
                debuggeeData.Add(args[0].CastToHandleValue());
                // Neither GetType nor CreateInstance is generic, so the same empty type-argument
                // array serves both calls.
                CorType[] typeArgs = new CorType[0];
                CorFunction corGetTypeFromNameMethod = CorDebugUtility.GetCorFunctionForMethodX(getTypeFromNameMethod);
                m_eval.CallParameterizedFunction(corGetTypeFromNameMethod, typeArgs, args);
                CorValue elementTypeParam = WaitForFuncEvalComplete();
                debuggeeData.Add(elementTypeParam.CastToHandleValue());

                // Get arguments for Array.CreateInstance method (note that we could pick the one that takes an extra Int32 value, too)
                Microsoft.VisualStudio.Debugger.Metadata.Type arrayType = universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_ARRAY);
                Microsoft.VisualStudio.Debugger.Metadata.Type int32Type = universe.GetBuiltInType(CorElementType.ELEMENT_TYPE_I4);
                Microsoft.VisualStudio.Debugger.Metadata.MethodInfo createInstanceMethod;
                CorFunction corCreateInstanceMethod;
                // The (Type, int[], int[]) overload is needed for more than one dimension or a
                // non-zero first lower bound. For dimensions {2,3} with null lowerBounds the call
                // becomes CreateInstance(type, [2,3], [0,0]), as the bounds default to a zeroed
                // int array of rank length.
                if (dimensions.Length > 1 || (lowerBounds != null && lowerBounds[0] != 0))
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type intArrayType = int32Type.MakeArrayType();
                    createInstanceMethod = arrayType.GetMethod("CreateInstance", new Microsoft.VisualStudio.Debugger.Metadata.Type[] { typeType, intArrayType, intArrayType });
                    if (createInstanceMethod == null)
                        throw new AssertedInterpreterExecutionException("Unable to find Array.CreateInstance(Type, int[], int[]) method");
                    CorValue dimArg = MarshalHostIntArray(universe, dimensions);
                    debuggeeData.Add(dimArg.CastToHandleValue());
                    CorValue startIndicesArg = MarshalHostIntArray(universe, lowerBounds ?? new int[dimensions.Length]);
                    debuggeeData.Add(startIndicesArg.CastToHandleValue());
                    args = new CorValue[3] { elementTypeParam, dimArg, startIndicesArg };
                }
                else
                {
                    createInstanceMethod = arrayType.GetMethod("CreateInstance", new Microsoft.VisualStudio.Debugger.Metadata.Type[] { typeType, int32Type });
                    if (createInstanceMethod == null)
                        throw new AssertedInterpreterExecutionException("Unable to find Array.CreateInstance(Type, int) method");
                    // The single-length overload gets a fresh debuggee Int32 whose bytes are set
                    // from BitConverter.GetBytes(dimensions[0]), so a length of 5 arrives as the
                    // four bytes of a host int 5.
                    args = new CorValue[2] { elementTypeParam, m_eval.CreateValue(CorElementType.ELEMENT_TYPE_I4, null) };
                    ((CorGenericValue)args[1].CastToGenericValue()).SetValueAsByteArray(BitConverter.GetBytes(dimensions[0]));
                }
                corCreateInstanceMethod = CorDebugUtility.GetCorFunctionForMethodX(createInstanceMethod);
                m_eval.CallParameterizedFunction(corCreateInstanceMethod, typeArgs, args);
                return WaitForFuncEvalComplete();
            }
        }

        /// <summary>
        /// Ships a host int[] to the debuggee: its bytes are copied out through a fixed pointer, an
        /// int[] of the same length is allocated by CorDebug with lower bound 0, and the bytes are
        /// written at its element 0. The input must be non-empty, since &amp;array[0] on an empty
        /// array throws IndexOutOfRangeException; callers here pass rank-length arrays.
        /// </summary>
        private unsafe CorValue MarshalHostIntArray(ITypeUniverse typeUniverse, int[] array)
        {
            // For {2,3} this is 2 × 4 = 8 bytes.
            int byteLength = Marshal.SizeOf(typeof(int))*array.Length;
            byte[] bytes = new byte[byteLength];
            fixed (int* pHostArray = &array[0])
            {
                Marshal.Copy((IntPtr)pHostArray, bytes, 0, byteLength);
            }

            Microsoft.VisualStudio.Debugger.Metadata.Type i4Type = typeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_I4);
            CorValue remoteArray = InjectUninitializedArrayUsingCorDebug(i4Type, array.Length, 0);
            ICorArrayValue zeroLowerBoundArray = remoteArray.CastToHandleValue().Dereference().CastToArrayValue();
            // We don't use zeroLowerBoundArray.Address because it is adulterated.  We want the precise elem0 address in the debuggee
            ICorValue arrayElement0 = zeroLowerBoundArray.GetElementAtPosition(0);
            zeroLowerBoundArray.AppDomain.Process.WriteMemory(arrayElement0.Address, bytes);
            return remoteArray;
        }

        /// <summary>
        /// Building an array from already-converted values is not supported by this marshaler; any
        /// call throws NotSupportedException.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        protected override CorValue MarshalValueArray(CorValue[] elements, Microsoft.VisualStudio.Debugger.Metadata.Type arrayType)
        {
            throw new NotSupportedException();
        }


        /// <summary>
        /// Host strings are recreated with NewString. A target string backed by a reference is
        /// returned unchanged; one that is not a reference has its text copied into a new debuggee
        /// string. Any other slot kind throws ArgumentException.
        /// </summary>
        protected override CorValue MarshalStringSlot(Slot slot) 
        {
            if (slot is StringSlot || slot is MutableStringSlot)
            {
                m_eval.NewString(SlotDecoder.GetAsString(slot));
                return WaitForFuncEvalComplete();
            }
            else if (slot is TargetStringSlot)
            {
                CorValue corValue = ((TargetObjectSlot2)slot).CorValue as CorValue;
                if (corValue.CastToReferenceValue() == null)
                {
                    string str = corValue.CastToStringValue().String;
                    m_eval.NewString(str);
                    return WaitForFuncEvalComplete();
                }
                else
                {
                    return corValue;
                }
            }
            throw new ArgumentException("slot");
        }

        protected override CorValue MarshalPrimitiveSlot(Slot slot)
        {
            object boxedPrimitive = SlotDecoder.GetAsPrimitive(slot).BoxedValue;
            // Native int kinds become fixed widths by the host pointer size: on a 64-bit host
            // ELEMENT_TYPE_I becomes I8 and ELEMENT_TYPE_U becomes U8, on a 32-bit host I4 and U4.
            CorElementType elementType = Utility.GetRawElementType(boxedPrimitive);
            // If this is e_t_i/e_t_u, we've got IntPtr or UIntPtr; convert appropriately
            if (elementType == CorElementType.ELEMENT_TYPE_I)
            {
                elementType = IntPtr.Size == 8 ? CorElementType.ELEMENT_TYPE_I8 : CorElementType.ELEMENT_TYPE_I4;
            }
            else if (elementType == CorElementType.ELEMENT_TYPE_U)
            {
                elementType = IntPtr.Size == 8 ? CorElementType.ELEMENT_TYPE_U8 : CorElementType.ELEMENT_TYPE_U4;
            }

            CorValue corValue;
            CorGenericValue corGenericVal;
            // A boxed slot needs a real heap box: an uninitialized object of the slot's type is
            // allocated and the generic value inside that box receives the bytes; an unboxed
            // primitive is a plain value from m_eval.CreateValue.
            if (slot.IsBox)
            {
                corValue = CreateUninitializedObject(slot.GetTypeX());
                corGenericVal = (CorGenericValue)corValue.CastToReferenceValue().Dereference().CastToBoxValue().GetObject().CastToGenericValue();
            }
            else
            {
                corValue = m_eval.CreateValue(elementType, null);
                corGenericVal = (CorGenericValue)corValue.CastToGenericValue();
            }

            byte[] content = Utility.GetBytesForPrimitiveValue(boxedPrimitive);

            corGenericVal.SetValueAsByteArray(content);
            return corValue;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        protected override CorValue MarshalNullSlot(Slot slot)
        {
            // Pointer types go to MarshalPointerSlot; every other type gets a zero or null value
            // of the matching debuggee type from CreateValueForType.
            Microsoft.VisualStudio.Debugger.Metadata.Type type = slot.GetTypeX();

            // We can't use new_obj remote debugging for pointers, so we special case those here
            if (type.IsPointer)
                return MarshalPointerSlot(slot);

            // Create a type-appropriate null value
            CorType remoteType = CorDebugUtility.GetCorTypeForTypeX(type);
            return m_eval.CreateValueForType(remoteType);
        }

        protected override CorValue MarshalEnumSlot(Slot slot)
        {
            // Enums reuse the primitive path, so a boxed enum slot gets a box of the type returned
            // by slot.GetTypeX().
            return MarshalPrimitiveSlot(slot);
        }
        protected override CorValue MarshalDecimalSlot(Slot slot)
        {
            return MarshalComplexObjectSlot(slot);
        }

        /// <summary>
        /// Allocates the object without running a constructor, then sets each supplied field value
        /// on it through MarshalComplexObjectDataHelper.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
        protected override CorValue MarshalComplexObjectData(Microsoft.VisualStudio.Debugger.Metadata.Type objectType, IDictionary<FieldInfo, CorValue> fieldValues)
        {
            CorValue corValue = CreateUninitializedObject(objectType);
            CorDebugUtility.MarshalComplexObjectDataHelper(corValue, fieldValues);
            return corValue;
        }

        protected override CorValue MarshalComplexObjectSlot(Slot slot)
        {
            // Debuggee objects pass through GetCorValueForTargetSlot; host objects go to the base
            // implementation.
            if (slot is TargetObjectSlotBase2)
            {
                return GetCorValueForTargetSlot((TargetObjectSlotBase2)slot);
            }
            return base.MarshalComplexObjectSlot(slot);
        }

        /// <summary>
        /// Existing target pointer values pass through. Otherwise the bits need debuggee storage: a
        /// one-element array of the pointer type is created, which takes the reflection route
        /// because its element is a pointer, and element 0 becomes the storage. The slot's raw
        /// bytes are written at that element's address and the element value itself is returned.
        /// </summary>
        protected override CorValue MarshalPointerSlot(Slot slot)
        {
            if (slot is TargetPointerSlot)
            {
                return (CorValue)((TargetPointerSlot)slot).CorValue;
            }
            else
            {// Create a reference and copy the bits at the address
                Microsoft.VisualStudio.Debugger.Metadata.Type type = slot.GetTypeX();
                CorValue remotePtrValue = (CorValue)((CorArrayValue)((CorReferenceValue)InjectUninitializedArrayIntoDebuggee(type, new int[1] { 1 }).CastToReferenceValue()).Dereference().CastToArrayValue()).GetElementAtPosition(0);

                CorReferenceValue remotePtr = (CorReferenceValue)remotePtrValue.CastToReferenceValue();
                if (remotePtr == null)
                    throw new AssertedInterpreterExecutionException("Don't know how to marshal the given pointer type to an ICorDebugValue");

                // write pointer bits    
                byte[] slotPtrValue = SlotDecoder.GetBytes(slot);
                remotePtr.AppDomain.Process.WriteMemory(remotePtr.Address, slotPtrValue);

                // return reference to remote object
                return remotePtrValue;
            }
        }

        protected override CorValue MarshalByRefSlot(Slot slot)
        {
            if (slot is TargetAddressSlot)
            {
                return (CorValue)((TargetAddressSlot)slot).CorValue;
            }
            else
            {// Create a reference and copy the bits at the address
                // A debuggee address for a host by-ref is taken from element 0 of a new
                // one-element array of the referenced type. The pointed-to value is marshaled into
                // it unless null, in which case the element keeps the default from allocation; the
                // returned element refers to storage inside that array.
                Microsoft.VisualStudio.Debugger.Metadata.Type type = slot.GetTypeX().GetElementType();
                CorValue array = InjectUninitializedArrayIntoDebuggee(type, new int[1] { 1 });
                Slot value = slot.LoadIndirect();
                if (!value.IsNull())
                {
                    CorValue remoteValue = MarshalSlot(value);
                    SetArrayElement(array, 0, remoteValue);
                }
                return (CorValue)((CorArrayValue)((CorReferenceValue)array.CastToReferenceValue()).Dereference().CastToArrayValue()).GetElementAtPosition(0);
            }
        }

        private static CorValue GetCorValueForTargetSlot(TargetObjectSlotBase2 slot)
        {
            // Reference types and boxed values get a new strong handle, which keeps the object
            // from being collected while later func-evals run; value types and pointers are passed
            // as the value object itself.
            ICorValue corValue = (ICorValue)slot.CorValue;
            Microsoft.VisualStudio.Debugger.Metadata.Type typeX = slot.GetTypeX();

            // Reference types and boxed values are passed through a strong handle
            if ((!typeX.IsValueType && !typeX.IsPointer) ||
                ICorValueUtility.IsBox(corValue))
            {
                return (CorReferenceValue)corValue.CastToHeapValue().CreateHandle(CorDebugHandleType.HANDLE_STRONG);
            }
            else
            {
                // We just pass this value directly to the function
                try
                {
                    return (CorValue)corValue;
                }
                catch (InvalidCastException)
                {
                    // We don't know how to marshal this kind of value.
                    throw; // The type of the exception is normally correct
                }
            }
        }

        /// <summary>
        /// Allocates an instance of the type, with generic arguments taken from the debuggee type's
        /// TypeParameters, without running any constructor. For a boxed primitive's type this
        /// yields the box that MarshalPrimitiveSlot then fills.
        /// </summary>
        private CorValue CreateUninitializedObject(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            CorType remoteType = CorDebugUtility.GetCorTypeForTypeX(type);
            CorType[] genericArgs = new List<CorType>(ConvertEnumerator<CorType>(remoteType.TypeParameters)).ToArray();
            m_eval.NewParameterizedObjectNoConstructor(remoteType.Class, genericArgs);
            return WaitForFuncEvalComplete();
        }

        /// <summary>
        /// Writes one element of a debuggee array at flat position index; arrayValue must be a
        /// non-null reference to an array, or AssertedInterpreterExecutionException is thrown.
        /// </summary>
        private static void SetArrayElement(CorValue arrayValue, int index, CorValue elementValue)
        {
            CorReferenceValue refVal = (CorReferenceValue)arrayValue.CastToReferenceValue();
            if (refVal.IsNull)
            {
                throw new AssertedInterpreterExecutionException("Can't set array element on null array reference");
            }
            CorValue arrayElement = (CorValue)((CorArrayValue)refVal.Dereference().CastToArrayValue()).GetElementAtPosition(index);
            Microsoft.VisualStudio.Debugger.Metadata.Type elementType = arrayElement.LmrType;
            // Struct elements are copied field by field: the source is either a handle to a boxed
            // struct or a plain object value, every instance field is read from it, and the
            // collected values are written into the element.
            if (elementType.IsValueType && !elementType.IsPrimitive && !elementType.IsEnum)
            {
                IList<FieldInfo> fields = Utility.GetAllInstanceFields(elementType);
                Dictionary<FieldInfo, CorValue> fieldValues = new Dictionary<FieldInfo, CorValue>(fields.Count);

                // Deal with "boxed" structs (note that callers use varying degrees of checking to arrive at this being legal)
                ICorObjectValue objVal;
                CorHandleValue handleEle = (CorHandleValue)elementValue.CastToHandleValue();
                if (handleEle != null)
                {
                    CorBoxValue eleBox = (CorBoxValue)handleEle.Dereference().CastToBoxValue();
                    if (eleBox == null) throw new AssertedInterpreterExecutionException("Expecting a boxed value");
                    objVal = eleBox.GetObject();
                }
                else
                {
                    objVal = elementValue.CastToObjectValue();
                    if (objVal == null) throw new AssertedInterpreterExecutionException("Expecting either a handle or object value");
                }

                foreach (FieldInfo field in fields)
                {
                    CorValue fieldValue = (CorValue)CorValueUtility.GetFieldValue(objVal, field);
                    fieldValues.Add(field, fieldValue);
                }
                CorDebugUtility.MarshalComplexObjectDataHelper(arrayElement, fieldValues);
            }
            else
            {
                CorValue elementCorValue = (CorValue)elementValue;
                CorGenericValue genericElementCorValue = (CorGenericValue)elementCorValue.CastToGenericValue();
                CorReferenceValue referenceElementCorValue = (CorReferenceValue)elementCorValue.CastToReferenceValue();
                // Primitive, enum and pointer sources are copied as raw bytes; pointer elements
                // are written straight to the element's address in debuggee memory, others through
                // SetValueAsByteArray. A reference source is stored by copying its Value, the
                // address it refers to.
                if (genericElementCorValue != null)
                {
                    byte[] bits = genericElementCorValue.GetValueAsByteArray();
                    if (elementType.IsPointer)
                    {
                        // some whacky corvalues that might get put into array elements will here break cast to referencevalue and others, so we do the hack fix of 
                        // trying to write it as nonmanaged memory.
                        arrayElement.AppDomain.Process.WriteMemory(arrayElement.CastToReferenceValue().Address, bits);
                    }
                    else
                    {
                        ((CorGenericValue)arrayElement.CastToGenericValue()).SetValueAsByteArray(bits);
                    }
                }
                else if (referenceElementCorValue != null)
                {
                    // This is a remote reference, so we're good to go. Safe cast due to above initialization
                    ((CorReferenceValue)arrayElement.CastToReferenceValue()).Value = referenceElementCorValue.Value;
                }
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "func-eval")]
        private CorValue WaitForFuncEvalComplete()
        {
            // Finishes each func-eval: side effects are flushed when configured, a failed wait
            // means the evaluated code threw and becomes InterpreterExecutionException, and the
            // result is read from m_eval, so this must run after every eval call and before the
            // next one.
            GlobalContext globalContext = m_eval.Thread.Process.GlobalContext;

            if (m_flushSideEffectsDuringContinue)
                globalContext.FlushSideEffects();

            if (!globalContext.WaitForFuncEvalComplete(m_eval, EvaluationFlags.None))
                throw new InterpreterExecutionException("Real func-eval threw an exception");

            return m_eval.Result;
        }

        /// <summary>
        /// Casts lazily as it is enumerated; an element of another type throws InvalidCastException
        /// only when reached, here inside the List constructor.
        /// </summary>
        private static IEnumerable<T> ConvertEnumerator<T>(System.Collections.IEnumerable e)
        {
            foreach (object ele in e)
            {
                yield return (T)ele;
            }
        }
    }
}
