/*
 * Extends the interpreter's default host so that interpreted code running inside the live Windows
 * process can reach real objects and runtime state. TryExecuteMethod picks out selected calls by
 * declaring type and method name, such as assert failures, thread and app-domain queries, the
 * delegate-mapping helpers, methods on real objects and String internal calls, and passes
 * everything else to the base host. RecordDelegateMapping and GetDelegateMapping share a map from
 * pointer to method, and static field repositories are kept per managed thread; one lock guards
 * both. The Factory property must be assigned before any path that builds host object slots runs.
 */
namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Reflection.Adds;
    using System.Runtime.InteropServices;
    using System.Runtime.Serialization;
    using System.Security.Cryptography;
    using System.Threading;
    using HostObjectSlot;
    using Ilrun;
    using Microsoft.VisualStudio.Debugger.Metadata;

    using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
    using AssemblyName = Microsoft.VisualStudio.Debugger.Metadata.AssemblyName;
    using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
    using MethodInfo = Microsoft.VisualStudio.Debugger.Metadata.MethodInfo;
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

    /// <summary>
    /// Interpreter exception for failures in this host; because the type is marked serializable, it
    /// also has the serialization constructor alongside the usual three.
    /// </summary>
    [Serializable]
    public class PDQInterpreterException : BaseInterpreterException
    {
        public PDQInterpreterException()
            : base() { }

        public PDQInterpreterException(string message)
            : base(message) { }

        public PDQInterpreterException(string message, Exception inner)
            : base(message, inner) { }

        protected PDQInterpreterException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// This extends the DefaultHost with the additional functionality required when running under a Windows process.
    /// </summary>
    internal class InProcHost : DefaultHost
    {
        /// <summary>
        /// Static field repositories keyed by managed thread id, so each thread reads through its
        /// own; entries are created on demand and dropped by RemoveStaticFieldRepository, and are
        /// touched only under m_lock.
        /// </summary>
        private Dictionary<int, InProcStaticFieldRepository> m_staticFieldRepos;
        private ITypeUniverse m_universe;

        /// <summary>
        /// Builds slots that wrap live host objects and integers; the constructor does not create
        /// it, so it comes only from the Factory setter.
        /// </summary>
        private HostObjectSlotFactory m_factory;

        /// <summary>
        /// Native profiler export that maps an IL offset from a method's old IL to its new IL, for
        /// the method given by module version id and token; RecordDelegateMapping uses newILOffset
        /// only when the call returns zero.
        /// </summary>
        [DllImport("Microsoft.IntelliTrace.Profiler.1.0.dll", CallingConvention = CallingConvention.StdCall)]
        private static extern int TranslateOldILToNewIL(ref Guid mvid, uint methodToken, uint oldILOffset, ref uint newILOffset);

        /// <summary>
        /// Rethrows an interpreter execution failure as an InvalidOperationException built by the
        /// virtual machine, keeping only the message.
        /// </summary>
        public override void OnInterpreterExecutionException(VirtualMachine vm, InterpreterExecutionException exception)
        {
            var s = exception.Message;
            throw vm.GetBuiltInSystemException(KnownType.InvalidOperationException, s, null);
        }

        /// <summary>
        /// Sends the base host's static field reads and writes to the calling thread's repository.
        /// </summary>
        protected override StaticFieldRepository StaticFieldRepository 
        { 
            get
            {
                return this.InProcStaticFieldRepository;
            }
        }

        public InProcStaticFieldRepository InProcStaticFieldRepository
        {
            get
            {
                // The lookup and the insert share one lock because different threads add to the
                // same dictionary at the same time; the host is set on a new repository before it
                // is stored, because ReadStaticFieldHelper reaches Factory through it.
                var thread = Thread.CurrentThread.ManagedThreadId;
                lock (m_lock)
                {
                    if (m_staticFieldRepos.ContainsKey(thread))
                    {
                        return m_staticFieldRepos[thread];
                    }
                    InProcStaticFieldRepository repo = new InProcStaticFieldRepository();
                    repo.InProcHost = this;
                    m_staticFieldRepos[thread] = repo;
                    return repo;
                }
            }
        }

        /// <summary>
        /// Discards the calling thread's repository, if it has one, so the next access on that
        /// thread starts with a fresh one; a thread with no entry is left as is.
        /// </summary>
        public void RemoveStaticFieldRepository()
        {
            var thread = Thread.CurrentThread.ManagedThreadId;

            lock (m_lock)
            {
                if (m_staticFieldRepos.ContainsKey(thread))
                {
                    m_staticFieldRepos.Remove(thread);
                }
            }
        }

        /// <summary>
        /// Guards both m_staticFieldRepos and _MethodPtrMap.
        /// </summary>
        private object m_lock = new object();

        /// <summary>
        /// Maps a pointer value passed to RecordDelegateMapping to the method token and module
        /// version id found in the calling IL, and GetDelegateMapping reads it back; nothing here
        /// replaces or removes an entry.
        /// </summary>
        private Dictionary<UInt64, MethodDef> _MethodPtrMap = new Dictionary<UInt64, MethodDef>();

        /// <summary>
        /// A method token together with the module version id of the module the token belongs to.
        /// </summary>
        internal class MethodDef
        {
            public int methodToken;
            public Guid mvid;
            public MethodDef() { }
        }

        /// <summary>
        /// The same universe is kept in m_universe for assembly resolution and is given to the
        /// resource assembly manager.
        /// </summary>
        public InProcHost(InProcUniverse typeUniverse)
            : base(typeUniverse)
        {
            m_universe = typeUniverse;
            this.m_staticFieldRepos = new Dictionary<int, InProcStaticFieldRepository>();
            this.ResourceAssemblyManager = new InProcResourceAssemblyManager(typeUniverse);
        }

        internal HostObjectSlotFactory Factory
        {
            get
            {
                return this.m_factory;
            }
            set
            {
                this.m_factory = value;
            }

        }

        /// <summary>
        /// Dispatches on declaring type full name and method name. Branches that return a slot
        /// handle the call here; every other case, including RecordDelegateMapping and unmatched
        /// Thread or AppDomain calls, falls through to the base host at the end.
        /// </summary>
        public override Slot TryExecuteMethod(VirtualMachine virtualMachine, MethodBase method, CallArgs args)
        {
            // TraceInternal.Fail is not run; it ends interpretation with an
            // InterpreterExecutionException.
            if (method.DeclaringType.FullName.Equals("System.Diagnostics.TraceInternal") && method.Name.Equals("Fail"))
            {
                throw new InterpreterExecutionException("User assert failed");
            }

            if (method.DeclaringType.FullName.Equals("System.Threading.Thread"))
            {
                if (method.Name.Equals("get_CurrentThread"))
                {
                    Type type = method.DeclaringType;

                    // Returns the real thread that is running the interpreter, wrapped with the
                    // interpreted Thread type.
                    return m_factory.GetSlotForObject(Thread.CurrentThread, type);
                }
                else if(method.Name.Equals("GetDomain"))
                {
                    MethodInfo mi = (MethodInfo)method;
                    Type type = mi.ReturnType;

                    // The slot is typed with the method's return type, since the declaring type
                    // here is Thread.
                    return m_factory.GetSlotForObject(Thread.GetDomain(), type);
                }
                else if (method.Name.Equals("Sleep"))
                {
                    // Sleep returns at once without waiting and yields the null slot.
                    return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                }
            }
            else if (method.DeclaringType.FullName.Equals("Microsoft.HistoricalDebuggerHost.ProgrammableDataQueryHelper") && method.Name.Equals("GetDelegateMapping"))
            {
                
                // Argument 0 is the pointer key; arguments 1 and 2 are by-reference outputs for
                // the token and the module version id.
                UInt64 ptr = args.Args[0].GetAsUInt64();
                MethodDef methodDef;
                bool found;
                lock (m_lock)
                {
                    found = _MethodPtrMap.TryGetValue(ptr, out methodDef);
                }
                if (found)
                {
                    // Argument 2 is a reference, so its element type is the type used to wrap the
                    // Guid.
                    Type type = args.Args[2].GetTypeX().GetElementType();

                    Slot token = m_factory.GetSlotForInteger(methodDef.methodToken);
                    Slot mvid = m_factory.GetSlotForObject(methodDef.mvid, type);
                    args.Args[1].StoreIndirect(token);
                    args.Args[2].StoreIndirect(mvid);
                    // Returns true once both outputs are stored; a pointer that was never recorded
                    // returns false and leaves both outputs untouched.
                    return Utility.GetSlotForBool(
                        virtualMachine.SlotFactory, true);
                }
                else
                {
                    return Utility.GetSlotForBool(
                        virtualMachine.SlotFactory, false);
                }
            }
            else if (method.DeclaringType.FullName.Equals("System.AppDomain") && method.Name.Equals("GetId"))
            {
                // Only an app domain wrapped as a host object is answered here, with its real Id;
                // any other receiver goes to the base host.
                var realObjSlot = args.This as HostObjectSlot;
                if (realObjSlot != null)
                {
                    var ad = realObjSlot.HostObject as AppDomain;

                    return Utility.GetSlotForInteger(virtualMachine.SlotFactory, ad.Id);
                }
            }

            else if (method.DeclaringType.FullName.Equals("Microsoft.HistoricalDebuggerHost.ProgrammableDataQueryHelper") && method.Name.Equals("RecordDelegateMapping"))
            {
                // Inspects the real managed stack of this process, not the interpreted one, to
                // find the method whose IL created the delegate.
                var trace = new StackTrace();
                var frames = trace.GetFrames();

                bool foundQueryInvoker = false;
                byte[] byteCode = null;
                int offset = 0;
                Guid mvid = Guid.Empty;
                int i;
                // If no frame is named __NotifyPointRuntime_RunProgrammableDataQuery, the loop
                // ends with i equal to frames.Length and the check below fails.
                for (i = 0; i < frames.Length; i++)
                {

                    if (frames[i].GetMethod().Name == "__NotifyPointRuntime_RunProgrammableDataQuery")
                    {
                        foundQueryInvoker = true;
                        break;
                    }
                }
                i += 2; // 2 frames up is the member method that called the query invoker

                // For example, with the query invoker at index 3, frame 5 is inspected; if the
                // stack holds only 5 frames, nothing is recorded.
                if (foundQueryInvoker && i < frames.Length)
                {
                    int position = 0;
                    int instrSize = 0;
                    int ldftnOffset = -1;
                    StackFrame frame = frames[i];

                    offset = frame.GetILOffset();
                    byteCode = frame.GetMethod().GetMethodBody().GetILAsByteArray();
                    mvid = frame.GetMethod().Module.ModuleVersionId;
                    uint newOffset = 0;
                    // When the native call returns zero, the translated offset replaces the
                    // frame's offset; otherwise the frame's own offset is kept.
                    if (0 == TranslateOldILToNewIL(ref mvid, (uint)frame.GetMethod().MetadataToken, (uint)offset, ref newOffset))
                    {
                        offset = (int)newOffset;
                    }


                    // Walks the instructions from the start of the body up to the call's offset,
                    // so ldftnOffset ends at the operand of the last ldftn or ldvirtftn before
                    // that call.
                    while (position < offset)
                    {
                        // decode opcode
                        Stuff.ILOpCode opcode = Stuff.DecodeOpcode(byteCode, position, ref instrSize);

                        // if we found an ldftn or a ldvirtftn ...
                        if (opcode == Stuff.ILOpCode.Ldftn || opcode == Stuff.ILOpCode.Ldvirtftn)
                        {
                            // For example, an ldftn whose two-byte opcode sits at position 10
                            // gives ldftnOffset 12, and the token is then read from bytes 12 to
                            // 15.
                            ldftnOffset = position + instrSize;
                        }

                        // advance to next index
                        position += instrSize + Stuff.ArgumentSize(opcode, byteCode, position);
                    }
                    // If no ldftn or ldvirtftn comes before the offset, nothing is recorded.
                    if (ldftnOffset != -1)
                    {
                        UInt64 ptr = args.Args[0].GetAsUInt64();
                        int token = BitConverter.ToInt32(byteCode, ldftnOffset);
                        MethodDef methodDef = new MethodDef();
                        methodDef.methodToken = token;
                        methodDef.mvid = mvid;
                        lock (m_lock)
                        {
                            // The first mapping stored for a pointer is kept, and later ones are
                            // ignored.
                            if (!_MethodPtrMap.ContainsKey(ptr))
                            {
                                _MethodPtrMap.Add(ptr, methodDef);
                            }
                        }
                    }
                }
            }

            else if (args.This is RealObjectSlot)
            {
                // Calls on objects wrapped in a RealObjectSlot go to the special cases in
                // TryExecuteRealObject.
                return TryExecuteRealObject(virtualMachine, method, args);
            }
            
            else if (IsStaticRuntimeMethod(method))
            {
                return TryExecuteStaticRuntimeMethod(virtualMachine, method, args);
            }

            return base.TryExecuteMethod(virtualMachine, method, args);
        }

        /// <summary>
        /// Only the four listed String methods run directly through a DirectExecuteHook; every
        /// other static internal call goes to the base host.
        /// </summary>
        private Slot TryExecuteStaticRuntimeMethod(VirtualMachine virtualMachine, MethodBase method, CallArgs args)
        {
            IObjectMarshaller marshaller = new DefaultMarshaller(virtualMachine);
            if (method.DeclaringType.IsKnownType(KnownType.String))
            {
                switch (method.Name)
                {
                    case "StringToLong":
                    case "StringToInt":
                    case "IntToString":
                    case "LongToString":
                        {
                            var hook = new DirectExecuteHook(marshaller);
                            return hook.Execute(virtualMachine, method, args);
                        }
                }
            }
            return base.TryExecuteMethod(virtualMachine, method, args);
        }

        /// <summary>
        /// True only for static methods whose implementation flags equal InternalCall exactly, so
        /// InternalCall combined with any other flag gives false.
        /// </summary>
        private bool IsStaticRuntimeMethod(MethodBase method)
        {
            if (method.IsStatic)
            {
                MethodImplAttributes pimpl = method.GetMethodImplementationFlags();
                return (pimpl == MethodImplAttributes.InternalCall);
            }

            return false;
        }

        /// <summary>
        /// Handles a few methods on real objects whose runtime type comes from the assembly of
        /// System.Object. CultureInfo.get_TextInfo wraps the real TextInfo in a new RealObjectSlot,
        /// while TextInfo.ToLower and ToUpper and CompareInfo.IsPrefix run directly. Other calls go
        /// to the base host, and a NotImplementedException from any of these becomes a
        /// PDQInterpreterException naming the method and the type.
        /// </summary>
        private Slot TryExecuteRealObject(VirtualMachine virtualMachine, MethodBase method, CallArgs args)
        {
            RealObjectSlot thisSlot = args.This as RealObjectSlot;
            if (thisSlot == null)
            {
                throw new ArgumentException("args.This");
            }

            object thisObj = thisSlot.RealObject;
            // typeName comes from the slot's interpreted type, while the assembly check below uses
            // the real object's runtime type.
            string typeName = thisSlot.GetTypeX().FullName;
            IObjectMarshaller marshaller = new DefaultMarshaller(virtualMachine);

            try
            {
                if (thisObj.GetType().Assembly.Equals(typeof(Object).Assembly))
                {
                    switch (typeName)
                    {
                        case "System.Globalization.CultureInfo":
                            System.Globalization.CultureInfo culture = (System.Globalization.CultureInfo)thisObj;

                            switch (method.Name)
                            {
                                case "get_TextInfo":
                                    return RealObjectSlot.Create(this, culture.TextInfo);
                                default:
                                    break;
                            }
                            break;

                        case"System.Globalization.TextInfo":
                            switch (method.Name)
                            {
                                case "ToLower":
                                case "ToUpper":
                                    var textInfoHook = new DirectExecuteHook(marshaller, true);
                                    return textInfoHook.Execute(virtualMachine, method, args);
                                default:
                                    break;
                            }
                            break;
                        case "System.Globalization.CompareInfo":
                            switch (method.Name)
                            {
                                case "IsPrefix":
                                    var compareHook = new DirectExecuteHook(marshaller, true);
                                    return compareHook.Execute(virtualMachine, method, args);
                                default:
                                    break;
                            }
                            break;

                        default:
                            break;
                    }
                }

                return base.TryExecuteMethod(virtualMachine, method, args);
            }
            catch (NotImplementedException x)
            {
                throw new PDQInterpreterException(string.Format("Unable to execute method {0} on type {1}", method.Name, typeName), x);
            }
        }

        /// <summary>
        /// Resolves through the universe given to the constructor.
        /// </summary>
        internal override Assembly ResolveAssemblyNoThrowOnError(AssemblyName name)
        {
            return ((InProcUniverse)m_universe).ResolveAssembly(name, null, false);
        }

        /// <summary>
        /// Resolves mscorlib resource assemblies through the universe captured at construction; the
        /// universe argument passed to the method is not used.
        /// </summary>
        private class InProcResourceAssemblyManager : ResourceAssemblyManager
        {
            private InProcUniverse m_universe;

            internal InProcResourceAssemblyManager(InProcUniverse universe)
            {
                this.m_universe = universe;
            }

            public override Assembly ResolveMscorlibResourceAssembly(ITypeUniverse universe, AssemblyName assemblyName)
            {
                return this.m_universe.ResolveAssembly(assemblyName, null, false);
            }
        }
    }
}
