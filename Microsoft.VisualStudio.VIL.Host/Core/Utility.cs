/*
 * Converts values between the host process and the IL interpreter's slots, and decodes slots back
 * into host values, primitives and raw bytes. Utility builds slots: typed wrappers pass values to
 * the slot factory, and host arrays and host structs of the program are rebuilt as interpreted
 * arrays and copies that IL can write to. Utility also answers type questions over the metadata
 * universe, runs attribute constructors, and makes reflective calls. SlotDecoder goes the other
 * way, from a slot to a host object, a primitive or bytes. Stuff decodes IL opcodes from a table
 * built once from the Emit OpCodes fields and runs the isinst and store-type checks;
 * DefaultHostUtility holds small host-side helpers that VirtualMachine and DefaultHost depend on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    internal static class Utility
    {
        /// <summary>
        /// Instance fields of any visibility. Without DeclaredOnly, GetFields still leaves out
        /// private fields of base classes, which is why GetAllInstanceFields walks the base chain
        /// itself.
        /// </summary>
        private const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// These typed wrappers pass the value to the factory unchanged; the parameter type only
        /// fixes which boxed CLR type the factory receives, so a short arrives as Int16 and not as
        /// Int32.
        /// </summary>
        internal static Slot GetSlotForNull(ISlotFactory factory)
        {
            return factory.GetSlotForHostObject(null);
        }

        internal static Slot GetSlotForInteger(ISlotFactory factory, int value)
        {
            return factory.GetSlotForHostObject(value);
        }

        internal static Slot GetSlotForShort(ISlotFactory factory, short value)
        {
            return factory.GetSlotForHostObject(value);
        }

        internal static Slot GetSlotForBool(ISlotFactory factory, bool value)
        {
            return factory.GetSlotForHostObject(value);
        }

        internal static Slot GetSlotForString(ISlotFactory factory, string value)
        {
            return factory.GetSlotForHostObject(value);
        }

        internal static Slot GetSlotForObject(ISlotFactory factory, object value)
        {
            return factory.GetSlotForHostObject(value);
        }

        /// <summary>
        /// A host object as the interpreter sees it; arrays become the interpreter's own arrays,
        /// so their elements can be read and written by the IL.
        /// </summary>
        internal static Slot GetSlotForObject(VirtualMachine vm, object value)
        {
            Array array = value as Array;
            if (array != null)
            {
                // The host array's runtime type is mapped into the metadata universe so that the
                // element type is a universe Type that the interpreter can use.
                Type arrayType = RealObjectSlot.GetUniverseType(vm.Host, array.GetType());
                Type elementType = arrayType.GetElementType();
                // Rank, lengths and lower bounds are copied for every dimension, so a [2,3] array
                // with lower bounds 1 and 0 is rebuilt with the same shape and bounds.
                var lengths = new int[array.Rank];
                var lowerBounds = new int[array.Rank];
                for (int d = 0; d < array.Rank; d++)
                {
                    lengths[d] = array.GetLength(d);
                    lowerBounds[d] = array.GetLowerBound(d);
                }
                Slot slot = vm.SlotFactory.CreateArray(elementType, lengths, lowerBounds);
                int i = 0;
                // Enumerating a multidimensional Array visits elements in row-major order, with
                // the last index changing fastest, so i is the flat index: in a [2,3] array,
                // element [1,0] is stored at index 3.
                foreach (object item in array)
                {
                    // Goes through GetSlotForHostValue, which calls back into this method, so
                    // nested arrays and struct elements are converted recursively.
                    Slot element = GetSlotForHostValue(vm, item);
                    // A value-type element going into an array of references (object[] or an
                    // interface array) is boxed first, so the array holds a reference as the IL
                    // expects.
                    if (!elementType.IsValueType && element.IsValueType)
                    {
                        element = Box(vm, element);
                    }
                    slot.StoreElement(i++, vm.TryAutoMarshal(element, elementType));
                }
                return slot;
            }
            // A proxy gives back the slot it stands for, so the interpreter sees the original
            // value and not a wrapper around the proxy.
            var proxy = value as ProxyBase;
            if (proxy != null)
            {
                return proxy.Slot;
            }
            return vm.SlotFactory.GetSlotForHostObject(value);
        }

        /// <summary>
        /// A host value as the interpreter sees it; a value of the program's own struct (an element of an
        /// array the framework made) becomes an interpreted copy, whose fields take stores.
        /// </summary>
        private static Slot GetSlotForHostValue(VirtualMachine vm, object value)
        {
            Slot slot = GetSlotForObject(vm, value);
            Type type = slot.GetTypeX();
            // The slot is returned unchanged unless it is a host-held value type that the host
            // does not execute itself; only those need an interpreted copy.
            if (!(slot is RealObjectSlot) || !type.IsValueType || ((DefaultHost)vm.Host).IsHostExecuted(type))
            {
                return slot;
            }
            // The copy starts from the type's default value, and then each instance field is read
            // from the host object and stored into it.
            Slot copy = vm.GetDefaultValueForType2(type);
            foreach (FieldInfo field in type.GetFields(AllInstance))
            {
                object fieldValue = HostObjectSlot.HostAdapter.GetHostFieldFromLmrField(field).GetValue(value);
                // Value-type fields recurse, so nested structs also become interpreted copies;
                // reference fields go through GetSlotForObject, which converts arrays and unwraps
                // proxies.
                Slot fieldSlot = field.FieldType.IsValueType ? GetSlotForHostValue(vm, fieldValue) : GetSlotForObject(vm, fieldValue);
                copy.SetField(vm.TryAutoMarshal(fieldSlot, field.FieldType), field);
            }
            return copy;
        }

        internal static Slot GetSlotForArray(ISlotFactory factory, Type elementType, int length)
        {
            // Always one dimension; a null lower-bounds array is passed for it.
            return factory.CreateArray(elementType, new[] { length }, null);
        }

        internal static Slot GetSlotForType(ISlotFactory factory, Type type)
        {
            // The factory must be a DefaultSlotFactory, or the cast throws. The slot's own type is
            // the universe's built-in Type.
            DefaultHost host = ((DefaultSlotFactory)factory).Host;
            return new TypeSlot(host, type, host.TypeUniverse.GetBuiltInType(CorElementType.Type));
        }

        internal static Slot GetSlotForAssembly(ISlotFactory factory, Assembly assembly)
        {
            return factory.GetSlotForHostObject(assembly);
        }

        /// <summary>
        /// Boxes a value (a reference, or a real object of the host, stays as it is).
        /// </summary>
        internal static Slot Box(VirtualMachine vm, Slot value)
        {
            // Nulls, slots that are already boxes, reference-typed values and real host objects
            // come back as they are. Only an interpreted value type such as an int slot of 5 gets
            // a new box.
            if (value.IsNull() || value.IsBox || !value.GetTypeX().IsValueType || value is RealObjectSlot)
            {
                return value;
            }
            return value.SlotFactory.CreateBox(value);
        }

        /// <summary>
        /// An object the interpreter built itself, whose fields only it knows.
        /// </summary>
        internal static bool IsInterpretedObject(Slot slot)
        {
            // A byref is loaded through first and a box is unwrapped next, each by one level only,
            // before the slot kind is tested.
            if (slot.GetTypeX().IsByRef)
            {
                slot = slot.LoadIndirect();
            }
            if (slot.IsBox)
            {
                slot = slot.GetUnboxValue();
            }
            return slot is AbstractObjectSlot || slot is ArraySlot || slot is DelegateSlot;
        }

        internal static bool IsNullableType(Type type)
        {
            // Compared by the generic definition's full name, so the check does not depend on
            // which universe the type came from.
            return type.IsGenericType && type.GetGenericTypeDefinition().FullName == "System.Nullable`1";
        }

        /// <summary>
        /// The fields of a Nullable&lt;T&gt;: the bool that says whether it has a value, and the value.
        /// </summary>
        internal static void GetNullableFields(Type nullableType, out FieldInfo hasValueField, out FieldInfo valueField)
        {
            hasValueField = null;
            valueField = null;
            // Base-type fields are included. The first bool field found becomes hasValue and every
            // other field overwrites valueField, so the last one wins. For Nullable<bool>, the
            // first bool is hasValue and the second bool becomes the value. With no fields, both
            // outputs stay null.
            foreach (FieldInfo field in GetAllInstanceFields(nullableType))
            {
                if (IsBuiltInType(field.FieldType, CorElementType.ELEMENT_TYPE_BOOLEAN) && hasValueField == null)
                {
                    hasValueField = field;
                }
                else
                {
                    valueField = field;
                }
            }
        }

        internal static bool IsDelegateType(Type type)
        {
            Type baseType = type.BaseType;
            // Action, whose base is MulticastDelegate, gives true. MulticastDelegate itself, whose
            // base is Delegate, is excluded by the last test. Delegate gives false because its
            // base is Object.
            return baseType != null && (baseType.FullName == "System.MulticastDelegate" || baseType.FullName == "System.Delegate")
                && type.FullName != "System.MulticastDelegate";
        }

        internal static bool HasReturnValue(MethodBase method)
        {
            // Constructors are not MethodInfo, so they report no return value, as do void methods.
            MethodInfo mi = method as MethodInfo;
            return mi != null && !IsBuiltInType(mi.ReturnType, CorElementType.ELEMENT_TYPE_VOID);
        }

        internal static int ParameterCount(MethodBase method)
        {
            return method.GetParameters().Length;
        }

        /// <summary>
        /// The type of argument argIdx as the IL numbers them ("this" is argument 0 of an instance method).
        /// </summary>
        internal static Type GetArgType(MethodBase method, int argIdx)
        {
            // In IL an instance method's argument 0 is "this". For a struct it is passed by
            // reference, so it has type S&. For an instance method M(int) on struct S, argument 0
            // is S& and argument 1 is the int (parameter 0).
            if (!method.IsStatic)
            {
                if (argIdx == 0)
                {
                    Type declaringType = method.DeclaringType;
                    return declaringType.IsValueType ? declaringType.MakeByRefType() : declaringType;
                }
                argIdx--;
            }
            return method.GetParameters()[argIdx].ParameterType;
        }

        internal static bool IsBuiltInType(Type type, CorElementType elementType)
        {
            if (type == null)
            {
                return false;
            }
            // The built-in type is taken from the type's own universe, so a same-named type from
            // another universe does not match. A null type gives false.
            return type.Equals(LmrPlumbing.GetTypeUniverseForType(type).GetBuiltInType(elementType));
        }

        /// <summary>
        /// Whether the type is one the universe builds in: primitives, string, object, System.Type,
        /// IntPtr/UIntPtr, TypedReference, void.
        /// </summary>
        internal static bool IsBuiltInType(Type type)
        {
            if (type == null)
            {
                return false;
            }
            switch (type.GetCorElementType())
            {
                // Any class other than the universe's built-in Type gives false; string and object
                // have their own element kinds and fall to the default case.
                case CorElementType.ELEMENT_TYPE_CLASS:
                    return IsBuiltInType(type, CorElementType.ELEMENT_TYPE_TYPE);
                // Enums, structs, arrays, pointers, byrefs, generic parameters and generic
                // instances are never built in.
                case CorElementType.ELEMENT_TYPE_VALUETYPE:
                case CorElementType.ELEMENT_TYPE_SZARRAY:
                case CorElementType.ELEMENT_TYPE_ARRAY:
                case CorElementType.ELEMENT_TYPE_PTR:
                case CorElementType.ELEMENT_TYPE_BYREF:
                case CorElementType.ELEMENT_TYPE_FNPTR:
                case CorElementType.ELEMENT_TYPE_VAR:
                case CorElementType.ELEMENT_TYPE_MVAR:
                case CorElementType.ELEMENT_TYPE_GENERICINST:
                    return false;
                default:
                    return true;
            }
        }

        internal static bool IsKnownOrBuiltInType(Type type)
        {
            KnownType knownType;
            // The known type is looked up by full name and then checked against the universe's own
            // known type, so a look-alike type in another assembly is rejected.
            return IsBuiltInType(type)
                || (type != null && KnownTypeMap.TryGetByName(type.FullName, out knownType) && type.IsKnownType(knownType));
        }

        internal static Type[] GetParameterTypes(MethodBase method)
        {
            ParameterInfo[] parameters = method.GetParameters();
            var types = new Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                types[i] = parameters[i].ParameterType;
            }
            return types;
        }

        /// <summary>
        /// The value of a literal (const) static field, from its metadata constant.
        /// </summary>
        internal static Slot GetSlotForLiteralStaticField(ISlotFactory factory, FieldInfo field)
        {
            // An enum constant is stored in metadata as its underlying integer, so it is wrapped
            // as an enum slot of the field's type. A null constant, for a reference-typed const,
            // goes to the factory as is.
            object value = field.GetRawConstantValue();
            if (value != null && field.FieldType.IsEnum)
            {
                return GetSlotForEnum(factory, field.FieldType, factory.GetSlotForHostObject(value));
            }
            return factory.GetSlotForHostObject(value);
        }

        internal static byte[] GetBytesForPrimitiveSlot(Slot slot)
        {
            // Throws through GetAsPrimitive when the slot holds no primitive.
            return PrimitiveImpl.GetBytes(SlotDecoder.GetAsPrimitive(slot));
        }

        internal static bool IsKnownType(this Type type, KnownType knownType)
        {
            if (type == null)
            {
                return false;
            }
            // GetKnownTypeNoThrow gives null when the universe lacks that known type, and the
            // method then returns false.
            Type known = LmrPlumbing.GetTypeUniverseForType(type).GetKnownTypeNoThrow(knownType);
            return known != null && type.Equals(known);
        }

        internal static Type GetUnderlyingEnumType(Type enumType)
        {
            // Throws for a non-enum type rather than returning a fallback.
            if (!enumType.IsEnum)
            {
                throw new InterpreterExecutionException("Not an enum type: " + enumType);
            }
            return enumType.GetEnumUnderlyingType();
        }

        internal static IList<FieldInfo> GetAllInstanceFields(Type type)
        {
            var fields = new List<FieldInfo>();
            // Fields are listed from the most derived type down to the root. DeclaredOnly lists
            // each field once and keeps private base fields, which a single GetFields call would
            // drop.
            for (Type t = type; t != null; t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
                {
                    fields.Add(field);
                }
            }
            return fields;
        }

        internal static CorElementType GetRawElementType(Type type)
        {
            return PrimitiveImpl.GetCorElementType(PrimitiveImpl.GetPrimitiveTypeFromTypeX(type));
        }

        internal static CorElementType GetRawElementType(object boxedPrimitive)
        {
            return PrimitiveImpl.GetCorElementType(new PrimitiveValue(boxedPrimitive).PrimType);
        }

        internal static Slot GetSlotForPrimitive(ISlotFactory factory, PrimitiveValue value)
        {
            return factory.GetSlotForHostObject(value.BoxedValue);
        }

        internal static Slot GetSlotForEnum(ISlotFactory factory, Type enumType, Slot underlyingValue)
        {
            return factory.GetSlotForEnum(enumType, underlyingValue);
        }

        /// <summary>
        /// A primitive of the type, read from its bytes (little-endian, as the debuggee holds it).
        /// </summary>
        internal static Slot GetPrimitiveSlotFromBytes(ISlotFactory factory, Type type, byte[] data)
        {
            object value;
            // The data must hold at least the type's size. BitConverter reads in the byte order of
            // the running machine. For a bool, any nonzero first byte gives true.
            switch (GetRawElementType(type))
            {
                case CorElementType.ELEMENT_TYPE_BOOLEAN: value = data[0] != 0; break;
                case CorElementType.ELEMENT_TYPE_CHAR: value = BitConverter.ToChar(data, 0); break;
                case CorElementType.ELEMENT_TYPE_I1: value = unchecked((sbyte)data[0]); break;
                case CorElementType.ELEMENT_TYPE_U1: value = data[0]; break;
                case CorElementType.ELEMENT_TYPE_I2: value = BitConverter.ToInt16(data, 0); break;
                case CorElementType.ELEMENT_TYPE_U2: value = BitConverter.ToUInt16(data, 0); break;
                case CorElementType.ELEMENT_TYPE_I4: value = BitConverter.ToInt32(data, 0); break;
                case CorElementType.ELEMENT_TYPE_U4: value = BitConverter.ToUInt32(data, 0); break;
                case CorElementType.ELEMENT_TYPE_I8: value = BitConverter.ToInt64(data, 0); break;
                case CorElementType.ELEMENT_TYPE_U8: value = BitConverter.ToUInt64(data, 0); break;
                case CorElementType.ELEMENT_TYPE_R4: value = BitConverter.ToSingle(data, 0); break;
                case CorElementType.ELEMENT_TYPE_R8: value = BitConverter.ToDouble(data, 0); break;
                case CorElementType.ELEMENT_TYPE_I:
                    // Native ints take their width from the buffer: 8 or more bytes are read as
                    // 64-bit, anything shorter as 32-bit, so a 4-byte buffer gives an IntPtr from
                    // Int32.
                    value = data.Length >= 8 ? new IntPtr(BitConverter.ToInt64(data, 0)) : new IntPtr(BitConverter.ToInt32(data, 0));
                    break;
                case CorElementType.ELEMENT_TYPE_U:
                    value = data.Length >= 8 ? new UIntPtr(BitConverter.ToUInt64(data, 0)) : new UIntPtr(BitConverter.ToUInt32(data, 0));
                    break;
                // Strings, structs and other non-primitive types throw.
                default:
                    throw new InterpreterExecutionException("Not a primitive type: " + type);
            }
            return factory.GetSlotForHostObject(value);
        }

        internal static MethodBase TryGetStaticConstructor(Type type)
        {
            // Returns the first declared static constructor, or null when there is none; a type
            // has at most one type initializer.
            foreach (ConstructorInfo ctor in type.GetConstructors(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                return ctor;
            }
            return null;
        }

        internal static bool IsMscorlib(Type type)
        {
            Assembly system = LmrPlumbing.GetTypeUniverseForType(type).GetSystemAssembly();
            // True only when the type's assembly is the universe's system assembly.
            return type.Assembly.Equals(system);
        }

        internal static int GetPrimitiveTypeSize(CorElementType elementType)
        {
            switch (elementType)
            {
                case CorElementType.ELEMENT_TYPE_BOOLEAN:
                case CorElementType.ELEMENT_TYPE_I1:
                case CorElementType.ELEMENT_TYPE_U1:
                    return 1;
                case CorElementType.ELEMENT_TYPE_CHAR:
                case CorElementType.ELEMENT_TYPE_I2:
                case CorElementType.ELEMENT_TYPE_U2:
                    return 2;
                case CorElementType.ELEMENT_TYPE_I4:
                case CorElementType.ELEMENT_TYPE_U4:
                case CorElementType.ELEMENT_TYPE_R4:
                    return 4;
                case CorElementType.ELEMENT_TYPE_I8:
                case CorElementType.ELEMENT_TYPE_U8:
                case CorElementType.ELEMENT_TYPE_R8:
                    return 8;
                default:
                    // Native ints and every other element kind, references included, take the
                    // pointer size of the running process: 8 in a 64-bit process.
                    return IntPtr.Size;
            }
        }

        internal static byte[] GetBytesForPrimitiveValue(object value)
        {
            return PrimitiveImpl.GetBytes(new PrimitiveValue(value));
        }

        /// <summary>
        /// The custom attributes of a member, built by the interpreter, as an object[].
        /// </summary>
        internal static Slot GetCustomAttributesAsArraySlot(VirtualMachine vm, MemberInfo member, CallArgs args)
        {
            Type filter = null;
            // When more than one argument is given, argument 0 is taken as the attribute type to
            // filter by; with one argument there is no filter.
            if (args.Args.Length > 1)
            {
                filter = SlotDecoder.GetAsType(args.Args[0]);
            }
            var attributes = new List<Slot>();
            foreach (CustomAttributeData data in member.GetCustomAttributesData())
            {
                Type attributeType = data.Constructor.DeclaringType;
                // IsAssignableFrom lets attributes derived from the filter type match too.
                if (filter != null && !filter.IsAssignableFrom(attributeType))
                {
                    continue;
                }
                var ctorArgs = new Slot[data.ConstructorArguments.Count];
                for (int i = 0; i < ctorArgs.Length; i++)
                {
                    // Each constructor argument is converted to a slot, which rebuilds arrays, and
                    // then marshalled to the declared argument type.
                    ctorArgs[i] = vm.TryAutoMarshal(GetSlotForObject(vm, data.ConstructorArguments[i].Value), data.ConstructorArguments[i].ArgumentType);
                }
                // The object is allocated without running a constructor; the attribute's own
                // constructor then runs in the interpreter on that object.
                Slot attribute = vm.DirectAllocateObject(attributeType);
                vm.ExecuteMethod(data.Constructor, new CallArgs(attribute, ctorArgs));
                attributes.Add(attribute);
            }
            // The element type is the filter type when there is one, so filtering by X gives an
            // X[]; otherwise the array is an object[].
            Slot array = GetSlotForArray(vm.SlotFactory, filter ?? vm.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_OBJECT), attributes.Count);
            for (int i = 0; i < attributes.Count; i++)
            {
                array.StoreElement(i, attributes[i]);
            }
            return array;
        }

        internal static bool IsCustomAttributeDefined(MemberInfo member, Type attributeType, bool fInherit)
        {
            foreach (CustomAttributeData data in member.GetCustomAttributesData())
            {
                // Returns on the first attribute whose type is attributeType or derives from it.
                if (attributeType.IsAssignableFrom(data.Constructor.DeclaringType))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// MethodBase.Invoke(obj, object[] args) on an interpreted method.
        /// </summary>
        internal static Slot InvokeMethodViaReflection(VirtualMachine vm, MethodBase method, Slot sThis, Slot sParams)
        {
            ParameterInfo[] parameters = method.GetParameters();
            var args = new Slot[parameters.Length];
            for (int i = 0; i < args.Length; i++)
            {
                Slot arg = sParams.GetElement(i);
                // The arguments come from an object[], so value-type arguments arrive boxed and
                // are unboxed before marshalling to the parameter type.
                if (parameters[i].ParameterType.IsValueType && arg.IsBox)
                {
                    arg = arg.GetUnboxValue();
                }
                args[i] = vm.TryAutoMarshal(arg, parameters[i].ParameterType);
            }
            // A static method gets a null "this".
            Slot result = vm.ExecuteMethod(method, new CallArgs(method.IsStatic ? null : sThis, args), !method.IsStatic);
            // A non-null result is boxed so the caller gets an object, as reflection's Invoke
            // returns; a null result stays null.
            return result == null ? null : Box(vm, result);
        }
    }

    internal static class SlotDecoder
    {
        internal static PrimitiveValue TryGetAsPrimitive(Slot slot)
        {
            // The checks run in order: unbox, a primitive slot, an integer slot, an enum slot, and
            // then a real host object. The first match wins.
            if (slot.IsBox)
            {
                slot = slot.GetUnboxValue();
            }
            var primitiveSlot = slot as PrimitiveSlot;
            if (primitiveSlot != null)
            {
                return primitiveSlot.Value;
            }
            if (slot is IntegerSlot || slot is OpaqueIntegerSlot)
            {
                return ((DefaultSlot)slot).GetAsIntegerValue().GetAsPrimitiveValue();
            }
            if (slot is EnumSlot)
            {
                // Only the enum slot's first child slot is decoded; with no children the checks go
                // on to the next step.
                foreach (Slot value in ((EnumSlot)slot).ChildSlots)
                {
                    return TryGetAsPrimitive(value);
                }
            }
            var real = slot as RealObjectSlot;
            if (real != null && real.RealObject != null)
            {
                object o = real.RealObject;
                if (o is Enum)
                {
                    // A host enum is turned into its underlying integer, so an int-backed enum
                    // value becomes an Int32.
                    o = Convert.ChangeType(o, Enum.GetUnderlyingType(o.GetType()), CultureInfo.InvariantCulture);
                }
                // Only types that PrimitiveImpl names as primitive are accepted; other host
                // objects give null.
                if (PrimitiveImpl.GetPrimitiveTypeFromSystemType(o.GetType().FullName, false) != PrimitiveKind.Null)
                {
                    return new PrimitiveValue(o);
                }
            }
            return null;
        }

        internal static PrimitiveValue GetAsPrimitive(Slot slot)
        {
            PrimitiveValue value = TryGetAsPrimitive(slot);
            if (value == null)
            {
                throw new InterpreterExecutionException("Not a primitive value: " + slot);
            }
            return value;
        }

        internal static IntPtr GetAsIntPtr(Slot slot)
        {
            // The pointer value comes back as a long from GetAsPointerWorker.
            return new IntPtr(slot.GetAsPointerWorker());
        }

        internal static long GetAsPointer(Slot slot)
        {
            return slot.GetAsPointerWorker();
        }

        /// <summary>
        /// The bytes of a value as memory holds it.
        /// </summary>
        internal static byte[] GetBytes(Slot slot)
        {
            // Pointer-typed slots skip the primitive path and are read as IntPtr.Size raw bytes.
            // Other non-primitives take their object layout size. A primitive such as an Int32
            // gives its own 4 bytes.
            PrimitiveValue primitive = slot.GetTypeX().IsPointer ? null : TryGetAsPrimitive(slot);
            if (primitive != null)
            {
                return PrimitiveImpl.GetBytes(primitive);
            }
            int size = slot.GetTypeX().IsPointer ? IntPtr.Size : slot.GetObjectLayout().ObjectSize;
            var buffer = new byte[size];
            slot.GetBytes(buffer, 0, 0, size);
            return buffer;
        }

        internal static Guid GetAsGuid(Slot slot)
        {
            // Guid's byte[] constructor needs exactly 16 bytes and throws otherwise.
            return new Guid(GetBytes(slot));
        }

        /// <summary>
        /// A byte[] of the interpreter or the host as a host byte array (null stays null).
        /// </summary>
        internal static byte[] GetAsByteArray(Slot slot)
        {
            object hostObject;
            // A host byte[] or null is returned directly. Any other slot, including one holding a
            // host object of another type, is read element by element as an interpreted array.
            if (TryGetAsHostObject(slot, out hostObject) && (hostObject == null || hostObject is byte[]))
            {
                return (byte[])hostObject;
            }
            var bytes = new byte[slot.GetArrayLength()];
            for (int i = 0; i < bytes.Length; i++)
            {
                // Only the low 8 bits of each element are kept, so an element of 0x1FF gives 0xFF.
                bytes[i] = unchecked((byte)slot.GetElement(i).GetAsUInt64());
            }
            return bytes;
        }

        /// <summary>
        /// As TryGetAsHostObject, asking the caller's marshaler first (when there is one).
        /// </summary>
        internal static bool TryGetAsHostObject(Slot slot, CustomSlotMarshaler marshaler, out object value)
        {
            // The marshaler gets the first try and wins when it returns true; otherwise the
            // default decoding runs.
            if (marshaler != null && marshaler(slot, out value))
            {
                return true;
            }
            return TryGetAsHostObject(slot, out value);
        }

        internal static ulong GetAsUInt64(this Slot slot)
        {
            return PrimitiveImpl.GetRawBits(GetAsPrimitive(slot).BoxedValue);
        }

        internal static int GetAsInt32(Slot slot)
        {
            // The primitive is converted to a 64-bit integer first and then cut to its low 32
            // bits.
            return unchecked((int)PrimitiveImpl.GetRawBits(PrimitiveImpl.ConvertUnchecked(GetAsPrimitive(slot).BoxedValue, PrimitiveType.I8)));
        }

        internal static bool GetAsBoolean(Slot slot)
        {
            // Any nonzero raw bits give true, so an int of 2 decodes as true.
            return PrimitiveImpl.GetRawBits(GetAsPrimitive(slot).BoxedValue) != 0;
        }

        internal static string GetAsString(this Slot slot)
        {
            // A null slot gives a null string. A host string is returned directly. Anything else
            // must be a DefaultSlot, or the cast throws.
            if (slot.IsNull())
            {
                return null;
            }
            var real = slot as RealObjectSlot;
            if (real != null && real.RealObject is string)
            {
                return (string)real.RealObject;
            }
            return ((DefaultSlot)slot).GetStringWorker();
        }

        internal static Type GetAsType(Slot slot)
        {
            return ((DefaultSlot)slot).GetTypeWorker();
        }

        internal static FieldInfo GetAsField(Slot slot)
        {
            return ((DefaultSlot)slot).GetFieldWorker();
        }

        internal static CultureInfo GetAsCultureInfo(Slot slot, VirtualMachine vm)
        {
            object o;
            // Falls back to the host thread's current culture whenever the slot does not hold a
            // host CultureInfo, which includes a null slot.
            if (TryGetAsHostObject(slot, out o) && o is CultureInfo)
            {
                return (CultureInfo)o;
            }
            return CultureInfo.CurrentCulture;
        }

        /// <summary>
        /// The host object behind a slot, where there is one: primitives, strings, real objects.
        /// </summary>
        /// <summary>
        /// As TryGetAsHostObject; value keeps what it held when the slot has no host object.
        /// </summary>
        internal static bool TryGetAsHostObject(Slot slot, Type expectedType, ref object value)
        {
            object hostObject;
            // value is overwritten only on success; on failure it keeps what the caller put in it.
            if (TryGetAsHostObject(slot, out hostObject))
            {
                value = hostObject;
                return true;
            }
            return false;
        }

        internal static bool TryGetAsHostObject(Slot slot, out object value)
        {
            // A missing slot and a null-valued slot both succeed with null.
            value = null;
            if (slot == null || slot.IsNull())
            {
                return true;
            }
            var real = slot as RealObjectSlot;
            if (real != null)
            {
                value = real.RealObject;
                return true;
            }
            PrimitiveValue primitive = TryGetAsPrimitive(slot);
            if (primitive != null)
            {
                value = primitive.BoxedValue;
                return true;
            }
            // Interpreted strings are turned into host strings. Interpreted objects and arrays
            // reach the final false.
            if (slot is StringSlot || slot is MutableStringSlot)
            {
                value = GetAsString(slot);
                return true;
            }
            return false;
        }
    }

    internal static class Stuff
    {
        /// <summary>
        /// Keyed by OpCode.Value. Two-byte opcodes have values 0xFExx, which are negative as a
        /// short, so keys come straight from the decoded value.
        /// </summary>
        private static readonly Dictionary<short, System.Reflection.Emit.OpCode> s_opCodes = BuildOpCodeTable();

        private static Dictionary<short, System.Reflection.Emit.OpCode> BuildOpCodeTable()
        {
            var table = new Dictionary<short, System.Reflection.Emit.OpCode>();
            // Every public static field of OpCodes is an OpCode, so the table holds every opcode
            // the library defines, each under its own value.
            foreach (System.Reflection.FieldInfo field in typeof(System.Reflection.Emit.OpCodes).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                var opCode = (System.Reflection.Emit.OpCode)field.GetValue(null);
                table[opCode.Value] = opCode;
            }
            return table;
        }

        /// <summary>
        /// An IL opcode by its value (one byte, or 0xFE and a second byte).
        /// </summary>
        internal enum ILOpCode : short
        {
            /// <summary>
            /// unchecked is needed because 0xFE06 is larger than short.MaxValue. Any decoded value
            /// can be cast to this enum, not only the members named here.
            /// </summary>
            Ldftn = unchecked((short)0xFE06),
            Ldvirtftn = unchecked((short)0xFE07),
        }

        /// <summary>
        /// The opcode at position; instrSize receives its size in bytes.
        /// </summary>
        internal static ILOpCode DecodeOpcode(byte[] il, int position, ref int instrSize)
        {
            int pc = position;
            System.Reflection.Emit.OpCode opCode = DecodeOpCode(il, ref pc);
            // instrSize counts only the opcode bytes, 1 or 2, and not the operand; ldftn gives 2.
            instrSize = pc - position;
            return (ILOpCode)opCode.Value;
        }

        /// <summary>
        /// The size in bytes of the operand of the opcode at position.
        /// </summary>
        internal static int ArgumentSize(ILOpCode opcode, byte[] il, int position)
        {
            // The opcode must be in the table, or the dictionary lookup throws.
            System.Reflection.Emit.OpCode opCode = s_opCodes[(short)opcode];
            switch (opCode.OperandType)
            {
                case System.Reflection.Emit.OperandType.InlineNone:
                    return 0;
                case System.Reflection.Emit.OperandType.ShortInlineBrTarget:
                case System.Reflection.Emit.OperandType.ShortInlineI:
                case System.Reflection.Emit.OperandType.ShortInlineVar:
                    return 1;
                case System.Reflection.Emit.OperandType.InlineVar:
                    return 2;
                case System.Reflection.Emit.OperandType.InlineI8:
                case System.Reflection.Emit.OperandType.InlineR:
                    return 8;
                case System.Reflection.Emit.OperandType.InlineSwitch:
                    // position points at the opcode, so opCode.Size skips it to reach the operand.
                    int operandStart = position + opCode.Size;
                    // A switch operand is a 4-byte count N followed by N 4-byte targets, so a
                    // count of 3 gives 16 bytes.
                    return 4 + 4 * BitConverter.ToInt32(il, operandStart);
                default:
                    // Tokens, 32-bit integers, 32-bit floats and long branch targets all take 4
                    // bytes.
                    return 4;
            }
        }

        /// <summary>
        /// The opcode at pc (one byte, or 0xFE and a second byte); pc moves past it.
        /// </summary>
        internal static System.Reflection.Emit.OpCode DecodeOpCode(byte[] il, ref int pc)
        {
            // The first byte becomes the value. 0xFE marks a two-byte opcode, so the bytes FE 06
            // give 0xFE06. Reading past the end of il throws.
            short value = il[pc++];
            if (value == 0xFE)
            {
                value = unchecked((short)(0xFE00 | il[pc++]));
            }
            System.Reflection.Emit.OpCode opCode;
            if (!s_opCodes.TryGetValue(value, out opCode))
            {
                throw new InterpreterExecutionException("Invalid IL opcode 0x" + value.ToString("X", CultureInfo.InvariantCulture));
            }
            return opCode;
        }

        /// <summary>
        /// isinst: is the slot's object an instance of the type? A null reference is one only with fNullIsInstance.
        /// </summary>
        internal static bool IsInst(Slot slot, Type type, bool fNullIsInstance)
        {
            // A null reference counts as an instance only when the caller asks for it.
            if (slot.IsNull())
            {
                return fNullIsInstance;
            }
            Type slotType = slot.GetTypeX();
            // A byref slot is tested by the type it refers to.
            if (slotType.IsByRef)
            {
                slotType = slotType.GetElementType();
            }
            if (type.Equals(slotType) || type.IsAssignableFrom(slotType))
            {
                return true;
            }
            if (slot is TypeSlot && type.FullName == "System.RuntimeType")
            {
                // A Type the interpreter answers stands for the runtime's own Type class.
                return true;
            }
            // A primitive passes for an enum with that underlying type, so an Int32 slot is an
            // instance of an int-backed enum.
            if (type.IsEnum && slotType.IsPrimitive)
            {
                return Utility.GetUnderlyingEnumType(type).Equals(slotType);
            }
            return false;
        }

        /// <summary>
        /// A value stored where the type asks for an incompatible class fails; primitives, value
        /// types and nulls fit as the slots convert them.
        /// </summary>
        internal static void AssertThrowIsInst(Slot slot, Type type, bool fNullIsInstance)
        {
            // Nothing is checked for nulls, value, interface, generic, byref or pointer targets,
            // or for value-typed or byref slots. Only class targets with reference-typed values
            // reach IsInst.
            if (slot.IsNull() || type.IsValueType || type.IsInterface || type.IsGenericParameter || type.ContainsGenericParameters
                || type.IsByRef || type.IsPointer || slot.GetTypeX().IsValueType || slot.GetTypeX().IsByRef)
            {
                return;
            }
            // Array targets never throw here, even when IsInst says no.
            if (!IsInst(slot, type, fNullIsInstance) && !type.IsArray)
            {
                throw new InterpreterExecutionException("Cannot store " + slot.GetTypeX() + " where " + type + " is expected");
            }
        }
    }

    internal static class DefaultHostUtility
    {
        internal static MethodBody GetMethodBodyNoThrow(MethodBase method)
        {
            // Exceptions of the interpreter's own base type propagate; any other failure to read
            // the body gives null.
            try
            {
                return method.GetMethodBody();
            }
            catch (Exception e) when (!(e is BaseInterpreterException))
            {
                return null;
            }
        }

        /// <summary>
        /// The interpreted program's console output goes to the writer.
        /// </summary>
        internal static void SetConsoleOutput(VirtualMachine vm, System.IO.TextWriter writer)
        {
            vm.ConsoleOutput = writer;
        }

        internal static void SetSlotForCurrentAppDomain(VirtualMachine vm, Slot slot)
        {
            vm.CurrentAppDomain = slot;
        }

        /// <summary>
        /// The exception to throw for an exception the host raised while running a method directly.
        /// </summary>
        internal static Exception GetExceptionFromHostException(VirtualMachine vm, Exception hostException, Slot innerException)
        {
            // The host exception is turned into a slot, so interpreted code catches it as an
            // object it can inspect.
            return new InterpreterException(Utility.GetSlotForObject(vm, hostException));
        }

        internal static bool TypesEqual(Type universeType, System.Type hostType)
        {
            // Compared by full name only; null on either side gives false.
            return universeType != null && hostType != null && universeType.FullName == hostType.FullName;
        }

        internal static bool IsVoidStar(Type type)
        {
            // True only when the pointed-to type is void itself, so void* matches and void** does
            // not.
            return type.IsPointer && Utility.IsBuiltInType(type.GetElementType(), CorElementType.ELEMENT_TYPE_VOID);
        }

        internal static Slot GetValueToStoreInArray(VirtualMachine vm, Type elementType, Slot value, bool fCheckType)
        {
            // An array holds its own copy of a value (a proxy hands back the value it stands for).
            value = value.IsValueType ? value.MakeValueTypeCopy() : value;
            // After copying, a value going into an array of references is boxed so the array holds
            // a reference.
            if (!elementType.IsValueType && value.IsValueType)
            {
                value = Utility.Box(vm, value);
            }
            value = vm.TryAutoMarshal(value, elementType);
            // Null is allowed through the check, since the reference arrays in question can hold
            // null.
            if (fCheckType && !Stuff.IsInst(value, elementType, true))
            {
                throw new InterpreterExecutionException("Array element of the wrong type");
            }
            return value;
        }

        internal static CultureInfo GetCurrentCultureAsHostObjectWithCache(VirtualMachine vm)
        {
            return GetCultureCache(vm).CurrentCulture;
        }

        internal static CultureInfo GetCurrentUICultureAsHostObjectWithCache(VirtualMachine vm)
        {
            return GetCultureCache(vm).CurrentUICulture;
        }

        private static CultureCache GetCultureCache(VirtualMachine vm)
        {
            var host = vm.Host as DefaultHost;
            // A host that is not a DefaultHost gets a new cache on each call, so nothing is kept
            // between calls.
            return host == null ? new CultureCache() : host.StaticFields.CultureCache;
        }

        internal static CultureInfo GetCurrentUICultureAsHostObject(VirtualMachine vm)
        {
            return CultureInfo.CurrentUICulture;
        }

        internal static string GetMscorlibResourceValue(VirtualMachine vm, string key)
        {
            var host = vm.Host as DefaultHost;
            string value = host == null ? null : host.ResourceAssemblyManager.GetMscorlibResourceValue(key);
            // Falls back to the key itself when there is no DefaultHost or the resource has no
            // value.
            return value ?? key;
        }

        internal static Slot GetFieldAddressOfString(Slot stringSlot, FieldInfo field)
        {
            // Only the first-character field is supported, under any of its three names; any other
            // string field throws.
            if (field.Name == "m_firstChar" || field.Name == "_firstChar" || field.Name == "start_char")
            {
                return GetAddressOfFirstChar(stringSlot);
            }
            throw new InterpreterExecutionException("Interpreter does not support the string field " + field.Name);
        }

        internal static Slot GetAddressOfFirstChar(Slot stringSlot)
        {
            Type charPointer = stringSlot.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_CHAR).MakeByRefType();
            // The result is a char byref into the string's data, placed using the host's offset to
            // string data.
            return new StringPointerSlot(charPointer, stringSlot, 0, ((DefaultSlot)stringSlot).DefaultHost.GetOffsetToStringData());
        }
    }
}
