/*
 * Connects the interpreter to the process it runs in. DefaultHost decides, call by call, whether a
 * method runs directly in this process or is interpreted. It does this through IsHostExecuted,
 * which caches per assembly whether that assembly is strong-named and loadable here.
 * DefaultSlotFactory wraps host values as the interpreter's slots, and it reads its host back to
 * do so. For that reason the DefaultHost constructor links the two before any slot is made.
 * VirtualDispatchResolver2 picks virtual and interface targets and caches them, and
 * StaticFieldRepository stores static fields and runs each interpreted static constructor once,
 * before the first access. CachedTypeUniverse and KnownTypeMap find framework types by their full
 * names and cache them.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using Microsoft.MetadataReader;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Ilrun
{
    /// <summary>
    /// What the interpreter needs from the world it runs in: the type universe, the slot factory,
    /// and the answers only the host can give.
    /// </summary>
    internal interface IHost
    {
        ITypeUniverse TypeUniverse { get; }

        ISlotFactory SlotFactory { get; }

        bool AreSlotsEqual(Slot s1, Slot s2);

        bool IsEvaluationCanceledOrTimedOut();

        bool IsTransparentProxy(Type type);

        /// <summary>
        /// DefaultHost forwards these three static-field members to its StaticFieldRepository. A
        /// read or write there runs the declaring type's static constructor first.
        /// </summary>
        Slot ReadStaticField(FieldInfo field, VirtualMachine vm);

        void WriteStaticField(FieldInfo field, Slot value, VirtualMachine vm);

        void EnsureStaticCtorRun(Type type, bool fAccessingStaticField, VirtualMachine vm);
    }

    /// <summary>
    /// The shape of a hook that takes the VirtualMachine, the method and the call's arguments, and
    /// gives back the result as a slot.
    /// </summary>
    internal delegate Slot MethodHookDelegate(VirtualMachine vm, MethodBase method, CallArgs args);

    /// <summary>
    /// Turns a slot a caller knows better than the core into a host object; false leaves it to the core.
    /// </summary>
    internal delegate bool CustomSlotMarshaler(Slot slot, out object value);

    /// <summary>
    /// The host shared by every concrete host: it executes the framework's methods directly in
    /// this process (through DirectExecuteHook) and leaves the rest to the interpreter.
    /// </summary>
    internal abstract class DefaultHost : IHost
    {
        private readonly DefaultSlotFactory m_slotFactory;
        private readonly ITypeUniverse m_typeUniverse;
        private readonly IVirtualDispatchResolver m_dispatchResolver;
        /// <summary>
        /// Caches, for each assembly, whether IsHostAssembly accepted it. The check loads the
        /// assembly, so it runs only once per assembly. Every access takes a lock on the
        /// dictionary.
        /// </summary>
        private readonly Dictionary<Assembly, bool> m_hostAssemblies = new Dictionary<Assembly, bool>();

        /// <summary>
        /// Setting fac.Host ties the factory to this host, and the factory uses it for every slot
        /// it makes. A factory passed to two hosts keeps only the host constructed last.
        /// </summary>
        protected DefaultHost(DefaultSlotFactory fac, ITypeUniverse u, IVirtualDispatchResolver vdr, ResourceAssemblyManager ram)
        {
            m_slotFactory = fac;
            m_typeUniverse = u;
            m_dispatchResolver = vdr;
            ResourceAssemblyManager = ram;
            fac.Host = this;
        }

        protected DefaultHost(ITypeUniverse u)
            : this(new DefaultSlotFactory(), u, new VirtualDispatchResolver2(), new ResourceAssemblyManager())
        {
        }

        public ITypeUniverse TypeUniverse
        {
            get { return m_typeUniverse; }
        }

        public ISlotFactory SlotFactory
        {
            get { return m_slotFactory; }
        }

        internal ResourceAssemblyManager ResourceAssemblyManager { get; set; }

        internal IVirtualDispatchResolver VirtualDispatchResolver
        {
            get { return m_dispatchResolver; }
        }

        protected abstract StaticFieldRepository StaticFieldRepository { get; }

        internal StaticFieldRepository StaticFields
        {
            get { return StaticFieldRepository; }
        }

        public void EnsureStaticCtorRun(Type type, bool fAccessingStaticField, VirtualMachine vm)
        {
            StaticFields.EnsureStaticCtorRun(type, fAccessingStaticField, vm);
        }

        /// <summary>
        /// The checks run in this order. The same slot is equal to itself. A null equals only
        /// another null. Two primitives compare their boxed values, and a boxed Equals fails across
        /// types, so int 1 and long 1 are unequal. Host objects are equal when they are the same
        /// object or equal strings. Anything else, such as two distinct interpreted objects, is
        /// unequal.
        /// </summary>
        public virtual bool AreSlotsEqual(Slot s1, Slot s2)
        {
            if (object.ReferenceEquals(s1, s2))
            {
                return true;
            }
            if (s1.IsNull() || s2.IsNull())
            {
                return s1.IsNull() && s2.IsNull();
            }
            PrimitiveValue p1 = SlotDecoder.TryGetAsPrimitive(s1);
            PrimitiveValue p2 = SlotDecoder.TryGetAsPrimitive(s2);
            if (p1 != null && p2 != null)
            {
                return p1.BoxedValue.Equals(p2.BoxedValue);
            }
            object o1, o2;
            if (SlotDecoder.TryGetAsHostObject(s1, out o1) && SlotDecoder.TryGetAsHostObject(s2, out o2))
            {
                return object.ReferenceEquals(o1, o2) || (o1 is string && o1.Equals(o2));
            }
            return false;
        }

        public virtual bool IsEvaluationCanceledOrTimedOut()
        {
            return VirtualMachine.IsCurrentEvaluationTimedOut();
        }

        public virtual bool IsTransparentProxy(Type type)
        {
            return false;
        }

        public Slot ReadStaticField(FieldInfo field, VirtualMachine vm)
        {
            return StaticFieldRepository.ReadStaticField(field, vm);
        }

        public void WriteStaticField(FieldInfo field, Slot value, VirtualMachine vm)
        {
            StaticFieldRepository.WriteStaticField(field, value, vm);
        }

        /// <summary>
        /// Offset in bytes from the start of a string object to its first character.
        /// </summary>
        internal virtual int GetOffsetToStringData()
        {
            // The offset of the runtime this process runs on. Arithmetic.Convert subtracts it from
            // a pinned string's first-char address to get back the object's address.
            return System.Runtime.CompilerServices.RuntimeHelpers.OffsetToStringData;
        }

        internal virtual Assembly ResolveAssemblyNoThrowOnError(AssemblyName name)
        {
            return m_typeUniverse.ResolveAssembly(name, false);
        }

        /// <summary>
        /// Source locations of the frames of an exception's stack trace; a host without symbols has none.
        /// </summary>
        public virtual SourceLocation[] GetSourceLocations(ExceptionStackFrame[] frames)
        {
            // The array holds one null entry for each frame.
            return new SourceLocation[frames.Length];
        }

        /// <summary>
        /// System.Exception's _stackTrace holds the runtime's own frame data, which the interpreter cannot
        /// use: it reads as null (the interpreter keeps its own trace of an exception). Other fields: null,
        /// to be read as usual.
        /// </summary>
        internal Slot SpecialCaseReadOfExceptionStackTraceField(FieldInfo field)
        {
            // Only the field named _stackTrace that is declared on System.Exception is read as a
            // null reference. The null return tells the caller to read the field in the usual way.
            if (field.Name == "_stackTrace" && field.DeclaringType != null && field.DeclaringType.IsKnownType(KnownType.System_Exception))
            {
                return SlotFactory.CreateNullReference(field.FieldType);
            }
            return null;
        }

        /// <summary>
        /// The message of the virtual exception that stands for a failure of the metadata reader.
        /// </summary>
        internal virtual string GetVirtualExceptionMessageForLmrException(VirtualMachine vm, Exception lmrException)
        {
            return lmrException.Message;
        }

        /// <summary>
        /// The frame a method call is interpreted in.
        /// </summary>
        public virtual IVirtualStackFrame CreateStackFrameForMethodCall(VirtualMachine virtualMachine, MethodBase method, IVirtualStackFrame caller)
        {
            // The frame depends only on the VirtualMachine and the method, not on the caller.
            return new BaseFrame(virtualMachine, method);
        }

        /// <summary>
        /// The address of a static field (ldsflda).
        /// </summary>
        public virtual Slot GetStaticFieldAddress(FieldInfo field, VirtualMachine virtualMachine)
        {
            return new StaticFieldAddressSlot(virtualMachine, field);
        }

        /// <summary>
        /// Size in bytes of a value type that is not primitive (sizeof).
        /// </summary>
        public virtual int GetSizeOfComplexType(Type type)
        {
            // The layout is computed from the type's fields each time it is asked for.
            return new DefaultObjectLayout(type).ObjectSize;
        }

        /// <summary>
        /// Whether two slots must be decoded to reflection objects before they can be compared for identity.
        /// </summary>
        public virtual bool IsReflectionObjectDecodingNecessaryForObjectIdentityComparison(Slot s1, Slot s2)
        {
            return true;
        }

        /// <summary>
        /// Whether the program runs natively compiled (.NET Native).
        /// </summary>
        public virtual bool IsClrNativeCompilation()
        {
            return false;
        }

        public virtual IClrNcHostService GetClrNcHostService()
        {
            return null;
        }

        /// <summary>
        /// Called when the interpreter gives up on a method; hosts may record or translate it.
        /// </summary>
        public virtual void OnInterpreterExecutionException(VirtualMachine vm, InterpreterExecutionException exception)
        {
        }

        /// <summary>
        /// Gives the host the chance to run a method itself. Returns null when the interpreter is to
        /// execute it; a method the host ran without a return value answers a null slot.
        /// The framework's methods run directly in this process, unless their "this" is an object the
        /// interpreter built (whose base-class code must see its fields) or a live object of the
        /// in-process host (whose slot keeps the query's writes away from the program). A live delegate
        /// over the program's own types has no IL for Invoke: its method is interpreted on its target.
        /// </summary>
        public virtual Slot TryExecuteMethod(VirtualMachine virtualMachine, MethodBase method, CallArgs args)
        {
            // The method belongs to a program type, so the interpreter runs it. The one exception
            // is Invoke on a live host delegate: its method is interpreted with the delegate's
            // target and the call's arguments.
            if (!IsHostExecuted(method.DeclaringType))
            {
                if (method.Name != "Invoke" || !(args.This is HostObjectSlot.HostObjectSlot live) || !Utility.IsDelegateType(method.DeclaringType))
                {
                    return null;
                }
                return DelegateSlot.Invoke(virtualMachine, live.GetMethodOfDelegate(), live.GetTargetObjectOfDelegate(), args.Args);
            }
            // An instance method of a framework type is interpreted when its "this" is an object
            // the interpreter built or a HostObjectSlot. This holds only when the method has IL;
            // without a body it still goes to the host.
            if (!method.IsStatic && args.This != null && (Utility.IsInterpretedObject(args.This) || args.This is HostObjectSlot.HostObjectSlot))
            {
                if (DefaultHostUtility.GetMethodBodyNoThrow(method) != null)
                {
                    return null;
                }
            }
            // Interpreted delegates must become real host delegates before they can go into host
            // code. This conversion changes args.Args in place.
            ConvertDelegateArguments(virtualMachine, method, args);
            // An interpreted object that the host method cannot take as a parameter forces
            // interpretation. When the method has no IL, the host call is tried anyway.
            if (!CanPassToHost(method, args) && DefaultHostUtility.GetMethodBodyNoThrow(method) != null)
            {
                return null;
            }
            // A generic framework method runs in the host only when every one of its type
            // arguments is a host type. For example, with a program type as T, the method is
            // interpreted.
            if (method.IsGenericMethod)
            {
                foreach (Type typeArgument in method.GetGenericArguments())
                {
                    if (!IsHostExecuted(typeArgument))
                    {
                        return null;
                    }
                }
                return ReflectionSubsystem.InvokeGenericMethod(virtualMachine, method, args);
            }
            // A constructor called on an address: the host builds the value without a "this", and
            // the value is stored through the address. The call returns a null slot, as for void.
            if (method.IsConstructor && args.This != null && args.This.GetTypeX().IsByRef)
            {
                // A value constructed in place: the host builds it, and it is stored at the address.
                Slot value = ProxyMarshaller.Execute(virtualMachine, method, new CallArgs(null, args.Args));
                args.This.StoreIndirect(value);
                return Utility.GetSlotForNull(virtualMachine.SlotFactory);
            }
            Slot result = ProxyMarshaller.Execute(virtualMachine, method, args);
            // A host method that returned nothing still answers a non-null slot, the null slot,
            // because null would mean "interpret it".
            return result ?? Utility.GetSlotForNull(virtualMachine.SlotFactory);
        }

        /// <summary>
        /// Interpreted delegates of the framework's delegate types become host delegates of their type.
        /// </summary>
        internal void ConvertDelegateArguments(VirtualMachine virtualMachine, MethodBase method, CallArgs args)
        {
            // Walks as far as both the arguments and the parameters go, and replaces each
            // interpreted delegate of a framework delegate type with its host delegate.
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < args.Args.Length && i < parameters.Length; i++)
            {
                var delegateSlot = args.Args[i] as DelegateSlot;
                if (delegateSlot != null && IsHostDelegateType(delegateSlot.GetTypeX()))
                {
                    args.Args[i] = delegateSlot.GetHostDelegate(virtualMachine, delegateSlot.GetTypeX());
                }
            }
        }

        /// <summary>
        /// Objects the interpreter built reach host code only as proxies (for object parameters and
        /// those of the host's interfaces); a call that passes them otherwise is interpreted.
        /// </summary>
        internal static bool CanPassToHost(MethodBase method, CallArgs args)
        {
            // These arguments never block a host call: nulls, arrays, host values, and delegates
            // of framework delegate types, which ConvertDelegateArguments has turned into host
            // delegates. Any other interpreted object may only go to a parameter of type object or
            // of a framework interface type.
            ParameterInfo[] parameters = method.GetParameters();
            for (int i = 0; i < args.Args.Length && i < parameters.Length; i++)
            {
                Slot arg = args.Args[i];
                Type parameterType = parameters[i].ParameterType;
                if (arg.IsNull() || arg is ArraySlot || !Utility.IsInterpretedObject(arg)
                    || (arg is DelegateSlot && ((DefaultHost)arg.Host).IsHostDelegateType(arg.GetTypeX())))
                {
                    continue;
                }
                if (!Utility.IsBuiltInType(parameterType, CorElementType.ELEMENT_TYPE_OBJECT)
                    && !(parameterType.IsInterface && ((DefaultHost)arg.Host).IsHostExecuted(parameterType)))
                {
                    return false;
                }
            }
            return true;
        }

        private bool IsHostDelegateType(Type type)
        {
            return Utility.IsDelegateType(type) && IsHostExecuted(type);
        }

        /// <summary>
        /// A type whose code the host has loaded itself (the framework): its methods can run directly.
        /// </summary>
        internal bool IsHostExecuted(Type type)
        {
            // Element types are removed first, so int[], int* and ref int are judged as int.
            if (type == null)
            {
                return false;
            }
            while (type.HasElementType)
            {
                type = type.GetElementType();
            }
            // A generic type counts only if every type argument is a host type too. For example,
            // List<MyType>, with MyType from the program, is not.
            if (type.IsGenericType)
            {
                foreach (Type arg in type.GetGenericArguments())
                {
                    if (!IsHostExecuted(arg))
                    {
                        return false;
                    }
                }
            }
            // An open generic parameter is never host-executed.
            if (type.IsGenericParameter)
            {
                return false;
            }
            Assembly assembly = type.Assembly;
            bool fHost;
            lock (m_hostAssemblies)
            {
                if (!m_hostAssemblies.TryGetValue(assembly, out fHost))
                {
                    fHost = IsHostAssembly(assembly);
                    m_hostAssemblies.Add(assembly, fHost);
                }
            }
            return fHost;
        }

        /// <summary>
        /// Strong-named assemblies this process can load as they are: the framework the host runs on.
        /// </summary>
        private static bool IsHostAssembly(Assembly assembly)
        {
            // An assembly with no public key token is never a host assembly. Otherwise it counts
            // when Assembly.Load by its full name succeeds in this process, which also loads it.
            // Any failure answers false.
            AssemblyName name = assembly.GetName();
            byte[] token = name.GetPublicKeyToken();
            if (token == null || token.Length == 0)
            {
                return false;
            }
            try
            {
                System.Reflection.Assembly.Load(name.FullName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Makes the slots of values the interpreter creates.
    /// </summary>
    internal interface ISlotFactory
    {
        Slot GetSlotForHostObject(object value);

        Slot GetSlotForEnum(Type enumType, Slot value);

        Slot GetSlotForRuntimeMethodHandle(MethodBase method);

        Slot GetSlotForRuntimeTypeHandle(Type type, Type handleType);

        Slot CreateArray(Type elementType, int[] lengths, int[] lowerBounds);

        Slot CreateBox(Slot value);

        Slot CreateNullReference(Type type);

        Slot CreateObject(Type type);

        Slot CreateValueType(Type type);

        Slot CreatePointerSlotFromAddress(Type pointerType, ulong address);

        Slot CreateUntypedAddressSlot(ulong address, CorElementType elementType);
    }

    internal class DefaultSlotFactory : ISlotFactory
    {
        private DefaultHost m_host;

        public DefaultSlotFactory()
        {
        }

        internal DefaultHost Host
        {
            get { return m_host; }
            set { m_host = value; }
        }

        /// <summary>
        /// Primitives and strings become the interpreter's own slots; other objects are wrapped as
        /// real objects when the universe knows their type. Otherwise
        /// UnsupportedInterpreterOperationException.
        /// </summary>
        public virtual Slot GetSlotForHostObject(object value)
        {
            // A null value becomes a null reference of type object.
            if (value == null)
            {
                return CreateNullReference(m_host.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_OBJECT));
            }
            string s = value as string;
            if (s != null)
            {
                return new StringSlot(s, m_host);
            }
            System.Type type = value.GetType();
            PrimitiveType primitiveType = PrimitiveImpl.GetPrimitiveTypeFromSystemType(type.FullName, false);
            // A primitive from the host type: float, double, IntPtr and UIntPtr become
            // PrimitiveSlot. The remaining primitive types, such as int, bool and char, become
            // IntegerSlot.
            if (primitiveType != PrimitiveKind.Null && type.IsPrimitive)
            {
                switch (primitiveType)
                {
                    case PrimitiveType.R4:
                    case PrimitiveType.R8:
                    case PrimitiveType.I:
                    case PrimitiveType.U:
                        return new PrimitiveSlot(new PrimitiveValue(value), m_host);
                    default:
                        return new IntegerSlot(new Integer(value), m_host);
                }
            }
            if (type.IsEnum)
            {
                Type enumType = RealObjectSlot.GetUniverseType(m_host, type);
                // An enum value is first reduced to its underlying type, then wrapped in an
                // EnumSlot of the universe's enum type. For example, a byte-based enum value 3
                // gives byte 3, then an IntegerSlot, then an EnumSlot.
                object underlying = Convert.ChangeType(value, Enum.GetUnderlyingType(type), System.Globalization.CultureInfo.InvariantCulture);
                return GetSlotForEnum(enumType, GetSlotForHostObject(underlying));
            }
            System.Type hostType = value as System.Type;
            if (hostType != null)
            {
                // A System.Type is replaced by the matching type of the metadata universe before
                // it gets a slot.
                return Utility.GetSlotForType(this, RealObjectSlot.GetUniverseType(m_host, hostType));
            }
            return RealObjectSlot.Create(m_host, value);
        }

        public virtual Slot GetSlotForEnum(Type enumType, Slot value)
        {
            return new EnumSlot(value, enumType);
        }

        public virtual Slot GetSlotForRuntimeMethodHandle(MethodBase method)
        {
            // For native compilation, the host's ClrNc service makes the handle slot.
            if (m_host.IsClrNativeCompilation())
            {
                return m_host.GetClrNcHostService().GetSlotForRuntimeMethodHandle(m_host, method);
            }
            return new RuntimeHandleSlot(m_host, method, m_host.TypeUniverse.GetKnownType(KnownType.System_RuntimeMethodHandle));
        }

        public virtual Slot GetSlotForRuntimeTypeHandle(Type type, Type handleType)
        {
            // When no handle type is given, RuntimeTypeHandle is used.
            return new RuntimeHandleSlot(m_host, type, handleType ?? m_host.TypeUniverse.GetKnownType(KnownType.System_RuntimeTypeHandle));
        }

        public virtual Slot CreateArray(Type elementType, int[] lengths, int[] lowerBounds)
        {
            return new ArraySlot(m_host, elementType, lengths, lowerBounds);
        }

        public virtual Slot CreateBox(Slot value)
        {
            return new BoxSlot(value);
        }

        public virtual Slot CreateNullReference(Type type)
        {
            return new NullSlot(m_host, type);
        }

        public virtual Slot CreateObject(Type type)
        {
            // Value types go to CreateValueType, so a derived factory that overrides it also
            // changes CreateObject.
            if (type.IsValueType)
            {
                return CreateValueType(type);
            }
            return new ObjectSlot(type, m_host);
        }

        public virtual Slot CreateValueType(Type type)
        {
            return new ValueTypeSlot(type, m_host);
        }

        public virtual Slot CreatePointerSlotFromAddress(Type pointerType, ulong address)
        {
            return new PointerSlot(pointerType, address, m_host);
        }

        public virtual Slot CreateUntypedAddressSlot(ulong address, CorElementType elementType)
        {
            // An untyped address is held as a void* pointer slot, together with the element type
            // it is read as.
            Type pointerType = m_host.TypeUniverse.GetBuiltInType(CorElementType.ELEMENT_TYPE_VOID).MakePointerType();
            return new UntypedAddressSlot(CreatePointerSlotFromAddress(pointerType, address), elementType);
        }
    }

    /// <summary>
    /// Picks the override a virtual call lands on for the runtime type of its object.
    /// </summary>
    internal interface IVirtualDispatchResolver
    {
        MethodBase ResolveVirtualMethod(Type objectType, MethodBase method);

        MethodInfo ResolveVirtual(Slot obj, MethodInfo method);

        void ClearDispatchCache();
    }

    internal class VirtualDispatchResolver2 : IVirtualDispatchResolver
    {
        private const BindingFlags DeclaredInstance = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Maps each pair of (object type, called method) to the method it resolved to. Every
        /// access takes a lock on the dictionary.
        /// </summary>
        private readonly Dictionary<KeyValuePair<Type, MethodBase>, MethodBase> m_cache = new Dictionary<KeyValuePair<Type, MethodBase>, MethodBase>();

        /// <summary>
        /// The override a virtual call on the object lands on.
        /// </summary>
        public MethodInfo ResolveVirtual(Slot obj, MethodInfo method)
        {
            return (MethodInfo)ResolveVirtualMethod(obj.GetTypeX(), method);
        }

        /// <summary>
        /// Forgets the resolved calls (new metadata may add overrides).
        /// </summary>
        public void ClearDispatchCache()
        {
            lock (m_cache)
            {
                m_cache.Clear();
            }
        }

        /// <summary>
        /// A null object type answers the method itself and is not cached. The resolution runs
        /// outside the lock, so two threads can both compute the same key, and the last one to
        /// store it wins.
        /// </summary>
        public virtual MethodBase ResolveVirtualMethod(Type objectType, MethodBase method)
        {
            if (objectType == null)
            {
                return method;
            }
            var key = new KeyValuePair<Type, MethodBase>(objectType, method);
            MethodBase target;
            lock (m_cache)
            {
                if (m_cache.TryGetValue(key, out target))
                {
                    return target;
                }
            }
            target = ResolveVirtualMethodUncached(objectType, method);
            lock (m_cache)
            {
                m_cache[key] = target;
            }
            return target;
        }

        private MethodBase ResolveVirtualMethodUncached(Type objectType, MethodBase method)
        {
            MethodInfo mi = method as MethodInfo;
            // Constructors and non-virtual methods are not dispatched: they are their own target.
            if (mi == null || !method.IsVirtual || objectType == null)
            {
                return method;
            }
            Type declaringType = method.DeclaringType;
            if (declaringType.IsInterface)
            {
                // the method implementing the interface method, as the object's type overrides it
                MethodBase implementation = ResolveInterfaceMethod(objectType, mi);
                // The implementing method is resolved again as a class virtual, because a type
                // derived from the implementing one may override it.
                return implementation == null ? method : ResolveVirtualMethodUncached(objectType, implementation);
            }
            MethodInfo baseDefinition = mi.GetBaseDefinition();
            MethodInfo genericDefinition = mi.IsGenericMethod ? mi.GetGenericMethodDefinition() : null;
            // Walks from the object's type up toward the method's declaring type. Reaching the
            // declaring type means nothing below it overrides the method. For example, with
            // Base.M, Derived.M overriding it, and the object a MoreDerived that declares no M,
            // the walk finds Derived.M.
            for (Type t = objectType; t != null; t = t.BaseType)
            {
                if (t.Equals(declaringType))
                {
                    return method;
                }
                foreach (MethodInfo candidate in t.GetMethods(DeclaredInstance))
                {
                    if (!candidate.IsVirtual || candidate.Name != method.Name)
                    {
                        continue;
                    }
                    MethodInfo candidateBase = candidate.GetBaseDefinition();
                    // A candidate matches when its base definition is the called method's, or has
                    // the same signature on the same type. A "new virtual" method starts its own
                    // base definition and is therefore skipped.
                    if (candidateBase.Equals(genericDefinition != null ? genericDefinition.GetBaseDefinition() : baseDefinition)
                        || SameSignature(candidateBase, baseDefinition))
                    {
                        if (genericDefinition != null)
                        {
                            // A generic override found this way is a definition, so it is
                            // instantiated with the call's type arguments.
                            return candidate.MakeGenericMethod(mi.GetGenericArguments());
                        }
                        return candidate;
                    }
                }
            }
            return method;
        }

        private static MethodBase ResolveInterfaceMethod(Type objectType, MethodInfo method)
        {
            Type iface = method.DeclaringType;
            MethodInfo lookup = method.IsGenericMethod ? method.GetGenericMethodDefinition() : method;
            Type[] interfaces = iface.IsGenericType ? objectType.GetInterfaces() : null;
            // The object's type does not list the interface exactly, for example
            // IEnumerable<object> called on a type that implements IEnumerable<string>.
            if (interfaces != null && Array.IndexOf(interfaces, iface) < 0)
            {
                // reached through variance: the interface of the same definition that the type implements
                Type variant = Array.Find(interfaces, i => i.IsGenericType && i.GetGenericTypeDefinition().Equals(iface.GetGenericTypeDefinition()) && iface.IsAssignableFrom(i));
                if (variant != null)
                {
                    iface = variant;
                    // The method is looked up again on the variant interface by metadata token,
                    // which is the same for every instantiation of one definition.
                    lookup = Array.Find(variant.GetMethods(DeclaredInstance), m => m.MetadataToken == lookup.MetadataToken);
                }
            }
            for (Type t = objectType; t != null; t = t.BaseType)
            {
                InterfaceMapping map;
                try
                {
                    // GetInterfaceMap throws ArgumentException for a type that does not implement
                    // the interface, and the walk then moves to the base type.
                    map = t.GetInterfaceMap(iface);
                }
                catch (ArgumentException)
                {
                    continue;
                }
                for (int i = 0; i < map.InterfaceMethods.Length; i++)
                {
                    if (map.InterfaceMethods[i].Equals(lookup) && map.TargetMethods[i] != null)
                    {
                        MethodInfo target = map.TargetMethods[i];
                        return method.IsGenericMethod ? target.MakeGenericMethod(method.GetGenericArguments()) : target;
                    }
                }
            }
            // Null tells the caller to keep the interface method as it is.
            return null;
        }

        /// <summary>
        /// Requires the same name, the same declaring type and exactly equal parameter types.
        /// Return types are not compared.
        /// </summary>
        private static bool SameSignature(MethodInfo m1, MethodInfo m2)
        {
            if (m1.Name != m2.Name || !m1.DeclaringType.Equals(m2.DeclaringType))
            {
                return false;
            }
            ParameterInfo[] p1 = m1.GetParameters();
            ParameterInfo[] p2 = m2.GetParameters();
            if (p1.Length != p2.Length)
            {
                return false;
            }
            for (int i = 0; i < p1.Length; i++)
            {
                if (!p1[i].ParameterType.Equals(p2[i].ParameterType))
                {
                    return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// Finds the satellite assemblies holding the framework's string resources.
    /// </summary>
    internal class ResourceAssemblyManager
    {
        public ResourceAssemblyManager()
        {
        }

        /// <summary>
        /// The satellite assembly of mscorlib's resources for a culture.
        /// </summary>
        public virtual Assembly ResolveMscorlibResourceAssembly(ITypeUniverse universe, AssemblyName assemblyName)
        {
            return universe.ResolveAssembly(assemblyName, false);
        }

        /// <summary>
        /// A framework string resource as the host's own framework holds it, or null.
        /// </summary>
        internal virtual string GetMscorlibResourceValue(string key)
        {
            try
            {
                // Reads the string from the resources of this process's own mscorlib. Any failure,
                // including a missing resource set, answers null.
                var manager = new System.Resources.ResourceManager("mscorlib", typeof(object).Assembly);
                return manager.GetString(key);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Static fields of the interpreted types, and the state of their static constructors.
    /// </summary>
    internal class StaticFieldRepository
    {
        private readonly Dictionary<FieldInfo, Slot> m_fields = new Dictionary<FieldInfo, Slot>();
        private readonly Dictionary<Type, StaticConstructorState> m_cctorStates = new Dictionary<Type, StaticConstructorState>();

        public StaticFieldRepository()
        {
        }

        private CultureCache m_cultureCache;

        public virtual CultureCache CultureCache
        {
            // Created on the first access and kept after that.
            get { return m_cultureCache ?? (m_cultureCache = new CultureCache()); }
        }

        /// <summary>
        /// Static fields of mscorlib whose value is known without reading them: String.Empty,
        /// IntPtr.Zero and UIntPtr.Zero. Null for any other field.
        /// </summary>
        protected Slot ReadStaticField_SpecialCaseInternalMscorlibFields(FieldInfo field, ISlotFactory factory)
        {
            Type declaringType = field.DeclaringType;
            // Fields of nested types and fields with no declaring type never match.
            if (declaringType == null || declaringType.DeclaringType != null)
            {
                return null;
            }
            switch (declaringType.FullName + "::" + field.Name)
            {
                case "System.String::Empty":
                    return Utility.GetSlotForString(factory, string.Empty);
                case "System.IntPtr::Zero":
                    return Utility.GetSlotForObject(factory, IntPtr.Zero);
                case "System.UIntPtr::Zero":
                    return Utility.GetSlotForObject(factory, UIntPtr.Zero);
            }
            return null;
        }

        /// <summary>
        /// The static constructor runs before the cache is consulted. The first read stores the
        /// slot, so later reads return the same slot until a write replaces it.
        /// </summary>
        public virtual Slot ReadStaticField(FieldInfo field, VirtualMachine virtualMachine)
        {
            EnsureStaticCtorRun(field.DeclaringType, true, virtualMachine);
            Slot value;
            if (!m_fields.TryGetValue(field, out value))
            {
                value = ReadStaticFieldHelper(field, virtualMachine);
                m_fields[field] = value;
            }
            return value;
        }

        public virtual void WriteStaticField(FieldInfo field, Slot value, VirtualMachine virtualMachine)
        {
            EnsureStaticCtorRun(field.DeclaringType, true, virtualMachine);
            // The stored value is marshalled to the field's type first.
            m_fields[field] = virtualMachine.TryAutoMarshal(value, field.FieldType);
        }

        /// <summary>
        /// A static field not yet stored here: a literal, a field of a framework type (read in
        /// the host), or the default value of its type.
        /// </summary>
        protected virtual Slot ReadStaticFieldHelper(FieldInfo field, VirtualMachine virtualMachine)
        {
            if (field.IsLiteral)
            {
                // A literal (const) field is read from its metadata constant.
                return Utility.GetSlotForObject(virtualMachine.SlotFactory, field.GetRawConstantValue());
            }
            DefaultHost host = virtualMachine.Host as DefaultHost;
            // A field of a framework type is read with reflection in this process. A value-type
            // result is boxed when the field's type is a reference type, for example an object
            // field holding an int.
            if (host != null && host.IsHostExecuted(field.DeclaringType))
            {
                System.Reflection.FieldInfo hostField = HostObjectSlot.HostAdapter.GetHostFieldFromLmrField(field);
                object value = hostField.GetValue(null);
                Slot slot = Utility.GetSlotForObject(virtualMachine, value);
                if (!field.FieldType.IsValueType && slot.IsValueType)
                {
                    slot = Utility.Box(virtualMachine, slot);
                }
                return slot;
            }
            return virtualMachine.GetDefaultValueForType2(field.FieldType);
        }

        /// <summary>
        /// Runs the type's static constructor once, before the first access to its statics; a
        /// failed one throws TypeInitializationException on every later access.
        /// </summary>
        public virtual void EnsureStaticCtorRun(Type type, bool fAccessingStaticField, VirtualMachine vm)
        {
            StaticConstructorState state;
            // When a state is already recorded, the constructor is not run again. This includes
            // InProgress, so a read from inside the running constructor returns at once. A failed
            // state throws again: the stored TypeInitializationException, or the stored
            // InterpreterExecutionException.
            if (m_cctorStates.TryGetValue(type, out state))
            {
                if (state.IsFailed)
                {
                    if (state.TypeInitializationException != null)
                    {
                        throw new InterpreterException(state.TypeInitializationException);
                    }
                    throw state.InterpreterExecutionException;
                }
                return;
            }
            DefaultHost host = vm.Host as DefaultHost;
            // Framework types are marked Complete without running anything here.
            if (host != null && host.IsHostExecuted(type))
            {
                m_cctorStates[type] = StaticConstructorState.Complete;
                return;
            }
            ConstructorInfo cctor = null;
            // The loop keeps the last static constructor found. No constructor means there is
            // nothing to run.
            foreach (ConstructorInfo c in type.GetConstructors(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                cctor = c;
            }
            if (cctor == null)
            {
                m_cctorStates[type] = StaticConstructorState.Complete;
                return;
            }
            // InProgress is recorded before the call, which stops a static access inside the
            // constructor from running it again.
            m_cctorStates[type] = StaticConstructorState.InProgress;
            try
            {
                vm.ExecuteMethod(cctor, new CallArgs());
                m_cctorStates[type] = StaticConstructorState.Complete;
            }
            catch (InterpreterException ie)
            {
                // An exception thrown by the interpreted constructor is wrapped in a
                // TypeInitializationException. That wrapper is stored, so every later access
                // throws it too.
                Slot typeInitException = vm.CreateTypeInitializationException(type, ie.ExceptionSlot);
                m_cctorStates[type] = StaticConstructorState.GetFailedState(typeInitException);
                throw new InterpreterException(typeInitException);
            }
            catch (InterpreterExecutionException iee)
            {
                m_cctorStates[type] = StaticConstructorState.GetFailedState(iee);
                throw;
            }
        }

        /// <summary>
        /// Forgets the stored values and the constructor states. Every static constructor then runs
        /// again on its next access.
        /// </summary>
        public virtual void ResetStaticFields()
        {
            m_fields.Clear();
            m_cctorStates.Clear();
        }
    }

    /// <summary>
    /// A type universe that caches the built-in and known types it has looked up.
    /// </summary>
    internal abstract class CachedTypeUniverse : ITypeUniverse
    {
        private readonly Dictionary<CorElementType, Type> m_builtIn = new Dictionary<CorElementType, Type>();
        private readonly Dictionary<KnownType, Type> m_known = new Dictionary<KnownType, Type>();

        public abstract Assembly GetSystemAssembly();

        public abstract Assembly TryGetSystemAssembly();

        public abstract Assembly ResolveAssembly(AssemblyName name, bool throwOnError);

        public virtual Assembly ResolveWinMDAssembly(string typeName)
        {
            throw new NotSupportedException();
        }

        public abstract Module ResolveModule(Assembly containingAssembly, string moduleName);

        /// <summary>
        /// The lookup and the store happen under one lock. GetType with throwOnError true means an
        /// unknown name throws instead of caching null.
        /// </summary>
        public Type GetBuiltInType(CorElementType elementType)
        {
            Type type;
            lock (m_builtIn)
            {
                if (!m_builtIn.TryGetValue(elementType, out type))
                {
                    string name = GetBuiltInTypeName(elementType);
                    type = GetSystemAssembly().GetType(name, true);
                    m_builtIn.Add(elementType, type);
                }
            }
            return type;
        }

        public Type GetKnownType(KnownType knownType)
        {
            Type type = GetKnownTypeNoThrow(knownType);
            if (type == null)
            {
                throw new InterpreterExecutionException("Unknown type " + knownType);
            }
            return type;
        }

        public Type GetKnownTypeNoThrow(KnownType knownType)
        {
            Type type;
            lock (m_known)
            {
                if (m_known.TryGetValue(knownType, out type))
                {
                    return type;
                }
            }
            // The type is resolved outside the lock. A failed lookup is not cached and is tried
            // again on the next call.
            type = TryResolveKnownType(knownType);
            if (type != null)
            {
                lock (m_known)
                {
                    m_known[knownType] = type;
                }
            }
            return type;
        }

        /// <summary>
        /// Looks a known type up by its name in the system assembly and its first neighbours.
        /// </summary>
        protected virtual Type TryResolveKnownType(KnownType knownType)
        {
            string name = KnownTypeMap.GetName(knownType);
            if (name == null)
            {
                return null;
            }
            Type type = GetSystemAssembly().GetType(name, false);
            if (type == null)
            {
                // The system assembly is tried first, then System, System.Core and System.Xml.Linq
                // in order, and the first hit wins.
                foreach (string assemblyName in new[] { "System", "System.Core", "System.Xml.Linq" })
                {
                    Assembly a = ResolveAssembly(new AssemblyName(assemblyName), false);
                    type = a == null ? null : a.GetType(name, false);
                    if (type != null)
                    {
                        break;
                    }
                }
            }
            return type;
        }

        /// <summary>
        /// Forgets the types cached from the modules of an assembly that went away.
        /// </summary>
        protected void RemoveAssemblyFromCache(Assembly assembly)
        {
            // Clears the types of each of the assembly's modules in turn.
            foreach (Module module in assembly.GetModules())
            {
                RemoveModuleFromCache(module);
            }
        }

        /// <summary>
        /// Forgets the types cached from a module (its metadata changed or it went away).
        /// </summary>
        protected virtual void RemoveModuleFromCache(Module module)
        {
            lock (m_builtIn)
            {
                // The keys are copied into a list before removal, because a Dictionary cannot
                // change while it is enumerated.
                foreach (CorElementType key in new List<CorElementType>(m_builtIn.Keys))
                {
                    if (m_builtIn[key].Module == module)
                    {
                        m_builtIn.Remove(key);
                    }
                }
            }
            lock (m_known)
            {
                foreach (KnownType key in new List<KnownType>(m_known.Keys))
                {
                    if (m_known[key].Module == module)
                    {
                        m_known.Remove(key);
                    }
                }
            }
        }

        private static string GetBuiltInTypeName(CorElementType elementType)
        {
            switch (elementType)
            {
                case CorElementType.ELEMENT_TYPE_VOID: return "System.Void";
                case CorElementType.ELEMENT_TYPE_BOOLEAN: return "System.Boolean";
                case CorElementType.ELEMENT_TYPE_CHAR: return "System.Char";
                case CorElementType.ELEMENT_TYPE_I1: return "System.SByte";
                case CorElementType.ELEMENT_TYPE_U1: return "System.Byte";
                case CorElementType.ELEMENT_TYPE_I2: return "System.Int16";
                case CorElementType.ELEMENT_TYPE_U2: return "System.UInt16";
                case CorElementType.ELEMENT_TYPE_I4: return "System.Int32";
                case CorElementType.ELEMENT_TYPE_U4: return "System.UInt32";
                case CorElementType.ELEMENT_TYPE_I8: return "System.Int64";
                case CorElementType.ELEMENT_TYPE_U8: return "System.UInt64";
                case CorElementType.ELEMENT_TYPE_R4: return "System.Single";
                case CorElementType.ELEMENT_TYPE_R8: return "System.Double";
                case CorElementType.ELEMENT_TYPE_STRING: return "System.String";
                case CorElementType.ELEMENT_TYPE_TYPEDBYREF: return "System.TypedReference";
                case CorElementType.ELEMENT_TYPE_I: return "System.IntPtr";
                case CorElementType.ELEMENT_TYPE_U: return "System.UIntPtr";
                // ELEMENT_TYPE_OBJECT and ELEMENT_TYPE_CLASS both resolve to System.Object.
                case CorElementType.ELEMENT_TYPE_OBJECT:
                case CorElementType.ELEMENT_TYPE_CLASS: return "System.Object";
                case CorElementType.ELEMENT_TYPE_VALUETYPE: return "System.ValueType";
                case CorElementType.Type: return "System.Type";
            }
            throw new InterpreterExecutionException("No built-in type for " + elementType);
        }
    }

    /// <summary>
    /// The reflection factory the universes hand to the metadata reader.
    /// </summary>
    internal class CachedReflectionFactory : ReflectionFactory
    {
        public CachedReflectionFactory()
        {
        }
    }

    /// <summary>
    /// Maps the known types to and from their full names.
    /// </summary>
    internal static class KnownTypeMap
    {

        internal static int Count
        {
            // Counts every KnownType value, including those without a System_ name.
            get { return Enum.GetValues(typeof(KnownType)).Length; }
        }

        /// <summary>
        /// The length of the longest known type name.
        /// </summary>
        internal static int MaxNameLength
        {
            get
            {
                // Recomputed on each call from GetName over all values, which skips values without
                // a name.
                int max = 0;
                foreach (KnownType kt in Enum.GetValues(typeof(KnownType)))
                {
                    string name = GetName(kt);
                    if (name != null && name.Length > max)
                    {
                        max = name.Length;
                    }
                }
                return max;
            }
        }

        private static Dictionary<string, KnownType> BuildMap()
        {
            var map = new Dictionary<string, KnownType>();
            foreach (KnownType kt in Enum.GetValues(typeof(KnownType)))
            {
                string name = GetName(kt);
                // When two values share a name, the first one enumerated wins.
                if (name != null && !map.ContainsKey(name))
                {
                    map.Add(name, kt);
                }
            }
            return map;
        }

        private static Dictionary<string, KnownType> s_byName;

        internal static bool TryGetByName(string fullName, out KnownType knownType)
        {
            // The map is built the first time a name is looked up.
            if (s_byName == null)
            {
                s_byName = BuildMap();
            }
            // A null name is looked up as the empty string, because Dictionary throws on a null
            // key.
            return s_byName.TryGetValue(fullName ?? string.Empty, out knownType);
        }

        /// <summary>
        /// The full name of a known type: its System_A_B name with the dots back, generic arity as `n.
        /// </summary>
        internal static string GetName(KnownType knownType)
        {
            string name;
            s_names.TryGetValue(knownType, out name);
            return name;
        }

        private static readonly Dictionary<KnownType, string> s_names = BuildNames();

        /// <summary>
        /// The full name of each known type: its System_A_B name with the dots back, generic arity as `n.
        /// </summary>
        private static Dictionary<KnownType, string> BuildNames()
        {
            var names = new Dictionary<KnownType, string>();
            foreach (string name in Enum.GetNames(typeof(KnownType)))
            {
                // Only members whose name starts with System_ get a full name.
                if (!name.StartsWith("System_", StringComparison.Ordinal))
                {
                    continue;
                }
                var knownType = (KnownType)Enum.Parse(typeof(KnownType), name);
                string[] parts = name.Split('_');
                int last = parts.Length - 1;
                int arity;
                // For example, System_Collections_Generic_List_1 splits into System, Collections,
                // Generic, List and 1. The last part parses as a number and gives
                // "System.Collections.Generic.List`1", while System_Exception gives
                // "System.Exception".
                string fullName = int.TryParse(parts[last], out arity)
                    ? string.Join(".", parts, 0, last) + "`" + arity
                    : string.Join(".", parts);
                // Enum.GetNames also lists aliases of one value, and the first name of a value
                // wins.
                if (!names.ContainsKey(knownType))
                {
                    names.Add(knownType, fullName);
                }
            }
            return names;
        }
    }

    internal static class LmrPlumbing
    {
        internal static ITypeUniverse GetTypeUniverseForType(Type type)
        {
            // Element types are removed first, because arrays, pointers and byrefs have no module
            // of their own.
            while (type.HasElementType)
            {
                type = type.GetElementType();
            }
            return ((MetadataOnlyModule)type.Module).AssemblyResolver;
        }

        internal static ITypeUniverse GetTypeUniverseForModule(Module module)
        {
            return ((MetadataOnlyModule)module).AssemblyResolver;
        }

        internal static ITypeUniverse GetTypeUniverseForAssembly(Assembly assembly)
        {
            return GetTypeUniverseForModule(assembly.ManifestModule);
        }

        internal static ITypeUniverse GetTypeUniverseForMethod(MethodBase method)
        {
            return GetTypeUniverseForType(method.DeclaringType);
        }

        internal static ITypeUniverse GetTypeUniverseForField(FieldInfo field)
        {
            return GetTypeUniverseForType(field.DeclaringType);
        }

        internal static bool IsVector(Type type)
        {
            // Only a single-dimensional zero-based array equals the type from MakeArrayType() of
            // its element. A rank-1 array made with MakeArrayType(1) is a different type and gives
            // false.
            return type.IsArray && type.Equals(type.GetElementType().MakeArrayType());
        }
    }

    internal static class DefaultHostResources
    {
        internal const string Word_At = "at";
        internal const string StackTrace_InFileLineNumber = "in {0}:line {1}";
        internal const string StackTrace_GenericMissingBinary = "   at <unknown module>";
        internal const string StackTrace_SpecificMissingBinary = "   at <module {0}>";
        internal const string ProxyCreationFailed = "The proxy could not be created.";
    }
}
