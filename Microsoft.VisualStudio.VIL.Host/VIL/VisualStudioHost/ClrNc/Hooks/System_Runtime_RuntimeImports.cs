/*
 * Answers calls to the .NET Native runtime's imports while the debugger interprets code. Each hook
 * receives the VirtualMachine, the hooked method and its argument slots, and returns a slot. Hooks
 * that answer questions about types resolve their EETypePtr arguments through GetEEType. They give
 * their answers back through ReturnValue or ReturnEEType, which shape each answer to the hooked
 * method's declared return type. GC handle hooks share a per-host table of made-up handle values,
 * so a handle lives only as long as its host. Whatever cannot be answered from slots or metadata
 * throws NativeMethodException through NotInterpreted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using System.Reflection.Adds;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc.Hooks
{
    // The .NET Native runtime's exports (System.Runtime.RuntimeImports): the class library calls them
    // where the desktop CLR has FCalls. Type questions are answered from the metadata of the type an
    // EETypePtr stands for (an EETypeSlot); allocation, boxing and copies are done on slots; GC handles
    // made while interpreting live in a table of the host. What only the live runtime knows (GC state,
    // module blobs, callouts) is not interpreted.
    static class System_Runtime_RuntimeImports
    {
        // GC

        [MethodHook]
        internal static Slot RhSuppressFinalize(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // The interpreter runs no finalizers and changes no finalization state of the debuggee.
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        /// <summary>
        /// Reports true through the method's return type without recording anything, matching
        /// RhSuppressFinalize, which also leaves finalization untouched.
        /// </summary>
        [MethodHook]
        internal static Slot RhReRegisterForFinalize(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return ReturnValue(vm, method, true);
        }

        // Only the live runtime knows the GC's state, shutdown and callouts.
        internal static readonly MethodHook RhGetMaxGcGeneration = NotInterpreted;
        /// <summary>
        /// Each of these fields is the NotInterpreted hook, so any call to them throws
        /// NativeMethodException.
        /// </summary>
        internal static readonly MethodHook RhGetGcCollectionCount = NotInterpreted;
        internal static readonly MethodHook RhGetGcLatencyMode = NotInterpreted;
        internal static readonly MethodHook RhSetGcLatencyMode = NotInterpreted;
        internal static readonly MethodHook RhIsServerGc = NotInterpreted;
        internal static readonly MethodHook RhGetGcTotalMemory = NotInterpreted;
        internal static readonly MethodHook RhGetLohCompactionMode = NotInterpreted;
        internal static readonly MethodHook RhSetLohCompactionMode = NotInterpreted;
        internal static readonly MethodHook RhIsPromoted = NotInterpreted;
        internal static readonly MethodHook RhEnableShutdownFinalization = NotInterpreted;
        internal static readonly MethodHook RhHasShutdownStarted = NotInterpreted;
        internal static readonly MethodHook RhRegisterGcCallout = NotInterpreted;
        internal static readonly MethodHook RhUnregisterGcCallout = NotInterpreted;
        internal static readonly MethodHook RhRegisterRefCountedHandleCallback = NotInterpreted;
        internal static readonly MethodHook RhUnregisterRefCountedHandleCallback = NotInterpreted;

        // GC handles

        [MethodHook]
        internal static Slot RhHandleAlloc(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Only the target in Args[0] is stored; no further argument is read. The new handle
            // has no secondary and a variable type of 0.
            return NewHandle(vm, method, args.Args[0], null, 0);
        }

        [MethodHook]
        internal static Slot RhHandleAllocDependent(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // A dependent handle keeps both its target and its secondary, which
            // RhHandleGetDependent gives back.
            return NewHandle(vm, method, args.Args[0], args.Args[1], 0);
        }

        [MethodHook]
        internal static Slot RhHandleAllocVariable(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // The variable type is kept as a 64-bit value, exactly as given in Args[1].
            return NewHandle(vm, method, args.Args[0], null, SlotDecoder.GetAsUInt64(args.Args[1]));
        }

        [MethodHook]
        internal static Slot RhHandleFree(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Handles the debuggee made are not in the table (see GetHandle).
            if (!s_handles.GetOrCreateValue(vm.Host).Handles.Remove(SlotDecoder.GetAsIntPtr(args.Args[0]).ToInt64()))
            {
                // Freeing a handle that is not in this host's table, including one freed already,
                // cannot be interpreted. Removed values are never handed out again.
                throw new NativeMethodException(method, false);
            }
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        [MethodHook]
        internal static Slot RhHandleGet(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Returns the stored target slot itself; nothing is copied.
            return GetHandle(vm, method, args.Args[0]).Target;
        }

        [MethodHook]
        internal static Slot RhHandleGetDependent(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            GCHandleEntry entry = GetHandle(vm, method, args.Args[0]);
            // Args[1] is a pointer. It receives the secondary, or a null object reference when the
            // handle has none.
            args.Args[1].StoreIndirect(entry.Secondary ?? vm.SlotFactory.CreateNullReference(vm.TypeUniverse.GetBuiltInType(CorElementType.Object)));
            return entry.Target;
        }

        [MethodHook]
        internal static Slot RhHandleSet(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // The new target replaces the old one in the entry. Any handle value in the table can
            // be retargeted, whatever hook allocated it.
            GetHandle(vm, method, args.Args[0]).Target = args.Args[1];
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        [MethodHook]
        internal static Slot RhHandleSetDependentSecondary(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            GetHandle(vm, method, args.Args[0]).Secondary = args.Args[1];
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        [MethodHook]
        internal static Slot RhHandleGetVariableType(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // The stored 64-bit variable type passes through ReturnValue, which shapes it to the
            // method's declared return type.
            return ReturnValue(vm, method, GetHandle(vm, method, args.Args[0]).VariableType);
        }

        [MethodHook]
        internal static Slot RhHandleSetVariableType(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            GetHandle(vm, method, args.Args[0]).VariableType = SlotDecoder.GetAsUInt64(args.Args[1]);
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        [MethodHook]
        internal static Slot RhHandleCompareExchangeVariableType(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Only the variable type takes part in the exchange. With a stored 2, comparand 2 and
            // new value 5, the entry becomes 5 and 2 is returned. With comparand 3, the entry
            // stays 2 and 2 is still returned.
            GCHandleEntry entry = GetHandle(vm, method, args.Args[0]);
            ulong previous = entry.VariableType;
            if (previous == SlotDecoder.GetAsUInt64(args.Args[1]))
            {
                entry.VariableType = SlotDecoder.GetAsUInt64(args.Args[2]);
            }
            return ReturnValue(vm, method, previous);
        }

        // Casts

        [MethodHook]
        internal static Slot RhTypeCast_AreTypesEquivalent(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Equivalence here is equality of the two metadata types.
            return ReturnValue(vm, method, GetEEType(method, args.Args[0]).Equals(GetEEType(method, args.Args[1])));
        }

        [MethodHook]
        internal static Slot RhTypeCast_AreTypesAssignable(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Type source = GetEEType(method, args.Args[0]);
            Type target = GetEEType(method, args.Args[1]);
            // Args[0] is the source and Args[1] the target, so the question is whether a source
            // value can be assigned to the target type.
            return ReturnValue(vm, method, target.IsAssignableFrom(source));
        }

        [MethodHook]
        internal static Slot RhGetEETypeHash(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Depends only on the type's full name, so equal types get equal hashes within this
            // process.
            return ReturnValue(vm, method, GetEEType(method, args.Args[0]).FullName.GetHashCode());
        }

        [MethodHook]
        internal static Slot RhTypeCast_CheckArrayStore(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Slot array = args.Args[0];
            Slot value = args.Args[1];
            // A null value can always be stored. Any other value must be an instance of the
            // array's element type, or ArrayTypeMismatchException is thrown.
            if (!value.IsNull() && !Stuff.IsInst(value, array.GetTypeX().GetElementType(), true))
            {
                throw new ArrayTypeMismatchException();
            }
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        /// <summary>
        /// All three cast checks share IsInstanceOf. Metadata answers class and interface checks
        /// alike.
        /// </summary>
        internal static readonly MethodHook RhTypeCast_IsInstanceOf = IsInstanceOf;
        internal static readonly MethodHook RhTypeCast_IsInstanceOfClass = IsInstanceOf;
        internal static readonly MethodHook RhTypeCast_IsInstanceOfInterface = IsInstanceOf;

        // Allocation, boxing and copies

        [MethodHook]
        internal static Slot RhNewObject(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // A value type gives a box that holds its default value. Any other type is allocated
            // directly on the host.
            Type type = GetEEType(method, args.Args[0]);
            if (type.IsValueType)
            {
                return vm.SlotFactory.CreateBox(vm.GetDefaultValueForType2(type));
            }
            return vm.DirectAllocateObject(type);
        }

        [MethodHook]
        internal static Slot RhNewArray(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Type arrayType = GetEEType(method, args.Args[0]);
            int length = SlotDecoder.GetAsInt32(args.Args[1]);
            // Always a single-dimension array with lower bounds left null. The element type is
            // taken from the array type in Args[0].
            return vm.SlotFactory.CreateArray(arrayType.GetElementType(), new[] { length }, null);
        }

        [MethodHook]
        internal static Slot RhNewArrayAsString(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Args[0] is not read. The string has the requested length and is filled with NUL
            // characters; a length of 3 gives "\0\0\0".
            int length = SlotDecoder.GetAsInt32(args.Args[1]);
            return Utility.GetSlotForString(vm.SlotFactory, new string('\0', length));
        }

        internal static readonly MethodHook RhCanUnloadModule = NotInterpreted;

        [MethodHook]
        internal static Slot RhBox(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Args[1] points at the value to box. When the loaded slot's type differs from the
            // requested type, the same pointer is read again as a pointer to that type.
            Type type = GetEEType(method, args.Args[0]);
            Slot value = args.Args[1].LoadIndirect();
            if (!value.GetTypeX().Equals(type))
            {
                value = args.Args[1].ConvertToPointer(type.MakePointerType()).LoadIndirect();
            }
            // A reference type needs no box, so the referenced object itself is returned.
            if (!type.IsValueType)
            {
                return value;
            }
            // Nullable values box like the runtime does. Without a value they become a null object
            // reference; with one, only the inner value is boxed.
            if (Utility.IsNullableType(type))
            {
                FieldInfo hasValueField, valueField;
                Utility.GetNullableFields(type, out hasValueField, out valueField);
                if (!SlotDecoder.GetAsBoolean(value.GetField(hasValueField)))
                {
                    return vm.SlotFactory.CreateNullReference(vm.TypeUniverse.GetBuiltInType(CorElementType.Object));
                }
                value = value.GetField(valueField);
            }
            // The box gets its own copy, so later writes through the source pointer do not change
            // it.
            return vm.SlotFactory.CreateBox(value.MakeValueTypeCopy());
        }

        [MethodHook]
        internal static Slot RhUnbox(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Slot obj = args.Args[0];
            Slot data = args.Args[1];
            Type type = GetEEType(method, args.Args[2]);
            bool fNullable = Utility.IsNullableType(type);
            // Unboxing null fails for ordinary value types. A Nullable target instead receives its
            // default value, which has no value.
            if (obj.IsNull())
            {
                if (!fNullable)
                {
                    throw new NullReferenceException();
                }
                data.StoreIndirect(vm.GetDefaultValueForType2(type));
                return Utility.GetSlotForNull(vm.SlotFactory);
            }
            // The copy keeps the destination independent of the box.
            Slot value = obj.GetUnboxValue().MakeValueTypeCopy();
            // For a Nullable target, the unboxed value is wrapped in a new Nullable whose hasValue
            // field is set to true.
            if (fNullable)
            {
                FieldInfo hasValueField, valueField;
                Utility.GetNullableFields(type, out hasValueField, out valueField);
                Slot nullable = vm.SlotFactory.CreateValueType(type);
                nullable.SetField(Utility.GetSlotForBool(vm.SlotFactory, true), hasValueField);
                nullable.SetField(value, valueField);
                value = nullable;
            }
            data.StoreIndirect(value);
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        [MethodHook]
        internal static Slot RhMemberwiseClone(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Strings are returned as they are; they are immutable, so sharing one is a faithful
            // clone.
            Slot source = args.Args[0];
            Type type = source.GetTypeX();
            if (Utility.IsBuiltInType(type, CorElementType.String))
            {
                return source;
            }
            // A box is cloned into a new box holding a copy of its value.
            if (source.IsBox)
            {
                return vm.SlotFactory.CreateBox(source.GetUnboxValue().MakeValueTypeCopy());
            }
            if (type.IsArray)
            {
                // Arrays keep their dimensions and lower bounds. Elements are copied by flat index
                // over the total length.
                int[] dimensions = source.GetDimensions();
                Slot copy = vm.SlotFactory.CreateArray(type.GetElementType(), dimensions, source.GetLowerBounds());
                int count = source.GetArrayLength();
                for (int i = 0; i < count; i++)
                {
                    copy.StoreElement(i, source.GetElement(i));
                }
                return copy;
            }
            // For other objects, every instance field is copied into a directly allocated object.
            // Value-type fields are copied so the clone and the source do not share them.
            Slot clone = vm.DirectAllocateObject(type);
            foreach (FieldInfo field in Utility.GetAllInstanceFields(type))
            {
                Slot value = source.GetField(field);
                clone.SetField(value.IsValueType ? value.MakeValueTypeCopy() : value, field);
            }
            return clone;
        }

        [MethodHook]
        internal static Slot TryArrayCopy(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Slot source = args.Args[0];
            int sourceIndex = SlotDecoder.GetAsInt32(args.Args[1]);
            Slot destination = args.Args[2];
            int destinationIndex = SlotDecoder.GetAsInt32(args.Args[3]);
            int length = SlotDecoder.GetAsInt32(args.Args[4]);

            // Only copies that need no conversion of the elements are done here; the caller falls back
            // to its element by element copy for the others.
            if (!source.GetTypeX().GetElementType().Equals(destination.GetTypeX().GetElementType()))
            {
                return ReturnValue(vm, method, false);
            }
            var elements = new Slot[length];
            for (int i = 0; i < length; i++)
            {
                elements[i] = source.GetElement(sourceIndex + i);
            }
            for (int i = 0; i < length; i++)
            {
                Slot element = elements[i];
                destination.StoreElement(destinationIndex + i, element.IsValueType ? element.MakeValueTypeCopy() : element);
            }
            // The answer true tells the caller the copy is done; the element type check above
            // answers false instead.
            return ReturnValue(vm, method, true);
        }

        [MethodHook]
        internal static Slot memmove(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Slot destination = args.Args[0];
            // The byte count arrives as an unsigned 64-bit value. A count above int.MaxValue
            // throws OverflowException.
            int length = checked((int)SlotDecoder.GetAsUInt64(args.Args[2]));
            var data = new byte[length];
            // All bytes are read into a buffer before any is written, so overlapping ranges copy
            // correctly. The destination is returned, as C's memmove returns it.
            args.Args[1].BulkLoadIndirect(0, data, 0, length);
            WriteBytes(vm, destination, data);
            return destination;
        }

        [MethodHook]
        internal static Slot RhSpinWait(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Spinning has no effect while interpreting, so this simply returns.
            return Utility.GetSlotForNull(vm.SlotFactory);
        }

        [MethodHook]
        internal static Slot RhYield(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // No other thread runs while the debuggee is stopped: there is nothing to yield to.
            return ReturnValue(vm, method, false);
        }

        // Type information

        [MethodHook]
        internal static Slot RhGetEETypeClassification(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Type type = GetEEType(method, args.Args[0]);
            int classification;
            // Arrays are tested first. A generic type definition is tested before IsGenericType,
            // because a definition also counts as generic.
            if (type.IsArray)
            {
                classification = 1; // Array
            }
            else if (type.IsGenericTypeDefinition)
            {
                classification = 3; // GenericTypeDefinition
            }
            else if (type.IsGenericType)
            {
                classification = 2; // Generic
            }
            else if (type.IsPointer)
            {
                classification = 4; // UnmanagedPointer
            }
            else
            {
                classification = 0; // Regular
            }
            return ReturnValue(vm, method, classification);
        }

        [MethodHook]
        internal static Slot RhIsValueType(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return ReturnValue(vm, method, GetEEType(method, args.Args[0]).IsValueType);
        }

        [MethodHook]
        internal static Slot RhIsArray(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return ReturnValue(vm, method, GetEEType(method, args.Args[0]).IsArray);
        }

        [MethodHook]
        internal static Slot RhIsString(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return ReturnValue(vm, method, Utility.IsBuiltInType(GetEEType(method, args.Args[0]), CorElementType.String));
        }

        [MethodHook]
        internal static Slot RhHasReferenceFields(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return ReturnValue(vm, method, HasReferenceFields(GetEEType(method, args.Args[0])));
        }

        [MethodHook]
        internal static Slot RhGetCorElementType(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Type type = GetEEType(method, args.Args[0]);
            // An enum is answered for its underlying type, so an enum over int reports int's
            // element type.
            if (type.IsEnum)
            {
                type = Utility.GetUnderlyingEnumType(type);
            }
            // Types that are no primitive have no element type of their own here (0).
            int elementType = type.IsPrimitive ? (int)Utility.GetRawElementType(type) : 0;
            return ReturnValue(vm, method, elementType);
        }

        [MethodHook]
        internal static Slot RhGetValueTypeSize(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Type type = GetEEType(method, args.Args[0]);
            // The size comes from the host's layout of the type. The host must be a DefaultHost
            // for the cast to succeed.
            return ReturnValue(vm, method, ((DefaultHost)vm.Host).GetSizeOfComplexType(type));
        }

        [MethodHook]
        internal static Slot RhIsNullable(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return ReturnValue(vm, method, Utility.IsNullableType(GetEEType(method, args.Args[0])));
        }

        [MethodHook]
        internal static Slot RhGetNullableType(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // For Nullable<T> the answer is T, the first generic argument.
            return ReturnEEType(vm, method, GetEEType(method, args.Args[0]).GetGenericArguments()[0]);
        }

        [MethodHook]
        internal static Slot RhGetArrayElementType(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // A type that is not an array has no element type. ReturnEEType then returns the
            // default of the return type.
            return ReturnEEType(vm, method, GetEEType(method, args.Args[0]).GetElementType());
        }

        [MethodHook]
        internal static Slot RhGetComponentSize(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Type type = GetEEType(method, args.Args[0]);
            // Strings report the size of char and arrays their element size. Any other type
            // reports 0.
            int size = 0;
            if (Utility.IsBuiltInType(type, CorElementType.String))
            {
                size = sizeof(char);
            }
            else if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                // A value-type element reports its size from the host's layout. A reference
                // element takes the size of a native int, the width of a reference.
                size = elementType.IsValueType
                    ? ((DefaultHost)vm.Host).GetSizeOfComplexType(elementType)
                    : Utility.GetPrimitiveTypeSize(CorElementType.I);
            }
            return ReturnValue(vm, method, size);
        }

        [MethodHook]
        internal static Slot RhGetNonArrayBaseType(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // A type without a base type gives the default EETypePtr, by way of ReturnEEType.
            return ReturnEEType(vm, method, GetEEType(method, args.Args[0]).BaseType);
        }

        [MethodHook]
        internal static Slot RhGetNumInterfaces(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return ReturnValue(vm, method, GetEEType(method, args.Args[0]).GetInterfaces().Length);
        }

        [MethodHook]
        internal static Slot RhGetInterface(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Type[] interfaces = GetEEType(method, args.Args[0]).GetInterfaces();
            // The index counts into the same GetInterfaces list that RhGetNumInterfaces counts, so
            // valid indexes run from 0 to that count minus 1.
            return ReturnEEType(vm, method, interfaces[SlotDecoder.GetAsInt32(args.Args[1])]);
        }

        // Modules and statics: only the live runtime knows them.

        internal static readonly MethodHook RhFindBlob = NotInterpreted;
        /// <summary>
        /// These need addresses and modules of the live process, so every call throws through
        /// NotInterpreted.
        /// </summary>
        internal static readonly MethodHook RhGetLoadedModules = NotInterpreted;
        internal static readonly MethodHook RhGetModuleFromEEType = NotInterpreted;
        internal static readonly MethodHook RhGetStaticFieldAddress = NotInterpreted;
        internal static readonly MethodHook RhGetThreadStaticFieldAddress = NotInterpreted;
        internal static readonly MethodHook GetModuleFileNameAndBaseFromIP = NotInterpreted;

        // The C runtime's math

        [MethodHook]
        internal static Slot _copysign(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            double magnitude = Math.Abs(GetDouble(args, 0));
            double sign = GetDouble(args, 1);
            // The sign comes from the second argument, with negative zero counted as negative. So
            // copysign(3, -0.0) gives -3, and a NaN sign gives a positive result.
            bool fNegative = sign < 0 || (sign == 0 && BitConverter.DoubleToInt64Bits(sign) < 0);
            return ReturnValue(vm, method, fNegative ? -magnitude : magnitude);
        }

        /// <summary>
        /// Each field below wraps the matching Math function. Arguments are read as doubles and the
        /// result is shaped by ReturnValue.
        /// </summary>
        internal static readonly MethodHook floor = Unary(Math.Floor);

        /// <summary>
        /// C#'s % on doubles truncates like C's fmod, so the result takes the dividend's sign: -7 %
        /// 3 gives -1.
        /// </summary>
        internal static readonly MethodHook fmod = Binary((x, y) => x % y);
        internal static readonly MethodHook pow = Binary(Math.Pow);
        internal static readonly MethodHook sqrt = Unary(Math.Sqrt);
        internal static readonly MethodHook ceil = Unary(Math.Ceiling);
        internal static readonly MethodHook cos = Unary(Math.Cos);
        internal static readonly MethodHook sin = Unary(Math.Sin);
        internal static readonly MethodHook tan = Unary(Math.Tan);
        internal static readonly MethodHook cosh = Unary(Math.Cosh);
        internal static readonly MethodHook sinh = Unary(Math.Sinh);
        internal static readonly MethodHook tanh = Unary(Math.Tanh);
        internal static readonly MethodHook acos = Unary(Math.Acos);
        internal static readonly MethodHook asin = Unary(Math.Asin);
        internal static readonly MethodHook atan = Unary(Math.Atan);
        internal static readonly MethodHook atan2 = Binary(Math.Atan2);
        internal static readonly MethodHook log = Unary(Math.Log);
        internal static readonly MethodHook log10 = Unary(Math.Log10);
        internal static readonly MethodHook exp = Unary(Math.Exp);

        [MethodHook]
        internal static Slot modf(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            double value = GetDouble(args, 0);
            // Truncate rounds toward zero, so -2.75 splits into an integral part of -2, stored
            // through Args[1], and -0.75 returned.
            double integral = Math.Truncate(value);
            args.Args[1].StoreIndirect(Utility.GetSlotForObject(vm.SlotFactory, integral));
            // For an infinite value the integral part is that infinity and the fraction is 0.0;
            // subtracting would give NaN instead.
            return ReturnValue(vm, method, double.IsInfinity(value) ? 0.0 : value - integral);
        }

        /// <summary>
        /// _ecvt_s(byte* buffer, int sizeInBytes, double value, int count, int* dec, int* sign): the first
        /// count digits of value, the position of the decimal point and the sign.
        /// </summary>
        [MethodHook]
        internal static Slot _ecvt_s(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            int sizeInBytes = SlotDecoder.GetAsInt32(args.Args[1]);
            double value = GetDouble(args, 2);
            int count = SlotDecoder.GetAsInt32(args.Args[3]);
            // The buffer needs count digits plus a terminating NUL. NaN and infinities have no
            // digits to give, so those cases are not interpreted.
            if (count < 1 || count + 1 > sizeInBytes || double.IsNaN(value) || double.IsInfinity(value))
            {
                throw new NativeMethodException(method, false);
            }

            string digits;
            int decimalPoint;
            if (value == 0)
            {
                digits = new string('0', count);
                decimalPoint = 0;
            }
            else
            {
                // d.dddE+xxx
                string formatted = Math.Abs(value).ToString("E" + (count - 1).ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
                int e = formatted.IndexOf('E');
                digits = formatted.Substring(0, e).Replace(".", string.Empty);
                decimalPoint = int.Parse(formatted.Substring(e + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture) + 1;
            }

            // The extra byte stays 0 and terminates the digit string.
            var bytes = new byte[digits.Length + 1];
            for (int i = 0; i < digits.Length; i++)
            {
                bytes[i] = (byte)digits[i];
            }
            WriteBytes(vm, args.Args[0], bytes);
            args.Args[4].StoreIndirect(Utility.GetSlotForInteger(vm.SlotFactory, decimalPoint));
            // The sign output is 1 for a negative value and 0 otherwise. Negative zero takes the
            // zero branch and reports 0.
            args.Args[5].StoreIndirect(Utility.GetSlotForInteger(vm.SlotFactory, value < 0 ? 1 : 0));
            return ReturnValue(vm, method, 0);
        }

        // Helpers

        [MethodHook]
        static Slot NotInterpreted(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // The false passed here is what NativeMethodException receives for every hook that is
            // not interpreted.
            throw new NativeMethodException(method, false);
        }

        /// <summary>
        /// Builds a hook that reads Args[0] as a double, applies the function and returns the
        /// result through ReturnValue.
        /// </summary>
        static MethodHook Unary(Func<double, double> function)
        {
            return (vm, method, args) => ReturnValue(vm, method, function(GetDouble(args, 0)));
        }

        static MethodHook Binary(Func<double, double, double> function)
        {
            return (vm, method, args) => ReturnValue(vm, method, function(GetDouble(args, 0), GetDouble(args, 1)));
        }

        /// <summary>
        /// One handle's state. Target and Secondary are the slots the handle refers to;
        /// VariableType is the value the variable handle hooks read and write.
        /// </summary>
        class GCHandleEntry
        {
            public Slot Target;
            public Slot Secondary;
            public ulong VariableType;
        }

        class HandleTable
        {
            public readonly Dictionary<long, GCHandleEntry> Handles = new Dictionary<long, GCHandleEntry>();
            /// <summary>
            /// Handle values start at 0x10 and grow by the host's pointer size, so a handle is
            /// never zero and is never reused. On a 64-bit host they run 0x10, 0x18, 0x20, and so
            /// on.
            /// </summary>
            public long NextHandle = 0x10;
        }

        /// <summary>
        /// Each host gets its own table, which lives as long as that host object does.
        /// </summary>
        static readonly ConditionalWeakTable<IHost, HandleTable> s_handles = new ConditionalWeakTable<IHost, HandleTable>();

        static Slot NewHandle(VirtualMachine vm, MethodBase method, Slot target, Slot secondary, ulong variableType)
        {
            HandleTable table = s_handles.GetOrCreateValue(vm.Host);
            long handle = table.NextHandle;
            table.NextHandle += IntPtr.Size;
            table.Handles.Add(handle, new GCHandleEntry { Target = target, Secondary = secondary, VariableType = variableType });
            return ReturnValue(vm, method, new IntPtr(handle));
        }

        // Handles the debuggee made are not in the table: their targets are the live runtime's.
        static GCHandleEntry GetHandle(VirtualMachine vm, MethodBase method, Slot handle)
        {
            GCHandleEntry entry;
            if (!s_handles.GetOrCreateValue(vm.Host).Handles.TryGetValue(SlotDecoder.GetAsIntPtr(handle).ToInt64(), out entry))
            {
                throw new NativeMethodException(method, false);
            }
            return entry;
        }

        /// <summary>
        /// Returns the object itself when the cast holds. Otherwise it returns a null reference
        /// typed as the hook's declared return type; null always fails the cast.
        /// </summary>
        static Slot IsInstanceOf(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            Slot obj = args.Args[0];
            Type type = GetEEType(method, args.Args[1]);
            if (!obj.IsNull() && Stuff.IsInst(obj, type, false))
            {
                return obj;
            }
            return vm.SlotFactory.CreateNullReference(((MethodInfo)method).ReturnType);
        }

        /// <summary>
        /// True when a value of the type holds any reference, directly or in a nested struct. A
        /// struct { int a; string s; } gives true, and int[] gives false.
        /// </summary>
        static bool HasReferenceFields(Type type)
        {
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                // An array of references always has them. An array of structs has them only if the
                // struct does; primitive, enum and pointer elements never do.
                return !elementType.IsValueType || (!elementType.IsPrimitive && !elementType.IsEnum && !elementType.IsPointer && HasReferenceFields(elementType));
            }
            foreach (FieldInfo field in Utility.GetAllInstanceFields(type))
            {
                Type fieldType = field.FieldType;
                // Pointers, primitives and enums hold no references, so those fields are skipped.
                if (fieldType.IsPointer || fieldType.IsPrimitive || fieldType.IsEnum)
                {
                    continue;
                }
                // A reference field answers at once. A struct field is searched recursively.
                if (!fieldType.IsValueType || HasReferenceFields(fieldType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The type an EETypePtr stands for: the interpreter hands them out as EETypeSlots, and a type
        /// handle carries its type.
        /// </summary>
        static Type GetEEType(MethodBase method, Slot slot)
        {
            // Type pointers the interpreter made itself carry their type directly.
            var eeTypeSlot = slot as EETypeSlot;
            if (eeTypeSlot != null)
            {
                return eeTypeSlot.GetContainerType();
            }
            // A runtime type handle also carries its type, through its Member.
            var handleSlot = slot as RuntimeHandleSlot;
            if (handleSlot != null && handleSlot.Member is Type)
            {
                return (Type)handleSlot.Member;
            }
            // A raw EEType pointer of the debuggee: only the live runtime can tell its type.
            throw new NativeMethodException(method, false);
        }

        static Slot ReturnEEType(VirtualMachine vm, MethodBase method, Type type)
        {
            Type eeTypePtrType = ((MethodInfo)method).ReturnType;
            if (type == null)
            {
                // A missing type, such as the base type of object, is returned as the default
                // value of the EETypePtr return type.
                return vm.GetDefaultValueForType2(eeTypePtrType);
            }
            return new EETypeSlot(eeTypePtrType, type, vm.Host);
        }

        /// <summary>
        /// A value converted to the method's return type (the runtime's signatures use int, uint,
        /// bool and enums over them for the same answers).
        /// </summary>
        static Slot ReturnValue(VirtualMachine vm, MethodBase method, object value)
        {
            // The answer is converted without overflow checks to the primitive underlying the
            // return type. When the return type is an enum, the converted value is then wrapped as
            // that enum.
            Type returnType = ((MethodInfo)method).ReturnType;
            Type primitiveType = returnType.IsEnum ? Utility.GetUnderlyingEnumType(returnType) : returnType;
            Slot slot = Utility.GetSlotForObject(vm.SlotFactory,
                PrimitiveImpl.ConvertUnchecked(value, PrimitiveImpl.GetPrimitiveTypeFromTypeX(primitiveType)));
            return returnType.IsEnum ? vm.SlotFactory.GetSlotForEnum(returnType, slot) : slot;
        }

        static double GetDouble(CallArgs args, int index)
        {
            // Any primitive argument is widened to double, so an int 3 reads as 3.0.
            return Convert.ToDouble(SlotDecoder.GetAsPrimitive(args.Args[index]).BoxedValue, CultureInfo.InvariantCulture);
        }

        static void WriteBytes(VirtualMachine vm, Slot destination, byte[] data)
        {
            // Writes through a byte pointer made from the destination, one byte per store.
            Slot p = destination.ConvertToPointer(vm.TypeUniverse.GetBuiltInType(CorElementType.U1).MakePointerType());
            for (int i = 0; i < data.Length; i++)
            {
                p.StoreIndirect(Utility.GetSlotForObject(vm.SlotFactory, data[i]));
                // The pointer advances only between bytes, so it never moves past the last byte
                // written. Empty data writes nothing.
                if (i + 1 < data.Length)
                {
                    p = p.PointerAdd(1);
                }
            }
        }
    }
}
