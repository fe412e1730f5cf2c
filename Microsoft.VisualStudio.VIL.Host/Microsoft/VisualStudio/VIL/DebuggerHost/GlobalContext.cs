/*
 * Holds the process-wide state that the debugger-hosted interpreter shares across evaluations in
 * one debuggee process. That state covers per-AppDomain virtual domains and their assembly
 * resolvers, per-thread culture caches, the side-effect bag with its memory manager, the object
 * layout manager, the special-cased assembly list and the clients of continue notifications.
 * Static helpers turn ICorDebug types, classes and functions into metadata Type and MethodBase
 * objects by resolving module plus token through the AppDomain's assembly resolver. Instance
 * helpers turn debuggee values into interpreter slots by reading references, raw bytes, struct
 * fields or target addresses. The debugger drives it through module, break and continue callbacks.
 * Many virtual members return fixed defaults that derived contexts can override.
 */
namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    using Microsoft.MetadataReader;
    using Microsoft.VisualStudio.VIL.DebuggerHost;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Reflection.Adds;
    using Ilrun;
    using Microsoft.VisualStudio.Debugger.Metadata;
    using Type=Microsoft.VisualStudio.Debugger.Metadata.Type;
    using DebuggerResources = Microsoft.VisualStudio.VIL.DebuggerHost.DebuggerHostResources;
    
    /// <summary>
    /// Implements IDisposable with a finalizer, but managed members are released only on the
    /// explicit Dispose path; the finalizer merely marks the instance disposed.
    /// </summary>
    internal class GlobalContext : IDisposable
    {
        #region Public GlobalContext instance methods

        public bool IsDisposed
        {
            get { return m_fDisposed; }
        }

        public bool HasProcessExited
        {
            get { return m_fProcessExited; }
        }
        
        /// <summary>
        /// Base default reports the debuggee as stopped; virtual so a derived context can report
        /// otherwise.
        /// </summary>
        internal virtual bool IsDebuggeeRunning
        {
            get { return false; }
        }

        /// <summary>
        /// Builds the read-only wrapper lazily under the same lock used by
        /// AddSpecialCasedAssemblyLoadInfo, which nulls the cache so the next read rebuilds it.
        /// </summary>
        public IList<SpecialCasedAssemblyLoadInfo> SpecialCasedAssemblies
        {
            get
            {
                lock (m_lockSpecialCasedAssemblies)
                {
                    if (m_specialCasedAssembliesReadOnlyCache == null)
                    {
                        m_specialCasedAssembliesReadOnlyCache = new ReadOnlyCollection<SpecialCasedAssemblyLoadInfo>(m_specialCasedAssemblies);
                    }
                    return m_specialCasedAssembliesReadOnlyCache;
                }
            }
        }

#region IDisposable Members

        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        public void Dispose()
        {
            // Finalization is suppressed before cleanup runs, so the finalizer cannot also run
            // Dispose(false) on this instance later.
            GC.SuppressFinalize(this);
            Dispose(true);
        }

        /// <summary>
        /// With disposing false (finalizer path) no other objects are touched, since they may
        /// already have been finalized; only the disposed flag is set.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!m_fDisposed)
            {
                if (disposing)
                {

                    if (m_intrinsicMethodsAssemblyFile != null)
                    {
                        m_intrinsicMethodsAssemblyFile.Dispose();
                        m_intrinsicMethodsAssemblyFile = null;
                    }

                    // Resolvers are only visited for AppDomains that GetVirtualAppDomain has
                    // already registered in m_appDomains; domains never looked up have no entry
                    // here.
                    if (m_process != null)
                    {
                        // dispose of the assembly resolvers

                        foreach (CorAppDomain cad in m_appDomains.Keys)
                        {
                            // Resolvers that do not implement IDisposable are skipped by the
                            // as-cast and null check.
                            IDisposable disposableResolver = Plumbing.GetAssemblyResolver(cad) as IDisposable;

                            if (disposableResolver != null)
                            {
                                disposableResolver.Dispose();
                            }
                        }

                    }

                    // The side-effect bag is released last, after the resolvers; it is created in
                    // the constructor and so is never null here.
                    m_sideEffectBag.Dispose();
                }

                // Set on both the disposing and finalizer paths, which makes any later Dispose
                // call a no-op.
                m_fDisposed = true;
            }
        }

#endregion

#region Mark the process as having exited (if applicable)

        /// <summary>
        /// One-way switch: nothing in this class sets the flag back to false.
        /// </summary>
        public void SetProcessExited()
        {
            m_fProcessExited = true;
        }

#endregion

        private readonly SideEffectBag m_sideEffectBag;

        private CorProcess m_process;

        private bool m_fDisposed;

        private bool m_fProcessExited;

        private IVirtualDispatchResolver m_virtualDispatchResolver;

        private Options m_options;

        private ObjectLayoutManager m_olm;

        private IMemoryAllocator m_allocator;

        private ISyntheticLayoutManager m_syntheticLayoutManager;

        private ResourceAssemblyManager m_resourceAssemblyManager;

        private CorDebugExtensions m_corDebugExtensions;

        /// <summary>
        /// Cleared in the constructor and otherwise changed only through the
        /// LastErrorWasVilLimitation setter.
        /// </summary>
        private bool m_bLastErrorWasVilLimitation;

        private MetadataFile m_intrinsicMethodsAssemblyFile;

        /// <summary>
        /// This member variable is used to cache the readonly version of the special cased
        /// assemblies.  However, care must be taken to destroy this when it changes so it is
        /// not stale next time it is requested.
        /// </summary>
        private ReadOnlyCollection<SpecialCasedAssemblyLoadInfo> m_specialCasedAssembliesReadOnlyCache;

        #region Support for process-wide thread notifications (such as on debugger continue)

         // need special care to allow unregistering clients by clients out of the callback
        private bool m_fProcessingContinueNotifications;

        /// <summary>
        /// Stays null while no client has been queued; OnDebugTargetContinue drains it and sets it
        /// back to null.
        /// </summary>
        private List<ITargetContinueNotifyClient> m_pendingAddNotifyClients;

#endregion

#endregion

#region Public GlobalContext static methods

        // throws NotImplementedException if the element type of the value is not supported
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static Type GetTypeXForCorType(CorType type)
        {
            // Cast to the concrete resolver because GetBuiltInType and GetSystemAssembly are
            // called on it below; a resolver of another type makes the cast throw.
            AssemblyResolver resolver = (AssemblyResolver)Plumbing.GetAssemblyResolver(type.AppDomain);
            // Copied into a list so the cases below can index the parameters directly, e.g. [0]
            // for an element type.
            List<CorType> typeParameters = new List<CorType>();
            foreach (CorType typeParameter in type.TypeParameters)
            {
                typeParameters.Add(typeParameter);
            }

            switch (type.Type)
            {
                #region Built-in types

                // Built-in types
                case CorElementType.Void:
                case CorElementType.Boolean:
                case CorElementType.Char:
                case CorElementType.I1:
                case CorElementType.U1:
                case CorElementType.I2:
                case CorElementType.U2:
                case CorElementType.I4:
                case CorElementType.U4:
                case CorElementType.I8:
                case CorElementType.U8:
                case CorElementType.R4:
                case CorElementType.R8:
                case CorElementType.String:
                case CorElementType.I:
                case CorElementType.U:
                case CorElementType.Object:
                    {
                        // Each primitive, string and object element type maps straight to the
                        // resolver's built-in type, with no module lookup.
                        return resolver.GetBuiltInType(type.Type);
                    }

                #endregion

                #region ByRef, Pointer, and Array types
                // ByRef, Pointer, and Array types
                case CorElementType.ByRef:
                    {
                        // For ByRef, Ptr and arrays, ICorDebug supplies the referent or element
                        // type as the single type parameter.
                        return typeParameters[0].LmrType.MakeByRefType();
                    }
                 case CorElementType.Ptr:
                    {
                        return typeParameters[0].LmrType.MakePointerType();
                    }
                case CorElementType.SZArray:
                    {
                        return typeParameters[0].LmrType.MakeArrayType();
                    }
                case CorElementType.Array:
                    {
                        // Multi-dimensional arrays keep their rank; an int[,] comes back as Int32
                        // made into an array of rank 2.
                        return typeParameters[0].LmrType.MakeArrayType(type.Rank);
                    }
                #endregion

                #region Classes, value types
                // Classes, value types
                case CorElementType.ValueType:
                case CorElementType.Class:
                    {
                        CorClass corClass = type.Class;

                        CorModule cormod = corClass.Module;

                        Module module = resolver.ResolveModule(cormod);

                        Token typeToken = new Token(corClass.Token);

                        Type[] typeArgs = new Type[typeParameters.Count];
                        for(int i=0; i<typeArgs.Length; i++)
                        {
                            typeArgs[i] = typeParameters[i].LmrType;
                        }

                        // Special-case for System.Array
                        if (resolver.GetSystemAssembly().ManifestModule.Equals(module) &&
                            module.ResolveType((int)typeToken).FullName.Equals("System.Array"))
                        {
                            // When the class resolves to System.Array from the system assembly's
                            // manifest module and a type parameter is present, it is returned as a
                            // one-dimensional array of that parameter instead of the Array class
                            // itself.
                            if (typeParameters != null && typeParameters.Count > 0)
                            {
                                return typeParameters[0].LmrType.MakeArrayType();
                            }
                        }

                        // Resolves the open definition by token; for List<int>, typeArgs holds
                        // Int32 and the result is the closed List<Int32>.
                        Type typeX = module.ResolveType((int)typeToken);
                        if (typeArgs.Length > 0)
                        {
                            typeX = typeX.MakeGenericType(typeArgs);
                        }
                        return typeX;
                    }
                #endregion

                #region Function Pointer

                // Function Pointer
                case CorElementType.FnPtr:
                    {
                        // Parameter 0 is the return type and the rest are argument types: for
                        // [Int32, String, Boolean] it yields a pointer returning Int32 and taking
                        // (String, Boolean).
                        Type returnType = typeParameters[0].LmrType;
                        List<Type> paramTypes = new List<Type>();
                        for (int i = 1; i < typeParameters.Count; i++)
                        {
                            paramTypes.Add(typeParameters[i].LmrType);
                        }
                        return new MetadataOnlyFunctionPointerType(returnType, paramTypes);
                    }

                #endregion

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Returns the type definition by token with no generic instantiation, so a generic class
        /// yields its open definition.
        /// </summary>
        public static Type GetTypeForCorClass(CorClass cls)
        {
            CorModule cormod = cls.Module;

            Module module = Plumbing.GetAssemblyResolver(cls.Module.Assembly.AppDomain).ResolveModule(cormod);

            Token typeToken = new Token(cls.Token);

            return module.ResolveType((int)typeToken);
        }

        public static MethodBase GetMethodXForCorFunction(CorFunction function, ICorDebugType[] genericMethodArgs)
        {
            CorModule cormod = function.Module;
            CorAppDomain cad = cormod.Assembly.AppDomain;

            // A null argument array is handled the same as an empty one: the method is resolved
            // without instantiation.
            Type[] methodTypeArgs = (genericMethodArgs != null) ?
                new Type[genericMethodArgs.Length] :
                new Type[0];
            for (int i = 0; i < methodTypeArgs.Length; i++)
            {
                // Each ICorDebugType is wrapped in a CorType bound to the function's AppDomain so
                // its LmrType resolves there.
                methodTypeArgs[i] = new CorType(genericMethodArgs[i], cad).LmrType;
            }

            Module module = Plumbing.GetAssemblyResolver(cad).ResolveModule(cormod);
            Token methodToken = new Token(function.Token);

            // If we aren't being passed in any generic method arguments, we're all set
            MethodBase methodX = module.ResolveMethod((int)methodToken);
            if (methodTypeArgs.Length == 0)
            {
                return methodX;
            }

            // In case we *do* have generic method arguments, we (gulp) need to
            // find and separate out the method parameters from the type parameters.
            int cTypeParams = methodX.DeclaringType.GetGenericArguments().Length;
            // The incoming arguments list the declaring type's generic arguments first, then the
            // method's own; with 1 type parameter and 3 arguments, typeArgs gets [0] and
            // methodArgs gets [1] and [2]. There must be at least as many arguments as the
            // declaring type has generic parameters, or the array size below is negative.
            Type[] typeArgs = new Type[cTypeParams];
            Type[] methodArgs = new Type[methodTypeArgs.Length - cTypeParams];

            for (int i = 0; i < typeArgs.Length; i++)
            {
                typeArgs[i] = methodTypeArgs[i];
            }
            for (int i = 0; i < methodArgs.Length; i++)
            {
                methodArgs[i] = methodTypeArgs[i+typeArgs.Length];
            }

            // Resolved again with the split arguments so the result is the instantiated method on
            // the instantiated type.
            return module.ResolveMethod(function.Token, typeArgs, methodArgs);
        }
#endregion

#region Public GlobalContext methods

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "GetSlotForCorValue")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Microsoft.VisualStudio.VIL.DebuggerHost.ICDSanityChecker.AssertRealICD(DebuggerHost.ICorValue,System.String)")]
        public Slot GetSlotForCorValue(ICorValue value)
        {
            // The AppDomain is needed only to pick the slot factory for a null reference.
            CorAppDomain cad = value.AppDomain;

            // A zero address means the value has no debuggee memory location to load from, so it
            // is converted from the ICorDebug value itself.
            if (value.Address == 0)
            {
                // If we can tell the value is a reference, then we know its class
                // must be a reference already.

                if (ICorValueUtility.IsReference(value))
                {
                    ICorReferenceValue reference = value.CastToReferenceValue();
                    if (reference.IsNull)
                    {
                        // A null reference becomes the null slot of this AppDomain's virtual
                        // domain, creating that domain on first use.
                        return Utility.GetSlotForNull(GetVirtualAppDomain(cad).SlotFactory);
                    }
                    else
                    {
                        ICorValue inner = reference.Dereference();
                        // Non-null references are followed and the target converted recursively,
                        // so a reference to a reference unwraps fully.
                        return GetSlotForCorValue(inner);
                    }
                }

                //
                // As a last resort, we can try extracting the bytes of the resultant value if it's
                // a generic value -- this will not work on classes because it might actually
                // be a reference, not an embedded class value
                //
                {
                    Type type = value.LmrType;

                    if (type.IsPrimitive)
                    {
                        // Primitive values are rebuilt from their raw bytes, interpreted according
                        // to the metadata type.
                        byte[] data = value.CastToGenericValue().GetValueAsByteArray();
                        return Utility.GetPrimitiveSlotFromBytes(Plumbing.GetSlotFactory(type), type, data);
                    }
                    else if (type.IsEnum)
                    {
                        byte[] data = value.CastToGenericValue().GetValueAsByteArray();
                        Type underlying = Utility.GetUnderlyingEnumType(type);
                        // Enum bytes are decoded as the underlying integral type first, then
                        // wrapped in an enum slot of the enum type.
                        return Utility.GetSlotForEnum(Plumbing.GetSlotFactory(type), type, Utility.GetPrimitiveSlotFromBytes(Plumbing.GetSlotFactory(type), underlying, data));
                    }
                    else if (type.IsValueType)
                    {
                        ICorObjectValue objectValue = value.CastToObjectValue();
                        if (objectValue != null)
                        {
                            // Address-less structs are rebuilt field by field by
                            // GetSlotForStructCorValue.
                            return GetSlotForStructCorValue(objectValue, type);
                        }
                        else
                        {
                            throw new AssertedInterpreterExecutionException("Unable to convert ICorDebugValue to slot");
                        }
                    }
                    else
                    {
                        throw new AssertedInterpreterExecutionException("Unable to convert ICorDebugValue to slot");
                    }
                }
            }

            // Any value with an address is read through an address slot, loading the current
            // contents from the target.
            return new TargetAddressSlot(value).LoadIndirect();
        }

        /// <summary>
        /// A struct's slot, its fields (those of its base types too) read from the debuggee's value.
        /// </summary>
        internal Slot GetSlotForStructCorValue(ICorObjectValue objectValue, Type type)
        {
            // Recursively populate a slot that represents the appropriate struct
            Slot structSlot = Plumbing.GetSlotFactory(type).CreateValueType(type);

            // Walks from the struct's own type up through each base type until BaseType returns
            // null.
            while (type != null)
            {
                // DeclaredOnly makes each level return only its own fields, so no field is read
                // twice while walking the chain.
                foreach (FieldInfo fieldInfo in type.GetFields((BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)))
                {
                    ICorValue valueForField = CorValueUtility.GetFieldValue(objectValue, fieldInfo);
                    // Each field value goes back through GetSlotForCorValue, so nested structs,
                    // enums and references are converted recursively.
                    Slot slotValue = GetSlotForCorValue(valueForField);
                    structSlot.SetField(slotValue, fieldInfo);
                }

                type = type.BaseType;
            }

            return structSlot;
        }

        [SuppressMessage("Microsoft.Naming", "CA2204:Literals should be spelled correctly", MessageId = "GetSlotForCorValue")]
        [SuppressMessage("Microsoft.Globalization", "CA1303:Do not pass literals as localized parameters", MessageId = "Microsoft.VisualStudio.VIL.DebuggerHost.ICDSanityChecker.AssertRealICD(DebuggerHost.ICorValue,System.String)")]
        public Slot GetAddressSlotForCorValue(ICorValue value)
        {

            if (value.Address == 0)
            {
                Slot inner = GetSlotForCorValue(value);
                // Address-less values get a placeholder wrapping the converted slot and carrying
                // its type, since no target address exists.
                return new PlaceholderSlot(inner.GetTypeX(), inner, false);
            }

            // if it does refer to a target address, create an address slot
            return new TargetAddressSlot(value);
        }

#endregion

        /// <summary>
        /// Filled lazily by GetVirtualAppDomain; its keys are the domains whose resolvers Dispose
        /// releases.
        /// </summary>
        private Dictionary<CorAppDomain, VirtualAppDomain> m_appDomains = new Dictionary<CorAppDomain, VirtualAppDomain>();

        private LocalContextManager m_lcm = new LocalContextManager();

        /// <summary>
        /// Keyed by the managed thread id of the active thread; emptied by Reset.
        /// </summary>
        private Dictionary<int, Ilrun.CultureCache> m_cultureCaches = new Dictionary<int, Ilrun.CultureCache>();

        /// <summary>
        /// Only appended to, under m_lockSpecialCasedAssemblies; readers receive the read-only
        /// wrapper.
        /// </summary>
        private List<SpecialCasedAssemblyLoadInfo> m_specialCasedAssemblies = new List<SpecialCasedAssemblyLoadInfo>();

        private object m_lockSpecialCasedAssemblies = new object();

        // data structures used for continue notifications
        private Dictionary<ITargetContinueNotifyClient, object> m_notifyClients = new Dictionary<ITargetContinueNotifyClient, object>();

        // during loops, we need to accommodate removals from clients
        private Dictionary<ITargetContinueNotifyClient, object> m_pendingRemoveNotifyClients = new Dictionary<ITargetContinueNotifyClient, object>();

        /// <summary>
        /// Notified once on the next continue and then cleared, unlike m_notifyClients which
        /// persist.
        /// </summary>
        private List<ITargetContinueNotifyClient> m_oneShotNotifyClients = new List<ITargetContinueNotifyClient>();

        /// <summary>
        /// Builds every helper eagerly; the layout manager, resource manager and side-effect bag
        /// receive this instance, which has not finished constructing at that point.
        /// </summary>
        public GlobalContext(CorProcess process, Options options)
        {
            m_fProcessExited = false;
            m_process = process;

            m_options = options;

            m_allocator = new ForwardMemoryAllocator();
            m_syntheticLayoutManager = new SyntheticLayoutManager();

            m_olm = new ObjectLayoutManager(this);

            m_virtualDispatchResolver = new VirtualDispatchResolver2();

            m_resourceAssemblyManager = new DebuggerResourceAssemblyManager(this);
            m_corDebugExtensions = new PrivateCorDebugExtensions();
            m_sideEffectBag = new SideEffectBag(this);

            // Links the process back to this context so process-level code can reach it.
            process.GlobalContext = this;

            m_bLastErrorWasVilLimitation = false;
        }


        /// <summary>
        /// Runs only when Dispose was never called, because Dispose suppresses finalization.
        /// </summary>
        ~GlobalContext()
        {
            Dispose(false);
        }

        public IVirtualDispatchResolver VirtualDispatchResolver
        {
            get { return m_virtualDispatchResolver; }
        }

        public ResourceAssemblyManager ResourceAssemblyManager
        {
            get { return m_resourceAssemblyManager; }
        }

        public CorDebugExtensions CorDebugExtensions
        {
            get { return m_corDebugExtensions; }
            set { m_corDebugExtensions = value; }
        }

        public bool LastErrorWasVilLimitation
        {
            get { return m_bLastErrorWasVilLimitation; }
            set { m_bLastErrorWasVilLimitation = value; }
        }

        internal Options Options
        {
            get
            {
                return m_options;
            }
        }

        /// <summary>
        /// Linear scan of the process's current AppDomains; returns null when no domain has the id.
        /// </summary>
        internal CorAppDomain GetCorAppDomain(int appDomainId)
        {
            foreach (CorAppDomain cad in this.CorProcess.AppDomains)
            {
                if (cad.Id == appDomainId)
                {
                    return cad;
                }
            }

            return null;
        }

        /// <summary>
        /// Lazily creates one VirtualAppDomain per CorAppDomain and reuses it afterwards.
        /// </summary>
        internal VirtualAppDomain GetVirtualAppDomain(CorAppDomain appDomain)
        {
            VirtualAppDomain vad;
            if (!m_appDomains.TryGetValue(appDomain, out vad))
            {
                vad = new VirtualAppDomain(appDomain, this);
                // Registered before Init runs, so a lookup of the same domain made during Init
                // finds this entry instead of creating a second one.
                m_appDomains.Add(appDomain, vad);
                vad.Init();
            }
            return vad;
        }

        internal ICollection<VirtualAppDomain> VirtualAppDomains
        {
            get { return m_appDomains.Values; }
        }

        internal MemoryManager2 MemoryManager
        {
            get
            {
                return m_sideEffectBag.MemoryManager;
            }
        }


        public virtual bool IsMinidumpDebugging
        {
            get
            {
                return false;
            }
        }

        public virtual bool IsNonHeapMinidumpDebugging
        {
            get
            {
                return false;
            }
        }

        internal SideEffectBag SideEffectBag
        {
            get
            {
                return m_sideEffectBag;
            }
        }

        /// <summary>
        /// For minidumps and CLR native compilation the pending side effects are discarded rather
        /// than written, and true is returned in that case.
        /// </summary>
        public bool FlushSideEffects()
        {
            if (!IsMinidumpDebugging &&
                !IsClrNativeCompilation())
            {
                return m_sideEffectBag.Flush();
            }
            else
            {
                DiscardSideEffects();
                return true;
            }
        }

        public void DiscardSideEffects()
        {
            m_sideEffectBag.Empty();
        }

        internal CorProcess CorProcess
        {
            get
            {
                return m_process;
            }
        }

#region Reset/Clear state

        /// <summary>
        /// Drops the memory manager state, the per-thread culture caches and the layout manager;
        /// the replacement layout manager is bound to this context.
        /// </summary>
        public virtual void Reset()
        {
            MemoryManager.Reset();

            m_cultureCaches.Clear();

            m_olm = new ObjectLayoutManager(this);
        }
#endregion

#region Support for notifications

        /// <summary>
        /// The client is notified only once; duplicates are kept and each entry is notified.
        /// </summary>
        internal void NotifyOnNextContinue(ITargetContinueNotifyClient client)
        {
            m_oneShotNotifyClients.Add(client);
        }

        /// <summary>
        /// While a notification pass runs, the persistent client set cannot be changed, so
        /// additions are queued and applied by OnDebugTargetContinue.
        /// </summary>
        internal void NotifyOnAllContinues(ITargetContinueNotifyClient client)
        {
            // process-wide (not AppDomain-specific) notification
            if (m_fProcessingContinueNotifications)
            {
                if (m_pendingAddNotifyClients == null)
                {
                    m_pendingAddNotifyClients = new List<ITargetContinueNotifyClient>();
                }
                m_pendingAddNotifyClients.Add(client);

                // remove any pending removals of this
                m_pendingRemoveNotifyClients.Remove(client);
            }
            else
            {
                // Dictionary.Add throws if the client is already registered.
                m_notifyClients.Add(client, null);
            }

        }

        internal void RemoveFromNotifyList(ITargetContinueNotifyClient client)
        {
            if (m_fProcessingContinueNotifications)
            {
                // Dictionary.Add throws if the same client is queued for removal twice within one
                // pass.
                m_pendingRemoveNotifyClients.Add(client, null);
            }
            else
            {
                m_notifyClients.Remove(client);
            }
        }

        /// <summary>
        /// Example: clients A and B are registered; in A's callback B asks to be removed and C is
        /// added. B is then skipped if not yet reached, C is registered and notified after the
        /// first loop, and B is removed at the end. Clients added by C's callback are handled by
        /// further rounds of the while loop.
        /// </summary>
        internal virtual void OnDebugTargetContinue()
        {
            // -- standard notifications first

            m_fProcessingContinueNotifications = true;

            try
            {
                // notify about the items we know about *before* the break
                foreach (ITargetContinueNotifyClient client in m_notifyClients.Keys)
                {
                    // Clients queued for removal are skipped even if still present in the
                    // dictionary.
                    if (!m_pendingRemoveNotifyClients.ContainsKey(client))
                    {
                        NotifyClientOfContinue(client);
                    }
                }

                // deal with items added *during* this notification; take care of the ones
                // that were requested to be removed during this loop (so we don't notify
                // of something that was added then asked to be removed during the loop)

                while (m_pendingAddNotifyClients != null)
                {
                    // The queue is detached before iterating, so clients added during these
                    // callbacks form a new list for the next round instead of modifying this one.
                    List<ITargetContinueNotifyClient> tmpClients = m_pendingAddNotifyClients;
                    m_pendingAddNotifyClients = null;
                    foreach (ITargetContinueNotifyClient client in tmpClients)
                    {
                        if (!m_pendingRemoveNotifyClients.ContainsKey(client))
                        {
                            // A client queued and then removed in the same pass is never
                            // registered or notified.
                            m_notifyClients.Add(client, null);
                            NotifyClientOfContinue(client);
                        }
                    }
                }

                // apply the removals requested during the notifications
                foreach (ITargetContinueNotifyClient client in m_pendingRemoveNotifyClients.Keys)
                {
                    // Removals are applied only after every callback has run, so the set being
                    // enumerated above is never modified.
                    m_notifyClients.Remove(client);
                }
                m_pendingRemoveNotifyClients.Clear();
            }
            finally
            {
                // The flag is cleared even if a notification throws, so later add and remove calls
                // change the sets directly again.
                m_fProcessingContinueNotifications = false;
            }

            // now do the one-shot ones
            foreach (ITargetContinueNotifyClient client in m_oneShotNotifyClients)
            {
                // One-shot clients run after the flag is cleared, so a persistent registration
                // they make takes effect immediately.
                NotifyClientOfContinue(client);
            }

            // Cleared after the loop, so each one-shot client is called once per registration.
            m_oneShotNotifyClients.Clear();
        }

        /// <summary>
        /// Exceptions are screened by the filter before any unwinding; only the types it accepts
        /// are swallowed here.
        /// </summary>
        private static void NotifyClientOfContinue(ITargetContinueNotifyClient client)
        {
            // don't allow exceptions in these callbacks to take down the interpreter nor ever get to the user legacy code
            try
            {
                client.OnDebugTargetContinue();
            }
            catch (Exception e) when (NotifyClientOfContinue_ExceptionFilter(e))
            {
            }
        }

        // Returns true if the exception should be swallowed. False if not.
        private static bool NotifyClientOfContinue_ExceptionFilter(Exception e)
        {
            // Interpreter exceptions and COM failures are swallowed and the loop goes on with the
            // next client.
            if (e is Ilrun.BaseInterpreterException || e is System.Runtime.InteropServices.COMException)
            {
                return true; // Swallow those unlikely to cause inconsistency
            }
            else
            {
                // Bring down the process since
                //  1. Most likely it already has screwed-up data or was screwed by the call
                //  2. It may be harder to debug (the exception thrown here has no idea about why we got here)
                //  3. We do a lot of maniputlation during onintercept which could cause a deadlock if we throw out of OnIntercept

                // Note: NullReferenceException was choosen since using Environment.FailFast doesn't wake up managed code if CLR shell
                // exit is disabled and the exception filter unwinds the stack.

                try
                {
                    // Looked up by reflection and called only if a FailFast(string, Exception)
                    // overload exists; any failure of this attempt is caught so the throw below
                    // still runs.
                    System.Reflection.MethodInfo environmentFailFastFunc = typeof(Environment).GetMethod("FailFast", new System.Type[] { typeof(string), typeof(Exception) });

                    if (environmentFailFastFunc != null)
                    {
                        environmentFailFastFunc.Invoke(null, new object[] { "Unexpected exception occured within continue notify loop.", e });
                    }
                }
                catch (Exception)
                {
                }

                throw new NullReferenceException();
            }
        }

        /// <summary>
        /// The memory manager is told about the break; continues go through OnDebugTargetContinue
        /// instead.
        /// </summary>
        internal virtual void OnDebugTargetBreak()
        {
            MemoryManager.OnDebugTargetBreak();
        }
#endregion

#region ObjectLayoutManager accessor

        public ObjectLayoutManager ObjectLayoutManager
        {
            get
            {
                return m_olm;
            }
        }

#endregion

#region SpecialCasedAssemblies manipulation

        /// <summary>
        /// A null argument is rejected before the lock is taken; each add invalidates the cached
        /// read-only view.
        /// </summary>
        public void AddSpecialCasedAssemblyLoadInfo(SpecialCasedAssemblyLoadInfo specialCasedAssembly)
        {
            if (specialCasedAssembly == null)
            {
                throw new ArgumentNullException("specialCasedAssembly", "Need non-null parameter");
            }

            lock (m_lockSpecialCasedAssemblies)
            {
                m_specialCasedAssemblies.Add(specialCasedAssembly);
                m_specialCasedAssembliesReadOnlyCache = null;
            }
        }
#endregion

#region Policy hooks into the possible use of Cor state for Metadata.Type objects

        /// <summary>
        /// Base policy resets static state for every type; the parameter is ignored here.
        /// </summary>
        public virtual bool ShouldResetStaticState(Type type)
        {
            return true;
        }
#endregion

#region Common code

        // Adds the appropriate context-specific exception data for failed assembly loads
        public Exception GetExceptionForFailedAssemblyLoad(string assemblyName)
        {
            // The non-heap minidump variant of the message is used when the dump has no heap.
            string message = DebuggerResources.AssemblyResolutionFailureFormat;

            if (IsNonHeapMinidumpDebugging)
            {
                message = DebuggerResources.AssemblyResolutionFailureWithNonHeapMinidumpFormat;
            }

            return GetExceptionForFailedAssemblyOrModuleResolution<AssemblyResolutionFailureException>(
                                                    string.Format(message, assemblyName));
        }

        // Adds the appropriate context-specific exception data for failed WinMD assembly loads
        public Exception GetExceptionForFailedWinMDAssemblyLoad(string typeName)
        {

            string message = DebuggerResources.WinMDAssemblyResolutionFailureFormat;

            if (IsNonHeapMinidumpDebugging)
            {
                message = DebuggerResources.WinMDAssemblyResolutionFailureWithNonHeapMinidumpFormat;
            }

            return GetExceptionForFailedAssemblyOrModuleResolution<AssemblyResolutionFailureException>(
                                                    string.Format(message, typeName));
        }

        // Adds the appropriate context-specific exception data for failed module resolution
        public Exception GetExceptionForFailedModuleResolution(string moduleName)
        {
            string message = DebuggerResources.AssemblyResolutionFailureFormat;

            if (IsNonHeapMinidumpDebugging)
            {
                message = DebuggerResources.AssemblyResolutionFailureWithNonHeapMinidumpFormat;
            }

            return GetExceptionForFailedAssemblyOrModuleResolution<ModuleResolutionFailureException>(
                                                    string.Format(message, moduleName));
        }

        // Implements the logic behind GetExceptionForFailedAssemblyLoad and GetExceptionForFailedModuleLoad
        protected virtual Exception GetExceptionForFailedAssemblyOrModuleResolution<TException>(string message) where TException : Exception, new()
        {
            // Returns null instead of throwing when there is no current local context.
            LocalContext lc = GetLocalContextNoThrow();

            // Don't create VM exceptions if there is no frame
            if (lc != null && lc.VM.CurrentFrame != null)
            {
                // If there is no message, get a generic message for a FileNotFoundException
                message = message ?? new System.IO.FileNotFoundException().Message;

                // Otherwise, bring in the intrinsic methods implementation to create a virtual exception
                return lc.VM.GetBuiltInSystemException(
                                                    System.Reflection.Adds.KnownType.System_IO_FileNotFoundException,
                                                    message,
                                                    null);
            }
            else
            {
                // Otherwise, return a stub TException exception
                return new TException();
            }
        }

        // Determines if the provided CorModule is a module of mscorlib.
        public virtual bool IsSystemModule(CorModule cm)
        {
            // Matches by file-name suffix, ignoring case, so a module named with upper-case
            // MSCORLIB.DLL also counts.
            return cm.Name.EndsWith("mscorlib.dll", StringComparison.OrdinalIgnoreCase);
        }

        // Determine whether we are running a native-compiled CLR based process
        public virtual bool IsClrNativeCompilation()
        {
            return false;
        }

        /// <summary>
        /// Base context does not support CLR native compilation modules; IsClrNativeCompilation is
        /// false here.
        /// </summary>
        public virtual byte[] ReadRvaForClrNcModule(CorModule module,
                                                     long rva,
                                                     int countBytes)
        {
            throw new NotImplementedException();
        }

        public virtual IClrNcHostService GetClrNcHostService()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Null means no alternative metadata location, so the module's own metadata is used.
        /// </summary>
        public virtual string GetMetadataLocationForCorModule(CorModule module)
        {
            // default implementation says do the normal thing
            return null;
        }


        // called when a module is loaded into a process
        public void OnModuleLoad(CorModule module)
        {
            // Creates the virtual domain on first use, so a module load can be the first event
            // seen for an AppDomain.
            GetVirtualAppDomain(module.Assembly.AppDomain).AssemblyResolver.OnModuleLoad(module);
        }

        // called when a module is unloaded from a process
        public void OnModuleUnload(CorModule module)
        {
            GetVirtualAppDomain(module.Assembly.AppDomain).AssemblyResolver.OnModuleUnload(module);
        }

        // called when a module goes through a binary change (e.g., updated native code)
        public void OnBinaryLoaded(CorModule module)
        {
            // Unlike the other module callbacks, this goes through the current local context's
            // resolver and so needs a current local context.
            GetLocalContext().Resolver.OnBinaryLoaded(module);
        }


        // Called when a module is changed in some way (such as updates from edit/continue)
        public void OnModuleModified(CorModule module)
        {
            GetVirtualAppDomain(module.Assembly.AppDomain).AssemblyResolver.OnModuleModified(module);
        }

        // after a breakpoint or step, some modules might have been loaded, so
        // look for assemblies we didn't process during module load, namely managed
        // modules which get class loaded.
        public void ProcessPendingModules()
        {
            // Each virtual domain created so far processes its pending modules in turn.
            foreach (VirtualAppDomain vad in m_appDomains.Values)
            {
                vad.AssemblyResolver.ProcessPendingModules();
            }
        }

        /// <summary>
        /// Returns null when no local context is current, while GetLocalContext below uses the
        /// manager's throwing accessor.
        /// </summary>
        public LocalContext GetLocalContextNoThrow()
        {
            return m_lcm.CurrentInstanceNoThrow;
        }

        public LocalContext GetLocalContext()
        {
            return m_lcm.CurrentInstance;
        }

        internal LocalContextManager GetLocalContextManager()
        {
            return m_lcm;
        }

        // Handles what to do with an unhandled InterpreterExecutionException hitting the VIM. The default
        // is to rethrow the exception.
        internal virtual void OnInterpreterExecutionException(VirtualMachine vm, InterpreterExecutionException exception)
        {
            // The base behavior rethrows; overrides may handle the exception instead.
            exception.PreserveStackTrace();

            throw exception;
        }

        public virtual Slot TryExecuteMethod(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            // Returns null when no hook is registered for the method.
            MethodHook hook = Hooks.GetHookForMethod(method);

            if (hook != null)
            {
                return hook.Invoke(vm, method, args);
            }

            return null;
        }

        internal Ilrun.CultureCache CultureCache
        {
            get
            {
                // Each debuggee thread gets its own cache, created on first use and kept until
                // Reset.
                CorThread activeThread = GetLocalContext().ActiveThread;

                if (activeThread != null)
                {
                    int activeThreadId = activeThread.Id;

                    Ilrun.CultureCache cultureCache;
                    if (!m_cultureCaches.TryGetValue(activeThreadId, out cultureCache))
                    {
                        cultureCache = new Ilrun.CultureCache();
                        m_cultureCaches.Add(activeThreadId, cultureCache);
                    }
                    return cultureCache;
                }
                else
                {
                    // Without an active thread, a new cache built from the host's current cultures
                    // is returned on every call and not stored.
                    return new Ilrun.CultureCache(CultureInfo.CurrentCulture, CultureInfo.CurrentUICulture);
                }
            }
        }

        public virtual SourceLocation[] GetSourceLocations(ExceptionStackFrame[] frames)
        {
            // Base implementation has no source information: the result has the same length as
            // frames with every entry left at its default.
            return new SourceLocation[frames.Length];
        }

        public virtual bool WaitForFuncEvalComplete(CorEval eval, EvaluationFlags funcEvalFlags)
        {
            throw new NotImplementedException();
        }

        public virtual void OnAssertFailed(string message)
        {
            throw new InterpreterExecutionException("User assert failed: " + message);
        }

        public virtual HResult GetMetadataForCorModule(CorModule module, out IntPtr ipMetadataImport)
        {
            // Requests the module's IMetadataImport interface by its interface GUID; the raw
            // HRESULT of the call is returned to the caller.
            Guid iidMetaDataImport = TypeExtensions.GetTypeInfo(typeof(IMetadataImport)).GUID;
            return (HResult)module.RawModule.GetMetaDataInterface(ref iidMetaDataImport, out ipMetadataImport);
        }

        internal virtual string GetVirtualExceptionMessageForLmrException(VirtualMachine vm, Exception lmrException)
        {
            return lmrException.Message;
        }

#endregion

#region Deeper LocalContext members

        public MetadataFile GetIntrinsicMethodsAssemblyFile()
        {
            // Loaded on first request and kept until Dispose, which disposes and clears it.
            if (m_intrinsicMethodsAssemblyFile == null)
            {
                m_intrinsicMethodsAssemblyFile = IntrinsicAssemblyLoader.LoadIntrinsicMethodsAssembly();
            }
            return m_intrinsicMethodsAssemblyFile;
        }

        internal IMemoryAllocator SyntheticMemoryAllocator
        {
            get { return m_allocator; }
        }

        internal ISyntheticLayoutManager SyntheticLayoutManager
        {
            get { return m_syntheticLayoutManager; }
        }

        internal virtual bool CanUseFusion
        {
            get { return true; }
        }

        internal virtual bool ShouldCreateRealString
        {
            get { return false; }
        }
        /// <summary>
        /// Tries a value read through the active frame first, then falls back to treating addr as a
        /// heap object.
        /// </summary>
        internal Slot GetValueAtAddress(Type type, ulong addr)
        {
            // A void target has no value to read, so it is rejected before any memory access.
            if (type.Equals(Plumbing.GetAssemblyResolver(type).GetBuiltInType(CorElementType.Void)))
            {
                throw new AssertedInterpreterExecutionException("Cannot dereference a void pointer");
            }

            // Try to uses a Cor API to read the value
            ICorValue valueXAtAddr = CreateValueForTypeAtAddress(type, addr);
            if (valueXAtAddr != null)
            {
                return GetSlotForCorValue(valueXAtAddr);
            }

            CorAppDomain cad = CorDebugUtility.GetAppDomainForType(type);

            // Fallback used when no frame or signature was available.
            Slot addrSlot = m_process.GetSlotForHeapObject(addr, cad);

            // The object found at the address must be of the requested type
            if (!object.ReferenceEquals(addrSlot.GetTypeX(), type))
            {
                // The heap object's exact type must match by reference; any other type, including
                // a derived type, is rejected.
                throw new CorDebugFailureException(unchecked((HResult)0x80131305));
            }

            return addrSlot;
        }

        internal ICorValue CreateValueForTypeAtAddress(Type type, ulong addr)
        {

            // Without an active frame no local memory read is possible, and null tells
            // GetValueAtAddress to use the heap path.
            CorFrame cf = GetLocalContext().GetActiveFrameNoThrow();

            // GetActiveFrameNoThrow() could return null
            if (cf == null)
            {
               return null;
            }

            SignatureHelper sig;

            try
            {
                // The type signature is built in the active function's module; an
                // ArgumentException here means the type cannot be expressed there.
                sig = SignatureHelper.GetTypeSigToken(cf.Function.Module.LmrModule, type);
            }
            catch (ArgumentException)
            {
                // Minidumps, CLR native compilation and contexts without real func eval give up
                // with null instead of running code in the debuggee.
                if (IsMinidumpDebugging || IsClrNativeCompilation() || !ShouldDoRealFuncEval())
                {
                    return null;
                }
                else
                {
                    // Get type of the value by calling Type.GetType
                    return CreateValueForTypeAtAddressUsingRealFuncEval(type, addr);
                }
            }
            catch (Exception)
            {
                throw;
            }

            byte[] signature = sig.GetSignature();

            // Reads the memory at addr in the active frame, interpreted with the built signature.
            return cf.GetLocalMemoryValue(addr, signature);
        }

        internal ICorValue CreateValueForTypeAtAddressUsingRealFuncEval(Type type, ulong addr)
        {
            // cannot do real func eval for minidump debugging
            if (IsMinidumpDebugging || IsClrNativeCompilation())
            {
                // Running code in the debuggee needs a live, non-native process.
                throw new AssertedInterpreterExecutionException("Can't do real func eval when minidump or CLR native debugging");
            }

            // The name of T*, not T, is used because the value is later read through a pointer
            // element pointing at addr.
            string name = type.MakePointerType().AssemblyQualifiedName;
            Type typeType = Plumbing.GetAssemblyResolver(type).GetBuiltInType(CorElementType.Type);
            Type typeString = Plumbing.GetAssemblyResolver(type).GetBuiltInType(CorElementType.String);
            MethodBase getTypeMethod = typeType.GetMethod("GetType", new Type[] { typeString });

            VirtualMachine vm = GetLocalContext().VM;
            // Type.GetType is called in the debuggee with the pointer type's assembly-qualified
            // name as its single argument.
            CallArgs args = new CallArgs(null, new Slot[] { Ilrun.Utility.GetSlotForString(vm.SlotFactory, name) });

            // Perform a real func eval to get the Type object.
            CorValue typeX = RealFuncEval.DoRealFuncEval(getTypeMethod, args);
            try
            {
                Slot typeSlot = GetSlotForCorValue(typeX);
                Type arrayType = Plumbing.GetAssemblyResolver(type).GetBuiltInType(CorElementType.Array);
                Type typeInt32 = Plumbing.GetAssemblyResolver(type).GetBuiltInType(CorElementType.I4);
                MethodBase createInstanceMethod = arrayType.GetMethod("CreateInstance", new Type[] { typeType, typeInt32 });

                // Array.CreateInstance(type, 1) yields a one-element array of T*, providing a
                // writable pointer slot in debuggee memory.
                CallArgs createInstanceArgs = new CallArgs(null, new Slot[] { typeSlot, Ilrun.Utility.GetSlotForInteger(vm.SlotFactory, 1) });
                // Perform a real func eval of System.Array.CreateInstance(Type, Int32)
                // to create a one-element array
                CorValue arrayX = RealFuncEval.DoRealFuncEval(createInstanceMethod, createInstanceArgs);

                try
                {
                    // the interpreter's version of GetElement gives us a temp. Get the real element from
                    // the non-interpreter path so we can modify it.
                    ICorValue element = arrayX.CastToReferenceValue().Dereference().CastToArrayValue().GetElementAtPosition(0);
                    // The element pointer is set to addr, and dereferencing it gives an ICorDebug
                    // value for the T stored there.
                    element.CastToReferenceValue().SetValue((long)addr);
                    return element.CastToReferenceValue().Dereference();
                }
                finally
                {
                    // Both func-eval results are held through handles, released in reverse order
                    // of creation even when a step throws.
                    arrayX.CastToHandleValue().Dispose();
                }
            }
            finally
            {
                typeX.CastToHandleValue().Dispose();
            }

        }

#endregion

#region More derived GlobalContext policy-specific functionality

        /// <summary>
        /// Base policy never runs real func evals, which also makes CreateValueForTypeAtAddress
        /// return null on signature failure.
        /// </summary>
        internal virtual bool ShouldDoRealFuncEval()
        {
            return false;
        }

        internal virtual bool IsEvaluationCanceled()
        {
            return false;
        }

#endregion


        /// <summary>
        /// Resource-assembly resolution for mscorlib that searches the debuggee's AppDomains
        /// through this context's resolvers.
        /// </summary>
        internal class DebuggerResourceAssemblyManager : ResourceAssemblyManager
        {
            private GlobalContext m_context;

            internal DebuggerResourceAssemblyManager(GlobalContext context)
            {
                m_context = context;
            }

            private GlobalContext GlobalContext
            {
                get { return m_context; }
            }

            /// <summary>
            /// Returns the first AppDomain resolver's match; otherwise loads by name through Fusion
            /// using the first AppDomain's resolver and the context's special-cased assemblies.
            /// </summary>
            public override Debugger.Metadata.Assembly ResolveMscorlibResourceAssembly(ITypeUniverse universe, AssemblyName assemblyName)
            {
                // Currently this is not specific to the universe because we don't support dual-universe scenarios and
                // it's easier to check all the loaded assemblies than do a check for universe first.

                CorAppDomain firstAppDomain = null;

                foreach (CorAppDomain cad in m_context.CorProcess.AppDomains)
                {
                    Debugger.Metadata.Assembly result = Plumbing.GetAssemblyResolver(cad).TryResolveAssembly(assemblyName);
                    if (result != null)
                    {
                        return result;
                    }

                    // The first domain is remembered for the fallback load below.
                    if (firstAppDomain == null)
                    {
                        firstAppDomain = cad;
                    }
                }

                // If we don't have it, fall back to the parent culture of a specific culture.
                if (assemblyName.CultureInfo != null &&
                    !assemblyName.CultureInfo.Equals(CultureInfo.InvariantCulture) &&
                    !assemblyName.CultureInfo.IsNeutralCulture)
                {
                    // A specific culture falls back to its parent on a copy, leaving the caller's
                    // name unchanged, e.g. de-DE becomes de; neutral and invariant cultures are
                    // kept as they are.
                    assemblyName = assemblyName.Clone();
                    assemblyName.CultureInfo = assemblyName.CultureInfo.Parent;
                }

                return FusionHelper.LoadAssemblyByName(
                            Plumbing.GetAssemblyResolver(firstAppDomain),
                            assemblyName,
                            false,
                            this.m_context.SpecialCasedAssemblies);
            }
        }
    }
}
