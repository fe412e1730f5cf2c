/*
 * Converts interpreter slots into objects of this process and lets host code call back into
 * interpreted objects. HostMarshalerBase turns type, assembly, array, string, primitive, enum,
 * decimal and complex slots into host values, preferring a host object the slot already wraps.
 * ProxyBase wraps an interpreted slot so that ToString, Equals and GetHashCode run in the
 * interpreter, and InterfaceProxy emits one sealed proxy type per host interface whose stubs call
 * ProxyBase.CallInterfaceMethod with an index into a shared method list. ClrVersionBehavior, kept
 * per host by ClrVersionUtility, picks the hook for a method, and ReflectionSubsystem runs
 * reflection and generic methods through host reflection, copying by-ref and array results back
 * into the slots.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Adds;
using System.Reflection.Emit;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// Marshals slots to objects of this process.
    /// </summary>
    internal abstract class HostMarshalerBase : SlotMarshaler<object>
    {
        /// <summary>
        /// A slot that already wraps a host object returns it unchanged; otherwise the slot's
        /// universe type is mapped to the host's System.Type through the adapter.
        /// </summary>
        protected override object MarshalTypeSlot(Slot typeSlot)
        {
            object o;
            if (SlotDecoder.TryGetAsHostObject(typeSlot, out o))
            {
                return o;
            }
            return HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(SlotDecoder.GetAsType(typeSlot));
        }

        /// <summary>
        /// Same order as for types; the cast to DefaultSlot throws InvalidCastException for any
        /// other kind of slot.
        /// </summary>
        protected override object MarshalAssemblySlot(Slot assemblySlot)
        {
            object o;
            if (SlotDecoder.TryGetAsHostObject(assemblySlot, out o))
            {
                return o;
            }
            return HostObjectSlot.HostAdapter.GetHostAssemblyFromLmrAssembly(((DefaultSlot)assemblySlot).GetAssemblyWorker());
        }

        /// <summary>
        /// The elements are already host values; the host array is created with the mapped element
        /// type, and SetValue throws if an element is not assignable to it.
        /// </summary>
        protected override object MarshalValueArray(object[] elements, Type arrayType)
        {
            System.Type elementType = HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(arrayType.GetElementType());
            Array array = Array.CreateInstance(elementType, elements.Length);
            for (int i = 0; i < elements.Length; i++)
            {
                array.SetValue(elements[i], i);
            }
            return array;
        }

        protected override object MarshalStringSlot(Slot slot)
        {
            return SlotDecoder.GetAsString(slot);
        }

        protected override object MarshalPrimitiveSlot(Slot slot)
        {
            // The boxed value can be of another primitive type than the one the slot is declared
            // with.
            object o = SlotDecoder.GetAsPrimitive(slot).BoxedValue;
            PrimitiveType expected = PrimitiveImpl.GetPrimitiveTypeFromTypeX(slot.GetTypeX());
            // PrimitiveKind.Null means the slot's type names no primitive, and the value is
            // returned as it is; otherwise a differing value is converted with
            // PrimitiveImpl.ConvertUnchecked to the declared primitive.
            if (expected != PrimitiveKind.Null && expected != PrimitiveImpl.GetPrimitiveTypeFromSystemType(o.GetType()))
            {
                o = PrimitiveImpl.ConvertUnchecked(o, expected);
            }
            return o;
        }

        protected override object MarshalNullSlot(Slot slot)
        {
            return null;
        }

        protected override object MarshalEnumSlot(Slot slot)
        {
            System.Type enumType = HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(slot.GetTypeX());
            // Enum.ToObject builds a value of the mapped host enum type from the underlying
            // primitive value.
            return Enum.ToObject(enumType, SlotDecoder.GetAsPrimitive(slot).BoxedValue);
        }

        protected override object MarshalDecimalSlot(Slot slot)
        {
            object o;
            // A slot that already wraps a host decimal needs no field decoding.
            if (SlotDecoder.TryGetAsHostObject(slot, out o) && o is decimal)
            {
                return o;
            }
            // The first four Int32 instance fields are collected in the order GetAllInstanceFields
            // gives them; any missing ones stay 0. With fields flags, hi, lo, mid, bits is [flags,
            // hi, lo, mid], and the decimal(int[]) constructor, which takes lo, mid, hi, flags,
            // gets bits[2], bits[3], bits[1], bits[0].
            var bits = new int[4];
            int i = 0;
            foreach (FieldInfo field in Utility.GetAllInstanceFields(slot.GetTypeX()))
            {
                if (i < 4 && field.FieldType.FullName == "System.Int32")
                {
                    bits[i++] = SlotDecoder.GetAsInt32(slot.GetField(field));
                }
            }
            // field order of System.Decimal: flags, hi, lo, mid
            return new decimal(new[] { bits[2], bits[3], bits[1], bits[0] });
        }

        protected override object MarshalComplexObjectSlot(Slot slot)
        {
            // Only a slot wrapping a host object can be handed over; any other complex object
            // throws.
            object o;
            if (SlotDecoder.TryGetAsHostObject(slot, out o))
            {
                return o;
            }
            throw new InterpreterExecutionException("Cannot marshal complex object to host");
        }
    }

    /// <summary>
    /// Stands for an interpreted object in host code: its virtual methods run in the interpreter.
    /// </summary>
    internal class ProxyBase
    {
        private readonly VirtualMachine m_vm;
        /// <summary>
        /// The interpreted object this proxy stands for; it is passed as "this" to every method the
        /// proxy runs.
        /// </summary>
        private readonly Slot m_slot;

        internal ProxyBase(VirtualMachine vm, Slot slot)
        {
            m_vm = vm;
            m_slot = slot;
        }

        internal Slot Slot
        {
            get { return m_slot; }
        }

        protected VirtualMachine VM
        {
            get { return m_vm; }
        }

        /// <summary>
        /// Calls the method of System.Object or of the interface named by the type, virtually.
        /// </summary>
        protected Slot CallVirtual(KnownType declaringType, CorElementType builtIn, string name, params Slot[] args)
        {
            // KnownType.Null selects the built-in type named by builtIn (ELEMENT_TYPE_OBJECT gives
            // System.Object); any other value selects the known type and builtIn is then not read.
            Type type = declaringType == KnownType.Null ? m_vm.TypeUniverse.GetBuiltInType(builtIn) : m_vm.TypeUniverse.GetKnownType(declaringType);
            MethodBase method = null;
            // The first public instance method with the same name and argument count wins;
            // parameter types are not compared.
            foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (candidate.Name == name && candidate.GetParameters().Length == args.Length)
                {
                    method = candidate;
                    break;
                }
            }
            if (method == null)
            {
                throw new InterpreterExecutionException("No method " + name + " on " + type);
            }
            // The proxied slot is passed as the "this" argument of the call.
            return m_vm.ExecuteMethod(method, new CallArgs(m_slot, args), true);
        }

        /// <summary>
        /// A wrapped host object is returned as it is; any other slot gets a plain ProxyBase, not
        /// an interface proxy.
        /// </summary>
        protected object ToHost(Slot slot)
        {
            object o;
            if (SlotDecoder.TryGetAsHostObject(slot, out o))
            {
                return o;
            }
            return new ProxyBase(m_vm, slot);
        }

        public override string ToString()
        {
            // Runs Object.ToString in the interpreter and decodes the returned string slot.
            return SlotDecoder.GetAsString(CallVirtual(KnownType.Null, CorElementType.ELEMENT_TYPE_OBJECT, "ToString"));
        }

        /// <summary>
        /// A method of a host interface called on a proxy InterfaceProxy made: it runs in the
        /// interpreter, virtually on the object.
        /// </summary>
        internal object CallInterfaceMethod(int index, object[] args)
        {
            // The index is the one DefineType baked into the emitted stub, so it maps back to the
            // host interface method that was called.
            System.Reflection.MethodInfo hostMethod = InterfaceProxy.GetMethod(index);
            Type declaringType = HostObjectSlot.HostAdapter.GetLmrTypeFromHostType(m_vm.TypeUniverse, hostMethod.DeclaringType);
            foreach (MethodInfo method in declaringType.GetMethods())
            {
                ParameterInfo[] parameters = method.GetParameters();
                // Overloads are told apart by name, count and each parameter's host-mapped type;
                // the first match runs.
                if (method.Name != hostMethod.Name || parameters.Length != args.Length || !ReflectionSubsystem.SameParameterTypes(hostMethod, parameters))
                {
                    continue;
                }
                var slots = new Slot[args.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    // Each host argument becomes a slot and is then fitted to the universe
                    // parameter type by TryAutoMarshal.
                    slots[i] = m_vm.TryAutoMarshal(Utility.GetSlotForObject(m_vm, args[i]), parameters[i].ParameterType);
                }
                Slot result = m_vm.ExecuteMethod(method, new CallArgs(m_slot, slots), true);
                if (hostMethod.ReturnType == typeof(void))
                {
                    return null;
                }
                // The emitted stub unboxes or casts the result to the interface's return type, so
                // an interpreted object returned where an interface is expected gets its own
                // proxy; anything else is converted to a host value.
                return InterfaceProxy.TryCreate(m_vm, result, hostMethod.ReturnType) ?? new DirectExecuteMarshaller(true, m_vm).ConvertSlotToValue(result);
            }
            throw new InterpreterExecutionException("No method " + hostMethod.Name + " on " + declaringType);
        }

        public override bool Equals(object obj)
        {
            var other = obj as ProxyBase;
            // Another proxy passes its own slot, so two proxies compare their interpreted objects;
            // other host values become slots, and the argument is boxed because Object.Equals
            // takes an object.
            Slot arg = other != null ? other.m_slot : Utility.GetSlotForObject(m_vm, obj);
            return SlotDecoder.GetAsBoolean(CallVirtual(KnownType.Null, CorElementType.ELEMENT_TYPE_OBJECT, "Equals", Utility.Box(m_vm, arg)));
        }

        public override int GetHashCode()
        {
            return SlotDecoder.GetAsInt32(CallVirtual(KnownType.Null, CorElementType.ELEMENT_TYPE_OBJECT, "GetHashCode"));
        }
    }

    /// <summary>
    /// Interpreted objects handed to host code that takes an interface of the host: a type made at run
    /// time, derived from ProxyBase, implements the interface by calling ProxyBase.CallInterfaceMethod.
    /// </summary>
    internal static class InterfaceProxy
    {
        /// <summary>
        /// Name of the dynamic assembly and of its single module that hold all proxy types.
        /// </summary>
        internal const string AssemblyName = "Ilrun.InterfaceProxies";

        /// <summary>
        /// Maps each host interface to its emitted proxy type; locking this dictionary also guards
        /// s_methods and s_module.
        /// </summary>
        private static readonly Dictionary<System.Type, System.Type> s_types = new Dictionary<System.Type, System.Type>();
        /// <summary>
        /// Every interface method a stub was emitted for, only ever appended to; a stub's position
        /// here is the index it passes to CallInterfaceMethod.
        /// </summary>
        private static readonly List<System.Reflection.MethodInfo> s_methods = new List<System.Reflection.MethodInfo>();
        /// <summary>
        /// Created on the first DefineType call, under the lock on s_types.
        /// </summary>
        private static System.Reflection.Emit.ModuleBuilder s_module;

        /// <summary>
        /// A proxy for an object the interpreter built, where the host expects the interface; null for
        /// other values and types.
        /// </summary>
        internal static ProxyBase TryCreate(VirtualMachine vm, Slot slot, System.Type hostType)
        {
            // Null, arrays and values that are not interpreted objects get null, so callers fall
            // back to ordinary marshaling.
            if (!hostType.IsInterface || slot.IsNull() || slot is ArraySlot || !Utility.IsInterpretedObject(slot))
            {
                return null;
            }
            System.Type proxyType;
            // Under the lock each interface gets one proxy type, and the indices appended to
            // s_methods by concurrent definitions cannot interleave.
            lock (s_types)
            {
                if (!s_types.TryGetValue(hostType, out proxyType))
                {
                    proxyType = DefineType(hostType);
                    s_types.Add(hostType, proxyType);
                }
            }
            // Activator calls the emitted public (VirtualMachine, Slot) constructor.
            return (ProxyBase)Activator.CreateInstance(proxyType, vm, slot);
        }

        internal static System.Reflection.MethodInfo GetMethod(int index)
        {
            // Locked because DefineType may be appending to the list at the same time.
            lock (s_types)
            {
                return s_methods[index];
            }
        }

        /// <summary>
        /// Runs only from TryCreate while the lock on s_types is held.
        /// </summary>
        private static System.Type DefineType(System.Type hostType)
        {
            if (s_module == null)
            {
                s_module = AppDomain.CurrentDomain.DefineDynamicAssembly(new System.Reflection.AssemblyName(AssemblyName), AssemblyBuilderAccess.Run).DefineDynamicModule(AssemblyName);
            }
            // Inherited interfaces are added as well, since the proxy type must implement their
            // methods too; the interface itself is last.
            var interfaces = new List<System.Type>(hostType.GetInterfaces()) { hostType };
            // The name uses the number of proxy types defined so far, giving Proxy0, Proxy1 and so
            // on; the count grows only after CreateType returns in TryCreate.
            TypeBuilder type = s_module.DefineType("Proxy" + s_types.Count, System.Reflection.TypeAttributes.Sealed, typeof(ProxyBase), interfaces.ToArray());
            var constructorParameters = new[] { typeof(VirtualMachine), typeof(Slot) };
            // The constructor only forwards both arguments to ProxyBase's non-public constructor.
            ILGenerator il = type.DefineConstructor(System.Reflection.MethodAttributes.Public, System.Reflection.CallingConventions.Standard, constructorParameters).GetILGenerator();
            il.Emit(OpCodes.Ldarg_0);
            il.Emit(OpCodes.Ldarg_1);
            il.Emit(OpCodes.Ldarg_2);
            il.Emit(OpCodes.Call, typeof(ProxyBase).GetConstructor(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, constructorParameters, null));
            il.Emit(OpCodes.Ret);
            foreach (System.Type face in interfaces)
            {
                foreach (System.Reflection.MethodInfo method in face.GetMethods())
                {
                    System.Type[] parameterTypes = Array.ConvertAll(method.GetParameters(), p => p.ParameterType);
                    // Each method becomes an explicit implementation (private, virtual, final, new
                    // slot), named Interface.Method and bound by DefineMethodOverride below.
                    MethodBuilder implementation = type.DefineMethod(face.FullName + "." + method.Name,
                        System.Reflection.MethodAttributes.Private | System.Reflection.MethodAttributes.Virtual | System.Reflection.MethodAttributes.Final | System.Reflection.MethodAttributes.HideBySig | System.Reflection.MethodAttributes.NewSlot,
                        method.ReturnType, parameterTypes);
                    // return (R)CallInterfaceMethod(index, new object[] { (object)arg1, ... });
                    il = implementation.GetILGenerator();
                    il.Emit(OpCodes.Ldarg_0);
                    // The index equals s_methods.Count before the Add at the end of this loop, so
                    // the Add must stay after emission and in the same order.
                    il.Emit(OpCodes.Ldc_I4, s_methods.Count);
                    il.Emit(OpCodes.Ldc_I4, parameterTypes.Length);
                    il.Emit(OpCodes.Newarr, typeof(object));
                    for (int i = 0; i < parameterTypes.Length; i++)
                    {
                        il.Emit(OpCodes.Dup);
                        il.Emit(OpCodes.Ldc_I4, i);
                        // Argument 0 is "this", so parameter i is argument i + 1; Box turns value
                        // types into objects and leaves references unchanged.
                        il.Emit(OpCodes.Ldarg, i + 1);
                        il.Emit(OpCodes.Box, parameterTypes[i]);
                        il.Emit(OpCodes.Stelem_Ref);
                    }
                    il.Emit(OpCodes.Call, typeof(ProxyBase).GetMethod("CallInterfaceMethod", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic));
                    // Void methods drop CallInterfaceMethod's return value; otherwise Unbox_Any
                    // unboxes a value type or casts a reference to the return type.
                    if (method.ReturnType == typeof(void))
                    {
                        il.Emit(OpCodes.Pop);
                    }
                    else
                    {
                        il.Emit(OpCodes.Unbox_Any, method.ReturnType);
                    }
                    il.Emit(OpCodes.Ret);
                    type.DefineMethodOverride(implementation, method);
                    s_methods.Add(method);
                }
            }
            return type.CreateType();
        }
    }

    /// <summary>
    /// A proxy whose IFormattable.ToString runs the interpreted object's IFormattable.ToString.
    /// </summary>
    internal class FormattableProxyObject : ProxyBase, IFormattable
    {
        internal FormattableProxyObject(VirtualMachine vm, Slot slot)
            : base(vm, slot)
        {
        }

        public string ToString(string format, IFormatProvider formatProvider)
        {
            // Null format or provider become null slots; a provider is marshaled as an ordinary
            // host object.
            Slot sFormat = format == null ? Utility.GetSlotForNull(VM.SlotFactory) : Utility.GetSlotForString(VM.SlotFactory, format);
            Slot sProvider = formatProvider == null ? Utility.GetSlotForNull(VM.SlotFactory) : Utility.GetSlotForObject(VM, formatProvider);
            return SlotDecoder.GetAsString(CallVirtual(KnownType.System_IFormattable, CorElementType.ELEMENT_TYPE_OBJECT, "ToString", sFormat, sProvider));
        }
    }

    internal class ComparableProxyObject : ProxyBase, IComparable
    {
        internal ComparableProxyObject(VirtualMachine vm, Slot slot)
            : base(vm, slot)
        {
        }

        public int CompareTo(object obj)
        {
            var other = obj as ProxyBase;
            // Another proxy passes its own slot; a host value becomes a slot and is boxed because
            // CompareTo takes an object.
            Slot arg = other != null ? other.Slot : Utility.Box(VM, Utility.GetSlotForObject(VM, obj));
            return SlotDecoder.GetAsInt32(CallVirtual(KnownType.System_IComparable, CorElementType.ELEMENT_TYPE_OBJECT, "CompareTo", arg));
        }
    }

    /// <summary>
    /// The reflection category GetReflectionObjectType finds for a type; None means a plain type.
    /// </summary>
    internal enum ReflectionObjectType
    {
        None,
        Type,
        MethodBase,
        FieldInfo,
        PropertyInfo,
        ParameterInfo,
        Module,
        Assembly,
    }

    /// <summary>
    /// What differs between runtime versions: the method hooks and the reflection objects.
    /// </summary>
    internal class ClrVersionBehavior
    {
        /// <summary>
        /// Hooks keyed by HookKey: default hooks go in first and host hooks with the same key
        /// overwrite them.
        /// </summary>
        private readonly Dictionary<HookKey, MethodHookDelegate> m_hooks = new Dictionary<HookKey, MethodHookDelegate>();
        private readonly IHost m_host;

        internal ClrVersionBehavior(IHost host)
        {
            m_host = host;
            HookManager.AddDefaultHooks(m_hooks);

            // A natively compiled program calls its runtime's exports where the CLR has FCalls: the host hooks them.
            var defaultHost = host as DefaultHost;
            // Only hosts over a natively compiled program add their own hooks.
            if (defaultHost != null && defaultHost.IsClrNativeCompilation())
            {
                foreach (MethodHookDescriptor descriptor in defaultHost.GetClrNcHostService().GetHostMethodHooks(host.TypeUniverse))
                {
                    // The key holds only the type and method names of the descriptor.
                    m_hooks[new HookKey(descriptor.TypeName, descriptor.MethodName)] = new MethodHookDelegate(descriptor.Hook);
                }
            }
        }

        internal MethodHookDelegate TryGetHook(MethodBase method, CallArgs args)
        {
            // Instance constructors of all delegate types share one hook, chosen before any table
            // lookup.
            if (method.IsConstructor && !method.IsStatic && Utility.IsDelegateType(method.DeclaringType))
            {
                return HookManager.DelegateConstructorHook;
            }
            MethodHookDelegate hook;
            // The key built with true is looked up first, so its hook takes precedence over the
            // plain key's.
            if (m_hooks.TryGetValue(new HookKey(method, true), out hook) || m_hooks.TryGetValue(new HookKey(method), out hook))
            {
                return hook;
            }
            // The getters every reflection object inherits from MemberInfo (Name, DeclaringType...)
            // run on the universe's object the slot stands for.
            if (method.DeclaringType.FullName == "System.Reflection.MemberInfo" && method.IsPublic && !method.IsStatic
                && method.Name.StartsWith("get_", StringComparison.Ordinal))
            {
                return HookManager.ExecuteReflectionMethod;
            }
            // Reflection methods run on the universe's reflection objects; the methods of plain
            // values (strings, numbers) run as any other method.
            if (GetReflectionObjectType(method.DeclaringType) == ReflectionObjectType.None)
            {
                return null;
            }
            // Methods of reflection types not caught above are routed by HookManager from the host
            // and method.
            return HookManager.GetHookForPublicReflectionMethod(m_host, method);
        }

        /// <summary>
        /// Any field asked of a primitive answers the primitive slot itself.
        /// </summary>
        internal Slot GetFieldOfPrimitive(Slot slot, FieldInfo field)
        {
            // The one instance field of a primitive (m_value) is the value itself.
            return slot;
        }

        /// <summary>
        /// Walks the base types and returns the first match, so a MethodInfo subclass passes
        /// MethodInfo and stops at MethodBase; a type with no reflection base gives None.
        /// </summary>
        internal ReflectionObjectType GetReflectionObjectType(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                switch (t.FullName)
                {
                    case "System.Type": return ReflectionObjectType.Type;
                    case "System.Reflection.MethodBase": return ReflectionObjectType.MethodBase;
                    case "System.Reflection.FieldInfo": return ReflectionObjectType.FieldInfo;
                    case "System.Reflection.PropertyInfo": return ReflectionObjectType.PropertyInfo;
                    case "System.Reflection.ParameterInfo": return ReflectionObjectType.ParameterInfo;
                    case "System.Reflection.Module": return ReflectionObjectType.Module;
                    case "System.Reflection.Assembly": return ReflectionObjectType.Assembly;
                }
            }
            return ReflectionObjectType.None;
        }

        internal bool IsTransparentProxy(Type type)
        {
            return false;
        }
    }

    internal static class ClrVersionUtility
    {
        /// <summary>
        /// One ClrVersionBehavior is kept per host, and the entry goes when the host is collected.
        /// </summary>
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IHost, ClrVersionBehavior> s_behaviors
            = new System.Runtime.CompilerServices.ConditionalWeakTable<IHost, ClrVersionBehavior>();

        internal static ClrVersionBehavior GetClrVersion(IHost host)
        {
            return s_behaviors.GetValue(host, h => new ClrVersionBehavior(h));
        }

        /// <summary>
        /// The universe reflection object (Type, MethodBase...) a slot stands for.
        /// </summary>
        internal static object GetReflectionObject(Slot slot)
        {
            // Throws InvalidCastException for slots that are not DefaultSlot.
            var defaultSlot = (DefaultSlot)slot;
            var typeSlot = slot as TypeSlot;
            // A type slot answers its type directly without trying the other workers.
            if (typeSlot != null)
            {
                return defaultSlot.GetTypeWorker();
            }
            // The workers are tried in order and the first non-null result wins; a worker that
            // throws InterpreterExecutionException is skipped, so a slot that answers several
            // kinds is read as the earliest in this list.
            foreach (Func<object> getter in new Func<object>[] { defaultSlot.GetMethodWorker, defaultSlot.GetFieldWorker, defaultSlot.GetPropertyWorker, defaultSlot.GetParameterWorker, defaultSlot.GetModuleWorker, defaultSlot.GetAssemblyWorker, defaultSlot.GetTypeWorker })
            {
                try
                {
                    object o = getter();
                    if (o != null)
                    {
                        return o;
                    }
                }
                catch (InterpreterExecutionException)
                {
                }
            }
            // Reached only when every worker threw or returned null.
            throw new InterpreterExecutionException("Not a reflection object: " + slot);
        }
    }

    /// <summary>
    /// Runs reflection methods on the universe's reflection objects.
    /// </summary>
    internal static class ReflectionSubsystem
    {
        internal static Slot InvokeReflection(VirtualMachine vm, object reflectionObject, MethodBase method, CallArgs args)
        {
            // Every argument becomes a host object for the universe object's own methods.
            var hostArgs = new object[args.Args.Length];
            for (int i = 0; i < hostArgs.Length; i++)
            {
                object o;
                if (args.Args[i] is ArraySlot)
                {
                    // An array of types (MakeGenericType's, GetMethod's) is handed on as the universe's types.
                    var types = new Type[args.Args[i].GetArrayLength()];
                    for (int j = 0; j < types.Length; j++)
                    {
                        // Each element must stand for a Type; any other reflection object makes
                        // the cast throw.
                        types[j] = (Type)ClrVersionUtility.GetReflectionObject(args.Args[i].GetElement(j));
                    }
                    o = types;
                }
                else if (!SlotDecoder.TryGetAsHostObject(args.Args[i], out o))
                {
                    // Arguments that wrap no host object are taken as the universe reflection
                    // objects they stand for.
                    o = ClrVersionUtility.GetReflectionObject(args.Args[i]);
                }
                hostArgs[i] = o;
            }
            // The first public method of the universe object's runtime type with the same name and
            // argument count is invoked; parameter types are not compared.
            foreach (System.Reflection.MethodInfo candidate in reflectionObject.GetType().GetMethods())
            {
                if (candidate.Name == method.Name && candidate.GetParameters().Length == hostArgs.Length)
                {
                    object result;
                    try
                    {
                        result = candidate.Invoke(reflectionObject, hostArgs);
                    }
                    catch (System.Reflection.TargetInvocationException e)
                    {
                        // The host exception inside TargetInvocationException is turned into an
                        // interpreter exception.
                        throw DefaultHostUtility.GetExceptionFromHostException(vm, e.InnerException, null);
                    }
                    return ToSlot(vm, result);
                }
            }
            throw new ReflectionInvokerException(method);
        }

        private static Slot ToSlot(VirtualMachine vm, object result)
        {
            // Type results become type slots so they are treated as types; other results go
            // through GetSlotForObject.
            Type type = result as Type;
            if (type != null)
            {
                return Utility.GetSlotForType(vm.SlotFactory, type);
            }
            return Utility.GetSlotForObject(vm, result);
        }

        /// <summary>
        /// A generic framework method without IL: run through host reflection with its type arguments.
        /// </summary>
        internal static Slot InvokeGenericMethod(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // The cast assumes a MethodInfo; a constructor here throws InvalidCastException.
            var mi = (MethodInfo)method;
            Type[] typeArgs = mi.GetGenericArguments();
            var hostTypeArgs = new System.Type[typeArgs.Length];
            for (int i = 0; i < typeArgs.Length; i++)
            {
                // Type arguments are mapped to host types so a generic definition can be closed
                // below.
                hostTypeArgs[i] = HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(typeArgs[i]);
            }
            System.Type declaringType = HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(method.DeclaringType);
            ParameterInfo[] parameters = method.GetParameters();
            // Searches every public and non-public, static and instance method of the host
            // declaring type.
            foreach (System.Reflection.MethodInfo candidate in declaringType.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Instance))
            {
                // A candidate must match name, generic-ness, generic argument count and parameter
                // count before it is closed.
                if (candidate.Name != method.Name || candidate.IsGenericMethodDefinition != mi.IsGenericMethod
                    || candidate.GetGenericArguments().Length != typeArgs.Length || candidate.GetParameters().Length != parameters.Length)
                {
                    continue;
                }
                // Generic definitions are closed with the host type arguments so their parameter
                // types can be compared.
                System.Reflection.MethodInfo closed = mi.IsGenericMethod ? candidate.MakeGenericMethod(hostTypeArgs) : candidate;
                if (!SameParameterTypes(closed, parameters))
                {
                    continue;
                }
                var marshaller = new DirectExecuteMarshaller(true, vm);
                var hostArgs = new object[parameters.Length];
                for (int i = 0; i < hostArgs.Length; i++)
                {
                    // A by-ref argument passes the value at its address.
                    Slot arg = vm.TryAutoMarshal(parameters[i].ParameterType.IsByRef ? args.Args[i].LoadIndirect() : args.Args[i], parameters[i].ParameterType);
                    // An interpreted object passed where the closed method takes an interface gets
                    // a proxy; other values are marshaled directly.
                    hostArgs[i] = InterfaceProxy.TryCreate(vm, arg, closed.GetParameters()[i].ParameterType) ?? marshaller.ConvertSlotToValue(arg);
                }
                // Static methods get a null target.
                object thisObject = args.This == null ? null : marshaller.ConvertSlotToValue(args.This);
                object result;
                try
                {
                    result = closed.Invoke(thisObject, hostArgs);
                }
                catch (System.Reflection.TargetInvocationException e)
                {
                    throw DefaultHostUtility.GetExceptionFromHostException(vm, e.InnerException, null);
                }
                // The method may have written to its by-ref arguments and to the arrays it was given: copy them back.
                for (int i = 0; i < hostArgs.Length; i++)
                {
                    // A by-ref value is stored back only when it differs from the one at the
                    // address, compared with Slot.IsEqual.
                    if (parameters[i].ParameterType.IsByRef)
                    {
                        Slot returned = Utility.GetSlotForObject(vm, hostArgs[i]);
                        if (!Slot.IsEqual(returned, args.Args[i].LoadIndirect()))
                        {
                            args.Args[i].StoreIndirect(returned);
                        }
                    }
                    Array hostArray = hostArgs[i] as Array;
                    // Arrays handed over are written back element by element whether or not the
                    // method changed them, each value fitted to the slot's element type.
                    if (hostArray != null && (args.Args[i] is ArraySlot || args.Args[i] is HostObjectSlot.HostObjectSlot))
                    {
                        Type elementType = args.Args[i].GetTypeX().GetElementType();
                        for (int j = 0; j < hostArray.Length; j++)
                        {
                            args.Args[i].StoreElement(j, DefaultHostUtility.GetValueToStoreInArray(vm, elementType, Utility.GetSlotForObject(vm, hostArray.GetValue(j)), false));
                        }
                    }
                }
                // Methods without a return value answer a null slot.
                return Utility.HasReturnValue(method) ? Utility.GetSlotForObject(vm, result) : Utility.GetSlotForNull(vm.SlotFactory);
            }
            // Reached when no host method matches the name, generic shape and parameter types.
            throw new InterpreterExecutionException("Cannot run generic method " + method.Name);
        }

        /// <summary>
        /// Callers check parameter counts first, since hostParameters is indexed up to
        /// parameters.Length; each type must equal the host-mapped universe type exactly.
        /// </summary>
        internal static bool SameParameterTypes(System.Reflection.MethodInfo hostMethod, ParameterInfo[] parameters)
        {
            System.Reflection.ParameterInfo[] hostParameters = hostMethod.GetParameters();
            for (int i = 0; i < parameters.Length; i++)
            {
                if (hostParameters[i].ParameterType != HostObjectSlot.HostAdapter.GetHostTypeFromLmrType(parameters[i].ParameterType))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
