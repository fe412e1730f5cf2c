using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Diagnostics.SymbolStore;
using System.Diagnostics;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Reflection.Adds;
using Microsoft.VisualStudio.Debugger.Metadata;
using FieldInfo = Microsoft.VisualStudio.Debugger.Metadata.FieldInfo;
using ConstructorInfo = Microsoft.VisualStudio.Debugger.Metadata.ConstructorInfo;
using MethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using MemberInfo = Microsoft.VisualStudio.Debugger.Metadata.MemberInfo;
using ParameterInfo = Microsoft.VisualStudio.Debugger.Metadata.ParameterInfo;
using PropertyInfo = Microsoft.VisualStudio.Debugger.Metadata.PropertyInfo;
using Type = System.Type;
using Attribute = System.Attribute;
using StructLayoutAttribute = System.Runtime.InteropServices.StructLayoutAttribute;
using LayoutKind = System.Runtime.InteropServices.LayoutKind;
using System.Runtime.InteropServices;

namespace Ilrun
{ 
    class DefaultObjectLayout : IObjectLayout
    {
        private int m_size;
        private bool m_fPrimitiveOrEnum;
        Dictionary<FieldInfo, int> m_offsetDict = new Dictionary<FieldInfo, int>();

        public DefaultObjectLayout( Microsoft.VisualStudio.Debugger.Metadata.Type type )
        {
            if (type.IsPointer)
            {
                type =  LmrPlumbing.GetTypeUniverseForType(type).GetBuiltInType(CorElementType.I);
            }


            StructLayoutAttribute structLayoutAttribute = type.StructLayoutAttribute;
            if (structLayoutAttribute == null)
            {
                throw new AssertedInterpreterExecutionException("Why is there no StructLayoutAttribute for this type?");
            }

            if (structLayoutAttribute.Value == LayoutKind.Explicit)
            {
                ITypeUniverse universe = LmrPlumbing.GetTypeUniverseForType(type);

                // Inspect all fields to find the layout needed
                foreach (FieldInfo field in Utility.GetAllInstanceFields(type))
                {
                    int offset = 0;
                    foreach (var attr in field.GetCustomAttributesData())
                    {
                        if (string.Equals(attr.Constructor.DeclaringType.FullName, "System.Runtime.InteropServices.FieldOffsetAttribute"))
                        {
                            foreach (var arg in attr.ConstructorArguments)
                            {
                                if (arg.ArgumentType == universe.GetBuiltInType(CorElementType.I4))
                                {
                                    offset = (Int32)arg.Value;
                                    break;
                                }
                            }
                            break;
                        }
                    }

                    Microsoft.VisualStudio.Debugger.Metadata.Type fieldType = field.FieldType;
                    int sizeOfField = fieldType.IsValueType ? new DefaultObjectLayout(fieldType).m_size : Utility.GetPrimitiveTypeSize(CorElementType.I);

                    m_offsetDict.Add(field, offset);

                    int proposedEnd = offset + sizeOfField;
                    int alignmentRequire = GetAlignmentFromFieldSize(sizeOfField);

                    proposedEnd = RoundUpToNearestMultiple(proposedEnd, alignmentRequire);

                    if (proposedEnd > m_size)
                    {
                        m_size = proposedEnd;
                    }
                }
                if (structLayoutAttribute.Size != 0)
                {
                    m_size = structLayoutAttribute.Size;
                }
            }
            else
            {
                int pack = structLayoutAttribute.Pack;
                pack = pack == 0 ? IntPtr.Size : pack;

                switch (pack)
                {
                    case 1:
                    case 2:
                    case 3:
                    case 4:
                    case 8:
                    case 16:
                    case 32:
                    case 64:
                        break;
                    default:
                        break;
                }

                // If it's an enum, then for the sake of data layout we turn it into its
                // underlying type. (enum -> int32, for example)

                if (type.IsEnum)
                {
                    type = Utility.GetUnderlyingEnumType(type);
                    m_fPrimitiveOrEnum = true;
                }

                // Special case: primitives never have any explicit layout information beyond what
                // their primitive type takes, since they have no constituent fields. Hence, we can
                // get the primitive type size and be done with it.

                if (type.IsPrimitive)
                {
                    CorElementType elementType = Utility.GetRawElementType(type);
                    m_size = Utility.GetPrimitiveTypeSize(elementType);
                    m_fPrimitiveOrEnum = true;
                    return;
                }

                // Otherwise, we take each field of this type, get its size (by recursively looking at
                // its size and calculating the result) and put em in buckets that match our minimum
                // alignment requirements. So a 64-bit pointer has a minimum alignment of 8-bytes/64-bits, while
                // a 32-bit number has a minimum alignment of 4-bytes/32-bits.

                int offsetCurrent = 0;
                int alignmentMax = 1;
                foreach (FieldInfo field in Utility.GetAllInstanceFields(type))
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type fieldType = field.FieldType;
                    int sizeOfField = fieldType.IsValueType ? new DefaultObjectLayout(fieldType).m_size : Utility.GetPrimitiveTypeSize(CorElementType.I);

                    int alignmentRequire = Math.Min(GetAlignmentFromFieldSize(sizeOfField), pack);
                    alignmentMax = Math.Max(alignmentMax, alignmentRequire);

                    offsetCurrent = RoundUpToNearestMultiple(offsetCurrent, alignmentRequire);
                    m_offsetDict.Add(field, offsetCurrent);
                    offsetCurrent += sizeOfField;
                }
                if (structLayoutAttribute.Size != 0)
                {
                    m_size = structLayoutAttribute.Size;
                }
                else
                {
                    m_size = RoundUpToNearestMultiple(offsetCurrent, alignmentMax);
                }
            }
        }

        private static int GetAlignmentFromFieldSize(int sizeOfField)
        {
            switch (sizeOfField)
            {
                case 1:
                    return 1;
                case 2:
                    return 2;
                case 3:
                case 4:
                    return 4;
                case 5:
                case 6:
                case 7:
                case 8:
                    return 8;
                default:
                    return IntPtr.Size;
            }
        }

        private static int RoundUpToNearestMultiple(int value, int multiple)
        {
            value = value + multiple - 1;
            int remainder = value % multiple;
            return value - remainder;
        }


        public int ObjectSize
        {
            get
            {
                return m_size;
            }
        }

        // Unfortunately, since the Slot interface is used by layers other than just
        // IL interpretation, it can't use the ExecutionResult class, so we just
        // throw an exception. Callers who use the ObjectModel directly need to do
        // their own exception handling.
        public int GetFieldOffset(FieldInfo field)
        {
            if (m_fPrimitiveOrEnum)
            {
                return 0;
            }
            return m_offsetDict[field];
        }
    }



    // This is an IObjectLayout that calls out to the ObjectModel of the RealObjectSlot
    // that underlies the ProxySlot used for proxting real host objects. The reason the
    // ObjectModel of the RealObjectSlot is underneath the ProxySlot is to prevent to
    // calculated data layouts that the host handed us from getting out -- we need to
    // internally calculate our own IObjectLayout implementation for the reasons above.
    //
    class DelegatedObjectLayout : IObjectLayout
    {
        Slot m_slot;

        internal DelegatedObjectLayout(Slot slot)
        {
            m_slot = slot;
        }

        public int ObjectSize
        {
            get
            {
                return m_slot.GetObjectLayout().ObjectSize;
            }
        }

        public int GetFieldOffset(Microsoft.VisualStudio.Debugger.Metadata.FieldInfo field)
        {
            return m_slot.GetObjectLayout().GetFieldOffset(field);
        }
    }

    internal abstract class BaseMarshaller : IObjectMarshaller
    {
        /// <summary>
        /// Derived classes will implement this, and handle the required
        /// nuances of their own marshalling functionality.
        /// </summary>
        internal abstract object GetAsHostObjectWorker(Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expectedType);

        public virtual object GetAsHostObject(Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expectedType)
        {
            if (s.IsNull())
            {
                return null;
            }

            // get by refs out of here

            if (s.GetTypeX().IsByRef)
            {
                s = s.LoadIndirect();
            }

            if (expectedType.IsByRef)
            {
                expectedType = expectedType.GetElementType();
            }

            // We special case SZ-arrays here, as all types marshal
            // to them.

            Microsoft.VisualStudio.Debugger.Metadata.Type foundType = s.GetTypeX();
            if (foundType.IsArray)
            {
                Microsoft.VisualStudio.Debugger.Metadata.Type elemType;
                if (expectedType.IsArray)
                {
                    elemType = expectedType.GetElementType();
                }
                else if (expectedType.IsGenericType)
                {
                    elemType = expectedType.GetGenericArguments()[0]; // An array passed as IEnumerable<T>, IList<T>...: an array of T
                }
                else if (foundType.GetElementType().IsPrimitive)
                {
                    elemType = foundType.GetElementType(); // An array of primitives passed as Array or Object stays one (Buffer.BlockCopy takes only those)
                }
                else
                {
                    elemType = LmrPlumbing.GetTypeUniverseForType(expectedType).GetBuiltInType(CorElementType.Object); // If we were not expecting an array type, assume we've got an array of ref(Object)
                }

                int count = s.GetArrayLength();

                Array array = Array.CreateInstance(DirectExecuteHook.ConvertToHostType(elemType), count);

                // This call to GetAsHostObject is required because a certain type of
                // array, one that matches the definition of a string array in C#, cannot
                // be explicitly cast to a string array without going through this level
                // of indirection.

                for (int i = 0; i < count; i++)
                {
                    object o = GetAsHostObject(s.GetElement(i), elemType);
                    try
                    {
                        array.SetValue(o, i);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                return array;
            }

            if (Utility.IsKnownType(foundType, KnownType.System_Globalization_NumberFormatInfo))
            {
                // Give a value based on the current culture.
                return CultureInfo.CurrentCulture.NumberFormat;
            }

            return GetAsHostObjectWorker(s, expectedType);
        }
    }

    internal class DefaultMarshaller : BaseMarshaller
    {
        private VirtualMachine m_vm;
        
        internal DefaultMarshaller(VirtualMachine vm)
        {
            m_vm = vm;
        }

        internal override object GetAsHostObjectWorker(Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expectedType)
        {
            return (new DirectExecuteMarshaller(false, m_vm)).ConvertSlotToValue(s);
        }

        public static Slot Execute(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            DirectExecuteHook hook = new DirectExecuteHook(new DefaultMarshaller(vm));
            return hook.Execute(vm, method, args);
        }

        public static Slot ExecuteReturnRealObject(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            DirectExecuteHook hook = new DirectExecuteHook(new DefaultMarshaller(vm), true);
            return hook.Execute(vm, method, args);
        }
    }

    internal class ProxyMarshaller : BaseMarshaller
    {
        private VirtualMachine m_vm;
        internal ProxyMarshaller(VirtualMachine vm)
        {
            m_vm = vm;
        }

        internal static Slot Execute(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Pointers into the interpreter's strings and arrays reach host code as pointers into pinned strings and array copies.
            var release = new List<Action>();
            try
            {
                for (int i = 0; i < args.Args.Length; i++)
                {
                    var stringPointer = args.Args[i] as StringPointerSlot;
                    if (stringPointer != null && stringPointer.GetType() == typeof(StringPointerSlot) && method.GetParameters()[i].ParameterType.IsPointer)
                    {
                        args.Args[i] = stringPointer.PinForHost(release);
                    }
                    var elementAddress = args.Args[i] as ArrayElementAddressSlot;
                    if (elementAddress != null && method.GetParameters()[i].ParameterType.IsPointer)
                    {
                        args.Args[i] = elementAddress.PinForHost(vm, release);
                    }
                }
                DirectExecuteHook hook = new DirectExecuteHook(new ProxyMarshaller(vm));
                return hook.Execute(vm, method, args);
            }
            finally
            {
                foreach (Action pinned in release)
                {
                    pinned();
                }
            }
        }

        /// <summary>
        /// Converts real host objects into proxy (out of process) objects or a
        /// real host object if it may be sent across the marshaling barrier with
        /// impunity (like a string or a DateTime or such); and also converts other
        /// proxy and real objects into real objects if we're not carefull.
        /// </summary>
        internal override object GetAsHostObjectWorker(Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expectedType)
        {
            ITypeUniverse tu = s.TypeUniverse;
            Microsoft.VisualStudio.Debugger.Metadata.Type foundType = s.GetTypeX();
            if (expectedType.IsInterface && ((DefaultHost)m_vm.Host).IsHostExecuted(expectedType))
            {
                object proxy = InterfaceProxy.TryCreate(m_vm, s, HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(expectedType));
                if (proxy != null)
                {
                    return proxy;
                }
            }
            bool isPrimitive;
            if (Utility.IsBuiltInType(expectedType, CorElementType.Object) || Utility.IsKnownType(expectedType, KnownType.System_IFormattable))
            {
                isPrimitive = PrimitiveImpl.GetPrimitiveTypeFromTypeX(foundType) != PrimitiveKind.Null
                    || foundType.Equals(tu.GetBuiltInType(CorElementType.String))
                    /* if we want to return real object, we pass through ProxyMarshaller string case. */
                    || s is RealObjectSlot
                    || s.IsNull();
            }
            else
            {
                isPrimitive = true;
            }
            return (new DirectExecuteMarshaller(!isPrimitive, m_vm)).ConvertSlotToValue(s);
        }
    }

    /// <summary>
    /// A direct execute processes e.g. the args, returns the return value,
    /// out parameters and the out this.
    /// It doesn't just use reflection on an object slot (that was marshalled
    /// into a host object) because the arguments don't have to be the same
    /// as the this.  In other words we can construct this using a ctor that
    /// takes fewer args or by default.  
    /// </summary>
    internal class DirectExecuteHook
    {
        /// <summary>
        /// Only used for argument marshalling to happen after a direct execute.
        /// The reason for this being is DirectExpressionEvaluator2.ExecuteDeferredReplacement,
        /// it expects a slot of expression back to create an argument to pass across the process
        /// boundary, through EEToProxyMarshaler.UnmarshalArgs(to pass back to VS).
        /// </summary>
        private bool m_returnRealObject;
        private IObjectMarshaller m_marshaller;

        internal DirectExecuteHook(IObjectMarshaller marshaller)
        {
            m_marshaller = marshaller;
        }

        internal DirectExecuteHook(IObjectMarshaller marshaller, bool returnRealObject)
        {
            m_returnRealObject = returnRealObject;
            m_marshaller = marshaller;
        }

        public Slot Execute(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            if (method.IsGenericMethod)
            {
                throw new InterpreterExecutionException("Direct execute hooks do not support generic methods");
            }
            
            // We find the method to invoke via reflection.

            // Compute the arguments for host object reflection

            ParameterInfo[] parameters = method.GetParameters();
            object[] hostArgs = new object[args.Args.Length];
            for (int i = 0; i < hostArgs.Length; i++)
            {
                hostArgs[i] = ConvertToHostObject(vm, args.Args[i], parameters[i].ParameterType);
            }

            // Find the method to invoke

            Type type = ConvertToHostType(method.DeclaringType);
            Type[] parameterTypes = new Type[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                parameterTypes[i] = ConvertToHostType(parameters[i].ParameterType);
            }

            object thisObject = null;
            if (!method.IsStatic)
            {
                if (args.This == null)
                {
                    // ctor

                    System.Reflection.ConstructorInfo constructorInfo = type.GetConstructor(parameterTypes);
                    object newInstance = constructorInfo.Invoke(hostArgs);
                    args.This = Utility.GetSlotForObject(vm.Host.SlotFactory, newInstance);
                    return args.This;
                }
                else
                {
                    Microsoft.VisualStudio.Debugger.Metadata.Type declaringType = method.DeclaringType;
                    Slot slotThis = args.This;
                    if (declaringType.IsValueType && slotThis.GetTypeX().IsByRef)
                    {
                        slotThis = slotThis.LoadIndirect();
                    }
                    thisObject = ConvertToHostObject(vm, slotThis, declaringType);
                }
            }

            System.Reflection.MethodInfo methodInfo = null;
            if (string.Equals(method.Name, "op_Explicit") == false)
            {
                // Do not let reflection pick the right target method.
                // It would try too hard to pick the target method, 
                // which can lead to exception when we don't want it -- 
                // as long as the exactly match can't be found.
                methodInfo = type.GetMethod(
                    method.Name,
                    System.Reflection.BindingFlags.Public 
                    | System.Reflection.BindingFlags.Instance 
                    | System.Reflection.BindingFlags.Static
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.DeclaredOnly,
                    null,
                    parameterTypes,
                    null
                );
            }
            else
            {
                // The operator that converts the type to another.

                Microsoft.VisualStudio.Debugger.Metadata.MethodInfo methodForConversion = (Microsoft.VisualStudio.Debugger.Metadata.MethodInfo)method;
                foreach (System.Reflection.MethodInfo candidate in type.GetMethods(System.Reflection.BindingFlags.Public
                    | System.Reflection.BindingFlags.Instance
                    | System.Reflection.BindingFlags.Static
                    | System.Reflection.BindingFlags.NonPublic
                    | System.Reflection.BindingFlags.DeclaredOnly
                ))
                {
                    if (String.Equals(candidate.Name, methodForConversion.Name)
                        && DefaultHostUtility.TypesEqual(methodForConversion.ReturnType, candidate.ReturnType))
                    {
                        System.Reflection.ParameterInfo[] candParams = candidate.GetParameters();
                        if (candParams.Length == parameterTypes.Length)
                        {
                            bool allEqual = true;
                            for (int i = 0; i < candParams.Length; i++)
                            {
                                if (candParams[i].ParameterType.Equals(parameterTypes[i]) == false)
                                {
                                    allEqual = false;
                                    break;
                                }
                            }
                            if (allEqual)
                            {
                                if (methodInfo != null)
                                {
                                    // Can't be ambiguous as long as both parameter and return types are the same,
                                    // since "op_Explicit(Given)Given" and "op_Explicit(Given)T where T is not Given" can't both appeared
                                    // in a same declared type.
                                    throw new System.Reflection.AmbiguousMatchException();
                                }
                                methodInfo = candidate;
                            }
                        }
                    }
                }
            }

            // invoke the method

            CultureInfo cachedCurrentCulture = null;
            bool needReturnCurrentCulture = NeedCurrentCulture(vm, method, args);
            bool needReturnCurrentUICulture = false;

            if (needReturnCurrentCulture)
            {
                CultureInfo cultureInfo = DefaultHostUtility.GetCurrentCultureAsHostObjectWithCache(vm);

                cachedCurrentCulture = Thread.CurrentThread.CurrentCulture;
                Thread.CurrentThread.CurrentCulture = cultureInfo;
            }

            if (needReturnCurrentUICulture)
            {
                CultureInfo cultureInfo = DefaultHostUtility.GetCurrentUICultureAsHostObjectWithCache(vm);

                CultureInfo current = Thread.CurrentThread.CurrentCulture;

                Thread.CurrentThread.CurrentUICulture = cultureInfo;
            }

            Exception foreignException = null;
            object result = null;
            try
            {
                result = methodInfo.Invoke(thisObject, hostArgs);
            }
            catch (TargetInvocationException e)
            {
                foreignException = e.InnerException;
            }
            finally
            {
                if (needReturnCurrentCulture)
                {
                    Thread.CurrentThread.CurrentCulture = cachedCurrentCulture;
                }

                if (needReturnCurrentUICulture)
                {
                    Thread.CurrentThread.CurrentUICulture = cachedCurrentCulture;
                }
            }

            for (int i = 0; i < parameterTypes.Length; i++)
            {
                if (parameterTypes[i].IsByRef)
                {
                    object oResult = hostArgs[i];

                    // detect side affect

                    Slot slotReturned = GetSlotForHostObject(vm, args, hostArgs, thisObject, oResult);
                    if (Slot.IsEqual(slotReturned, args.Args[i].LoadIndirect()) == false)
                    {
                        args.Args[i].StoreIndirect(slotReturned);
                    }
                }
            }

            // If any of the parameters are arrays, it's possible that the method wrote back to one of the array elements
            // changing it without having changed the whole array.
            for (int i = 0; i < parameterTypes.Length; i++)
            {
                if (hostArgs[i] != null && hostArgs[i].GetType().IsArray)
                {
                    Array parameterArray = (Array)hostArgs[i];

                    for (int element = 0; element < parameterArray.Length; element++)
                    {
                        object oResult = parameterArray.GetValue(element);
                        Slot slotReturned = GetSlotForHostObject(vm, args, hostArgs, thisObject, oResult);

                        Slot slotParameter = args.Args[i].GetElement(element);

                        if (slotReturned.GetTypeX().Equals(slotParameter.GetTypeX()) == false
                            || Slot.IsEqual(slotReturned, slotParameter) == false)
                        {
                            if (slotReturned.IsNull() == false || slotParameter.IsNull() == false)
                            {
                                // Strings with equal contents are treated as unchanged.
                                Microsoft.VisualStudio.Debugger.Metadata.Type systemString = vm.TypeUniverse.GetBuiltInType(CorElementType.String);
                                if (!slotReturned.IsNull()
                                    && !slotParameter.IsNull()
                                    && slotReturned.GetTypeX().Equals(systemString)
                                    && slotParameter.GetTypeX().Equals(systemString)
                                    && SlotDecoder.GetAsString(slotParameter).Equals(SlotDecoder.GetAsString(slotReturned)))
                                {
                                    // they are the really same, go nexe.
                                }
                                else
                                {
                                    slotReturned = DefaultHostUtility.GetValueToStoreInArray(vm, args.Args[i].GetTypeX().GetElementType(), slotReturned, false);
                                    args.Args[i].StoreElement(element, slotReturned);
                                }
                            }
                        }
                    }
                }
            }

            if (foreignException != null)
            {
                BaseInterpreterException interpreterException
                    = foreignException as BaseInterpreterException;
                if (interpreterException != null)
                {
                    throw interpreterException;
                }
                throw DefaultHostUtility.GetExceptionFromHostException(vm, foreignException, null);
            }

            Slot returnslot = GetSlotForHostObject(vm, args, hostArgs, thisObject, result);
            if (!Utility.HasReturnValue(method))
            {
                return null;
            }
            return returnslot;
        }
        
        private bool NeedCurrentCulture(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            string parentTypeName = method.DeclaringType.FullName;
            switch (parentTypeName)
            {
                case "System.Globalization.CultureInfo.CompareInfo":
                    {
                        string s = method.Name;
                        if (s == "Compare")
                        {
                            // set culture for it's Non-Ordinal and NotOrdinalIgnoreCase cases
                            CompareOptions compareOption = (CompareOptions)SlotDecoder.GetAsInt32(args.Args[2]);
                            if (compareOption == CompareOptions.OrdinalIgnoreCase || compareOption == CompareOptions.Ordinal)
                            {
                                // As for the "Ordinal" methods, use InvariantCulture instead of easygoing CurrentCulture
                                return false;
                            }
                        }
                        break;
                    }
                case "System.IO.TextWriter":
                    {
                        string s = method.Name;
                        if (s == "get_FormatProvider")
                        {
                            return false;
                        }
                        break;
                    }
                case "System.String":
                    {
                        string s = method.Name;
                        if (s == "get_Length")
                        {
                            return false;
                        }
                        break;
                    }
            }
            return true;
        }

        private Slot GetSlotForHostObject(VirtualMachine vm, CallArgs args, object[] hostArgs, object oThis, object oResult)
        {
            if (oResult == null) 
                return Utility.GetSlotForNull( vm.SlotFactory );
            
            // Primitive values are returned directly as slots for the host object.
            if (PrimitiveImpl.GetPrimitiveTypeFromSystemType(oResult.GetType().FullName, false) != PrimitiveKind.Null)
                return Utility.GetSlotForObject(vm.SlotFactory, oResult);

            if (oResult == oThis)
                return args.This;

            int len = hostArgs.Length;
            for (int i = 0; i < len; i++)
            {
                // A by-ref argument's entry holds the value written through it, not the argument (an address).
                if (oResult == hostArgs[i] && !args.Args[i].GetTypeX().IsByRef)
                    return args.Args[i];
            }

            ProxyBase proxySlot = oResult as ProxyBase;
            if (proxySlot != null)
                return proxySlot.Slot;

            if (m_returnRealObject && oResult != null)
            {
                return RealObjectSlot.Create(vm.Host, oResult);
            }

            return Utility.GetSlotForObject(vm, oResult);
        }
        
        // Given a universe-based type, an appropriate host object is returned if possible.
        // If not, an exception is generated.
        // This method exists mostly to do conversion to host objects.  However, this could
        // be used for all other type-based stuff as well.
        //

        private object ConvertToHostObject(VirtualMachine vm, Slot s, Microsoft.VisualStudio.Debugger.Metadata.Type expected)
        {
            s = vm.TryAutoMarshal(s, expected);
            return m_marshaller.GetAsHostObject(s, expected);
        }

        internal static Type ConvertToHostType(Microsoft.VisualStudio.Debugger.Metadata.Type type)
        {
            // We want to create a vanilla System.DateTime or such type here, taken from the
            // host's framework assembly that holds the type.

            return HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(type);
        }
    }

    class DirectExecuteMarshaller : HostMarshalerBase
    {
        private bool m_fProxy;
        private VirtualMachine m_vm;

        internal DirectExecuteMarshaller(bool fProxy, VirtualMachine vm)
        {
            m_fProxy = fProxy;
            m_vm = vm;
        }

        protected override object MarshalEnumSlot(Slot slot)
        {
            if (m_fProxy)
            {
                // The enum's own value where its type is in this process (Enum.Equals, CompareTo compare types); a proxy otherwise.
                try
                {
                    return base.MarshalEnumSlot(slot);
                }
                catch (AssertedInterpreterExecutionException)
                {
                    return MarshalProxiedObject(slot);
                }
            }
            return base.MarshalEnumSlot(slot);
        }

        protected override object MarshalComplexObjectSlot(Slot slot)
        {
            // See if it's a real host object slot. If so, the work as it was. Otherwise, since it's a ProxySlot
            // we marshal the data by hand here.

            RealObjectSlot realSlot = slot as RealObjectSlot;
            if (realSlot != null)
            {
                return realSlot.RealObject;
            }

            var hostSlot = slot as HostObjectSlot.HostObjectSlot;
            if (hostSlot != null)
            {
                return hostSlot.HostObject;
            }

            if (Utility.IsKnownType(slot.GetTypeX(), KnownType.System_Globalization_CultureInfo))
            {
                return SlotDecoder.GetAsCultureInfo(slot, m_vm);
            }

            // An interpreted delegate of a framework delegate type (an array's element, a callback's result) as its host delegate.
            var delegateSlot = slot as DelegateSlot;
            if (delegateSlot != null && ((DefaultHost)m_vm.Host).IsHostExecuted(slot.GetTypeX()))
            {
                return ((RealObjectSlot)delegateSlot.GetHostDelegate(m_vm, slot.GetTypeX())).RealObject;
            }

            if (m_fProxy)
            {
                return MarshalProxiedObject(slot);
            }
            else
            {
                throw new InterpreterExecutionException("Cannot marshal complex object to host");
            }
        }

        private object MarshalProxiedObject(Slot slot)
        {
            ITypeUniverse universe = slot.TypeUniverse;
            Microsoft.VisualStudio.Debugger.Metadata.Type formattableType = universe.GetKnownType(KnownType.System_IFormattable);
            Microsoft.VisualStudio.Debugger.Metadata.Type comparableType = universe.GetKnownType(KnownType.System_IComparable);

            if (Stuff.IsInst(slot, formattableType, false))
            {
                return new FormattableProxyObject(m_vm, slot);
            }
            else if (Stuff.IsInst(slot, comparableType, false))
            {
                return new ComparableProxyObject(m_vm, slot);
            }
            else
            {
                return new ProxyBase(m_vm, slot);
            }
        }

        protected override object MarshalTypeSlot(Slot typeSlot)
        {
            if (m_fProxy)
            {
                return new ProxyBase(m_vm, typeSlot);
            }
            return base.MarshalTypeSlot(typeSlot);
        }
    }

    [DebuggerDisplay("{DebuggerDisplay()}")]
    class ExceptionStackFrame
    {
        private MethodBase m_method;
        private int m_ilOffset;
        private bool m_fLastFrameFromForeignException;
        private ulong m_nativeIP;
        private string m_missingModuleName;

        internal ExceptionStackFrame(
            MethodBase method,
            int ilOffset,
            bool fLastFrameFromForeignException,
            ulong nativeIP,
            string missingModuleName = null)
        {
            m_method = method;
            m_ilOffset = ilOffset;
            m_fLastFrameFromForeignException = fLastFrameFromForeignException;
            m_nativeIP = nativeIP;
            m_missingModuleName = missingModuleName;
        }

        internal MethodBase Method
        {
            get { return m_method; }
        }

        internal int ILOffset
        {
            get { return m_ilOffset; }
        }

        internal ulong NativeIP
        {
            get { return m_nativeIP; }
        }

        internal bool IsLastFrameFromForeignException
        {
            get { return m_fLastFrameFromForeignException; }
        }

        internal string MissingModuleName
        {
            get { return m_missingModuleName; }
        }

        private string DebuggerDisplay()
        {
            return BaseFrame.FormatStackFrame(m_method, m_ilOffset, m_fLastFrameFromForeignException);
        }
    }

    class ExceptionStackTrace
    {
        //Our model is that we copy the current (but not future) stack trace from the exception. This holds it.
        private List<ExceptionStackFrame> m_stackTrace;
        private string m_cachedStackTraceString;

        public ExceptionStackTrace(VirtualMachine virtualMachine)
        {
            IVirtualStackFrame[] frames = virtualMachine.CallStack.ToArray();

            m_stackTrace = new List<ExceptionStackFrame>(frames.Length);

            for (int i = 0; i < frames.Length; i++)
            {
                m_stackTrace.Add(new ExceptionStackFrame(frames[i].Method, frames[i].IP, false, 0 /*nativeIP*/));
            }
        }

        public ExceptionStackTrace(ExceptionStackFrame[] frames)
        {
            m_stackTrace = new List<ExceptionStackFrame>(frames);
        }

        internal void EnsureStringCalculated(DefaultHost host)
        {
            if (m_cachedStackTraceString != null)
                return;

            ExceptionStackFrame[] frames = GetFrames();
            SourceLocation[] locations = host.GetSourceLocations(frames);

            string wordAt = DefaultHostResources.Word_At;
            string inFileLine = DefaultHostResources.StackTrace_InFileLineNumber;

            //first one is special, it doesn't start with a newline
            bool fFirst = true;
            StringBuilder sb = new StringBuilder(255);
            for (int i = 0; i < frames.Length; i++)
            {
                ExceptionStackFrame frame = frames[i];
                MethodBase mb = frame.Method;  

                if (fFirst)
                {
                    fFirst = false;
                }
                else
                {
                    sb.Append(Environment.NewLine);

                }

                if (mb == null)
                {
                    if (String.IsNullOrEmpty(frame.MissingModuleName))
                    {
                        sb.Append(DefaultHostResources.StackTrace_GenericMissingBinary);
                    }
                    else
                    {
                        sb.AppendFormat(CultureInfo.InvariantCulture, DefaultHostResources.StackTrace_SpecificMissingBinary, frame.MissingModuleName);
                    }
                }
                else
                {
                    sb.AppendFormat(CultureInfo.InvariantCulture, "   {0} ", wordAt);

                    Microsoft.VisualStudio.Debugger.Metadata.Type t = mb.DeclaringType;
                    if (t != null)
                    {
                        sb.Append(t.FullName.Replace('+', '.'));
                        sb.Append(".");
                    }

                    sb.Append(mb.Name);

                    if (mb is MethodInfo && ((MethodInfo)mb).IsGenericMethod)
                    {
                        Microsoft.VisualStudio.Debugger.Metadata.Type[] gps = ((MethodInfo)mb).GetGenericArguments();
                        sb.Append("[");
                        bool fFirst2 = true;
                        for (int j = 0; j < gps.Length; j++)
                        {
                            if (!fFirst2)
                            {
                                sb.Append(",");
                            }
                            else
                            {
                                fFirst2 = false;
                            }
                            sb.Append(gps[j].Name);
                        }

                        sb.Append("]");
                    }

                    // The params, e.g. ('int','int')
                    sb.Append("(");
                    ParameterInfo[] pars = mb.GetParameters();
                    bool fFirst3 = true;
                    for (int j = 0; j < pars.Length; j++)
                    {
                        if (!fFirst3)
                        {
                            sb.Append(", ");
                        }
                        else
                        {
                            fFirst3 = false;
                        }
                        string name = "<UnknownType>";

                        if (pars[j].ParameterType != null)
                        {
                            name = pars[j].ParameterType.Name;
                        }

                        sb.Append(name + " " + pars[j].Name);
                    }
                    sb.Append(")");

                    if (locations[i] != null)
                    {
                        sb.Append(' ');
                        sb.AppendFormat(CultureInfo.InvariantCulture, inFileLine, locations[i].FileName, locations[i].Line);
                    }
                }
            }

            m_cachedStackTraceString = sb.ToString();
        }

        public ExceptionStackFrame[] GetFrames()
        {
            return m_stackTrace.ToArray();
        }

        public string CachedStackTraceString
        {
            get { return m_cachedStackTraceString; }
        }

        public ExceptionStackFrame TopFrame
        {
            get { return m_stackTrace[0]; }
        }

        public void RemoveFrames(int numFramesToRemove)
        {
            m_stackTrace.RemoveRange(m_stackTrace.Count - numFramesToRemove, numFramesToRemove);
        }
    }
}
