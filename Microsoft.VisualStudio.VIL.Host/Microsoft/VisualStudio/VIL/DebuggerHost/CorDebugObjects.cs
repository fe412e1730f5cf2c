/*
 * Wrappers, in the style of WrapperBase, over the runtime's debugging objects the debugger host
 * walks: the process, its threads and frames, modules, classes, functions, types and function
 * evaluations. Each keeps its raw COM interface and the process (or domain) it belongs to, and
 * turns out-parameter calls into properties. Failing calls that report an HRESULT throw
 * CorDebugFailureException; the Try* members hand the HRESULT back instead.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Reflection.Adds;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;
using CorDebugElementType = Microsoft.VisualStudio.CorDebugInterop.CorElementType;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// The debuggee process. GlobalContext sets itself here when it is created for the process.
    /// </summary>
    internal sealed class CorProcess : WrapperBase
    {
        private readonly ICorDebugProcess m_process;

        internal CorProcess(ICorDebugProcess process)
            : base(process)
        {
            m_process = process;
        }

        internal ICorDebugProcess RawProcess
        {
            get { return m_process; }
        }

        /// <summary>
        /// IsCLRv45OrBetter, GetSlotForHeapObject and the metadata members of CorModule use this
        /// without a null check. It has to be set before any of them runs.
        /// </summary>
        internal GlobalContext GlobalContext { get; set; }

        /// <summary>
        /// Whether the debuggee runs .NET Framework 4.5 or later (4.5 replaces 4.0 in place; its
        /// mscorlib is the first to hold System.Reflection.TypeInfo).
        /// </summary>
        public bool IsCLRv45OrBetter()
        {
            // Only the first domain the enumeration yields is examined, because the body returns
            // on its first pass. When the process has no domains, the loop never runs and the
            // answer is false.
            foreach (CorAppDomain appDomain in AppDomains)
            {
                // The system assembly comes from the assembly resolver of that domain's virtual
                // domain in the global context, so the version check sees the corlib that domain
                // loaded.
                var mscorlib = GlobalContext.GetVirtualAppDomain(appDomain).AssemblyResolver.GetSystemAssembly();
                return mscorlib.GetName().Version.Major > 4 || mscorlib.GetType("System.Reflection.TypeInfo", false) != null;
            }
            return false;
        }

        /// <summary>
        /// Bumped on every write into the debuggee, so values that cached their bytes
        /// (CorGenericValue) know when to read them again.
        /// </summary>
        internal int WriteCount { get; set; }

        /// <summary>
        /// Each read enumerates the domains again and wraps them in new CorAppDomain objects, so
        /// the list is a snapshot taken at that moment. Two reads never share wrapper instances.
        /// </summary>
        public IEnumerable<CorAppDomain> AppDomains
        {
            get
            {
                ICorDebugAppDomainEnum adEnum;
                m_process.EnumerateAppDomains(out adEnum);
                uint count;
                // The count is taken first and all entries are then fetched in one Next call. Only
                // the fetched entries are wrapped, so unfilled trailing slots of the array are
                // never read.
                adEnum.GetCount(out count);
                ICorDebugAppDomain[] domains = new ICorDebugAppDomain[count];
                uint fetched;
                adEnum.Next(count, domains, out fetched);
                List<CorAppDomain> result = new List<CorAppDomain>((int)fetched);
                for (int i = 0; i < fetched; i++)
                {
                    result.Add(new CorAppDomain(domains[i], this));
                }
                return result;
            }
        }

        /// <summary>
        /// The threads are read the same way as AppDomains: count, one Next call, then one new
        /// CorThread per fetched entry, each tied to this process.
        /// </summary>
        public IEnumerable<CorThread> GetThreads()
        {
            ICorDebugThreadEnum threadEnum;
            m_process.EnumerateThreads(out threadEnum);
            uint count;
            threadEnum.GetCount(out count);
            ICorDebugThread[] threads = new ICorDebugThread[count];
            uint fetched;
            threadEnum.Next(count, threads, out fetched);
            List<CorThread> result = new List<CorThread>((int)fetched);
            for (int i = 0; i < fetched; i++)
            {
                result.Add(new CorThread(threads[i], this));
            }
            return result;
        }

        /// <summary>
        /// A failing call and a short read both throw MemoryReadException. A short read that still
        /// reports success throws with E_FAIL. For example, asking for 8 bytes and getting 4 back
        /// throws E_FAIL, while a failing HRESULT is passed on as it is.
        /// </summary>
        public void ReadMemory(ulong address, byte[] buffer)
        {
            IntPtr read;
            HResult hr = (HResult)m_process.ReadMemory(address, (uint)buffer.Length, buffer, out read);
            if (HRUtility.Failed(hr) || (long)read != buffer.Length)
            {
                throw new MemoryReadException(HRUtility.Failed(hr) ? hr : HResult.E_FAIL);
            }
        }

        /// <summary>
        /// WriteCount is incremented after the write call. A cached CorGenericValue compares
        /// against it, so every write, whatever its size, makes those caches read again.
        /// </summary>
        public void WriteMemory(ulong address, byte[] buffer)
        {
            IntPtr written;
            m_process.WriteMemory(address, (uint)buffer.Length, buffer, out written);
            WriteCount++;
        }

        /// <summary>
        /// The object that starts at address, as a slot of the interpreter.
        /// </summary>
        public Slot GetSlotForHeapObject(ulong address, CorAppDomain appDomain)
        {
            ICorDebugObjectValue value;
            // The raw process must also implement ICorDebugProcess5. The cast of the COM object
            // throws InvalidCastException when it doesn't.
            HResult hr = (HResult)((ICorDebugProcess5)m_process).GetObject(address, out value);
            if (HRUtility.Failed(hr))
            {
                throw new CorDebugFailureException(hr);
            }
            // The raw object is wrapped together with the caller's domain. The global context then
            // turns that wrapper into an interpreter slot, so the domain chosen here is the one
            // the slot is tied to.
            return GlobalContext.GetSlotForCorValue(new CorValue(value, appDomain));
        }
    }

    /// <summary>
    /// Reading debuggee memory failed; HResult tells why (CORDBG_E_READVIRTUAL_FAILURE when the
    /// range is not in the process or the dump).
    /// </summary>
    [Serializable]
    internal class MemoryReadException : CorDebugFailureException
    {
        /// <summary>
        /// This adds no data to its base class. As a separate type, a catch block can single out
        /// failed memory reads from other CorDebugFailureException cases.
        /// </summary>
        internal MemoryReadException(HResult hr)
            : base(hr)
        {
        }
    }

    internal sealed class CorThread : WrapperBase
    {
        private readonly ICorDebugThread m_thread;
        private readonly CorProcess m_process;

        internal CorThread(ICorDebugThread thread, CorProcess process)
            : base(thread)
        {
            m_thread = thread;
            m_process = process;
        }

        internal ICorDebugThread RawThread
        {
            get { return m_thread; }
        }

        public CorProcess Process
        {
            get { return m_process; }
        }

        public int Id
        {
            get
            {
                uint id;
                m_thread.GetID(out id);
                return (int)id;
            }
        }

        /// <summary>
        /// This is the throwing counterpart of TryGetAppDomain. Each read makes a new COM call and
        /// builds a new wrapper bound to this thread's process.
        /// </summary>
        public CorAppDomain AppDomain
        {
            get
            {
                ICorDebugAppDomain ad;
                HResult hr = (HResult)m_thread.GetAppDomain(out ad);
                if (HRUtility.Failed(hr))
                {
                    throw new CorDebugFailureException(hr);
                }
                return new CorAppDomain(ad, m_process);
            }
        }

        /// <summary>
        /// Null when the thread is in no app domain yet (or any more).
        /// </summary>
        public CorAppDomain TryGetAppDomain()
        {
            ICorDebugAppDomain ad;
            HResult hr = (HResult)m_thread.GetAppDomain(out ad);
            // The result is null both for a failing HRESULT and for a success that hands back no
            // domain.
            return (HRUtility.Failed(hr) || ad == null) ? null : new CorAppDomain(ad, m_process);
        }

        /// <summary>
        /// The System.Threading.Thread object of this thread; null when the runtime has made none.
        /// </summary>
        public CorValue ThreadVariable
        {
            get
            {
                ICorDebugValue value;
                HResult hr = (HResult)m_thread.GetObject(out value);
                if (HRUtility.Failed(hr) || value == null)
                {
                    return null;
                }
                // The value is bound to the thread's current domain through the AppDomain
                // property. That property makes a second COM call, and it throws if that call
                // fails.
                return new CorValue(value, AppDomain);
            }
        }

        /// <summary>
        /// The exception being thrown on this thread, or null.
        /// </summary>
        public CorValue CurrentException
        {
            get
            {
                ICorDebugValue value;
                // The returned HRESULT is not looked at. Only the out value decides: null gives
                // null, and anything else is wrapped with the thread's current domain.
                m_thread.GetCurrentException(out value);
                return value == null ? null : new CorValue(value, AppDomain);
            }
        }

        /// <summary>
        /// The eval belongs to this thread. Its Call/New methods only queue the work, and the work
        /// runs on this thread when the debuggee is let go.
        /// </summary>
        public CorEval CreateEval()
        {
            ICorDebugEval eval;
            m_thread.CreateEval(out eval);
            return new CorEval(eval, this);
        }
    }

    internal sealed class CorFrame : WrapperBase
    {
        private readonly ICorDebugFrame m_frame;
        private readonly CorProcess m_process;

        internal CorFrame(ICorDebugFrame frame, CorProcess process)
            : base(frame)
        {
            m_frame = frame;
            m_process = process;
        }

        internal ICorDebugFrame RawFrame
        {
            get { return m_frame; }
        }

        /// <summary>
        /// A new CorFunction is built on every read. It is null when the runtime hands back no
        /// function for this frame.
        /// </summary>
        public CorFunction Function
        {
            get
            {
                ICorDebugFunction function;
                m_frame.GetFunction(out function);
                return function == null ? null : new CorFunction(function, m_process);
            }
        }

        /// <summary>
        /// The domain is found through three chained COM lookups (function, module, assembly). It
        /// assumes Function is not null; a frame with no function makes this throw.
        /// </summary>
        public CorAppDomain AppDomain
        {
            get { return Function.Module.Assembly.AppDomain; }
        }

        public ICorValue GetArgument(int index)
        {
            ICorDebugValue value;
            // The cast to ICorDebugILFrame means only IL frames can give arguments. Any other
            // frame kind throws InvalidCastException before the call is made.
            HResult hr = (HResult)((ICorDebugILFrame)m_frame).GetArgument((uint)index, out value);
            if (HRUtility.Failed(hr))
            {
                throw new CorDebugFailureException(hr);
            }
            return new CorValue(value, AppDomain);
        }

        /// <summary>
        /// The local's value; null when the debuggee has none to give (no such local, or not live here).
        /// </summary>
        public ICorValue TryGetLocalVariable(int index)
        {
            ICorDebugValue value;
            HResult hr = (HResult)((ICorDebugILFrame)m_frame).GetLocalVariable((uint)index, out value);
            // Every failing HRESULT, whatever its cause, becomes null, as does a success that
            // yields no value. The caller cannot tell these cases apart from the result.
            return HRUtility.Failed(hr) || value == null ? null : new CorValue(value, AppDomain);
        }

        /// <summary>
        /// The value of the type the signature names, read from the debuggee at address.
        /// </summary>
        public ICorValue GetLocalMemoryValue(ulong address, byte[] signature)
        {
            // This needs a native frame. The signature bytes and their length are passed together
            // so the debuggee can read a value of that type at the address.
            ICorDebugValue value;
            ((ICorDebugNativeFrame)m_frame).GetLocalMemoryValue(address, (uint)signature.Length, signature, out value);
            return value == null ? null : new CorValue(value, AppDomain);
        }

        /// <summary>
        /// The class's type arguments followed by the method's.
        /// </summary>
        public CorType[] TypeParameters
        {
            // This is built once per read through FromEnum. For a method with no type parameters,
            // in a class with none, it returns an empty array.
            get
            {
                ICorDebugTypeEnum typeEnum;
                ((ICorDebugILFrame2)m_frame).EnumerateTypeParameters(out typeEnum);
                return CorType.FromEnum(typeEnum, AppDomain);
            }
        }
    }

    internal sealed class CorFunction : WrapperBase
    {
        private readonly ICorDebugFunction m_function;
        private readonly CorProcess m_process;

        internal CorFunction(ICorDebugFunction function, CorProcess process)
            : base(function)
        {
            m_function = function;
            m_process = process;
        }

        internal ICorDebugFunction RawFunction
        {
            get { return m_function; }
        }

        /// <summary>
        /// The token the interface gives as a uint is cast to int. It can be compared with metadata
        /// tokens such as FieldInfo.MetadataToken.
        /// </summary>
        public int Token
        {
            get
            {
                uint token;
                m_function.GetToken(out token);
                return (int)token;
            }
        }

        /// <summary>
        /// A new CorModule is made on each read, bound to the process this function was created
        /// with.
        /// </summary>
        public CorModule Module
        {
            get
            {
                ICorDebugModule module;
                m_function.GetModule(out module);
                return new CorModule(module, m_process);
            }
        }

        /// <summary>
        /// The jitted code, or null while the method has not been compiled.
        /// </summary>
        public CorCode NativeCode
        {
            // Null both for a failing HRESULT and for a success that hands back no code object.
            get
            {
                ICorDebugCode code;
                HResult hr = (HResult)m_function.GetNativeCode(out code);
                return (HRUtility.Failed(hr) || code == null) ? null : new CorCode(code);
            }
        }

        /// <summary>
        /// The Edit-and-Continue version of the method's body.
        /// </summary>
        public int CurrentVersion
        {
            get
            {
                uint version;
                m_function.GetCurrentVersionNumber(out version);
                return (int)version;
            }
        }

        /// <summary>
        /// The interpreter's method is looked up through GlobalContext on every read, with null as
        /// the second argument. Nothing is cached here.
        /// </summary>
        public MethodBase LmrMethod
        {
            get { return GlobalContext.GetMethodXForCorFunction(this, null); }
        }
    }

    internal sealed class CorModule : WrapperBase
    {
        private readonly ICorDebugModule m_module;
        private readonly CorProcess m_process;

        internal CorModule(ICorDebugModule module, CorProcess process)
            : base(module)
        {
            m_module = module;
            m_process = process;
        }

        public ICorDebugModule RawModule
        {
            get { return m_module; }
        }

        public CorProcess Process
        {
            get { return m_process; }
        }

        /// <summary>
        /// For example, a module named "a.dll" reports a length of 6, and the string keeps the
        /// first 5 characters. A reported length of 0 gives the empty string.
        /// </summary>
        public string Name
        {
            get
            {
                char[] name = new char[300];
                uint[] len = new uint[1];
                m_module.GetName((uint)name.Length, len, name);
                // The count includes the terminating null character.
                return len[0] == 0 ? string.Empty : new string(name, 0, (int)len[0] - 1);
            }
        }

        public CorAssembly Assembly
        {
            get
            {
                ICorDebugAssembly assembly;
                HResult hr = (HResult)m_module.GetAssembly(out assembly);
                if (HRUtility.Failed(hr))
                {
                    throw new CorDebugFailureException(hr);
                }
                return new CorAssembly(assembly, m_process);
            }
        }

        public ulong BaseAddress
        {
            get
            {
                ulong address;
                m_module.GetBaseAddress(out address);
                return address;
            }
        }

        public int Size
        {
            get
            {
                uint size;
                m_module.GetSize(out size);
                return (int)size;
            }
        }

        /// <summary>
        /// The interface reports a BOOL as an int, and any nonzero value counts as true.
        /// </summary>
        public bool IsDynamic
        {
            get
            {
                int dynamic;
                m_module.IsDynamic(out dynamic);
                return dynamic != 0;
            }
        }

        /// <summary>
        /// Read the same way as IsDynamic: a nonzero int from the interface means true.
        /// </summary>
        public bool IsInMemory
        {
            get
            {
                int inMemory;
                m_module.IsInMemory(out inMemory);
                return inMemory != 0;
            }
        }

        /// <summary>
        /// The module is resolved by the assembly resolver of the domain that owns this module's
        /// assembly, so it takes two COM calls before the lookup.
        /// </summary>
        public Module LmrModule
        {
            get { return Plumbing.GetAssemblyResolver(Assembly.AppDomain).ResolveModule(this); }
        }

        /// <summary>
        /// The module's metadata import, as the global context fetches it.
        /// </summary>
        public Microsoft.MetadataReader.IMetadataImport GetMetadataImport()
        {
            // The global context hands back a raw interface pointer. It is turned into a
            // runtime-callable wrapper, and the reference that came with the pointer is released
            // in finally. The wrapper holds its own reference, so the result stays usable after
            // the release.
            IntPtr ipImport;
            HResult hr = m_process.GlobalContext.GetMetadataForCorModule(this, out ipImport);
            if (HRUtility.Failed(hr))
            {
                throw new CorDebugFailureException(hr);
            }
            try
            {
                return (Microsoft.MetadataReader.IMetadataImport)Marshal.GetObjectForIUnknown(ipImport);
            }
            finally
            {
                Marshal.Release(ipImport);
            }
        }

        /// <summary>
        /// This uses the same fetch as GetMetadataImport but only tests the result. The pointer is
        /// released whenever it is non-zero, even after a failing HRESULT, so asking never keeps a
        /// reference. True needs both a success and a non-zero pointer.
        /// </summary>
        public bool HasMetadata
        {
            get
            {
                IntPtr ipImport;
                HResult hr = m_process.GlobalContext.GetMetadataForCorModule(this, out ipImport);
                if (ipImport != IntPtr.Zero)
                {
                    Marshal.Release(ipImport);
                }
                return !HRUtility.Failed(hr) && ipImport != IntPtr.Zero;
            }
        }

        /// <summary>
        /// Failing lookups throw CorDebugFailureException. The class is bound to the domain of this
        /// module's assembly, which costs two more COM calls per lookup.
        /// </summary>
        public CorClass GetClassFromToken(int token)
        {
            ICorDebugClass cls;
            HResult hr = (HResult)m_module.GetClassFromToken((uint)token, out cls);
            if (HRUtility.Failed(hr))
            {
                throw new CorDebugFailureException(hr);
            }
            return new CorClass(cls, Assembly.AppDomain);
        }

        /// <summary>
        /// The method token is passed as a uint, and whatever function the module returns is
        /// wrapped together with this module's process.
        /// </summary>
        public CorFunction GetFunctionFromToken(int token)
        {
            ICorDebugFunction function;
            m_module.GetFunctionFromToken((uint)token, out function);
            return new CorFunction(function, m_process);
        }
    }

    internal sealed class CorClass : WrapperBase
    {
        /// <summary>
        /// This field is internal so CorEval can pass the raw class to
        /// NewParameterizedObjectNoConstructor and CreateValue without going through a property.
        /// </summary>
        internal readonly ICorDebugClass m_class;
        private readonly CorAppDomain m_appDomain;

        internal CorClass(ICorDebugClass cls, CorAppDomain appDomain)
            : base(cls)
        {
            m_class = cls;
            m_appDomain = appDomain;
        }

        public CorAppDomain AppDomain
        {
            get { return m_appDomain; }
        }

        public int Token
        {
            get
            {
                uint token;
                m_class.GetToken(out token);
                return (int)token;
            }
        }

        public CorModule Module
        {
            get
            {
                ICorDebugModule module;
                m_class.GetModule(out module);
                return new CorModule(module, m_appDomain.Process);
            }
        }

        /// <summary>
        /// The element type is converted by a plain enum cast between the interpreter's
        /// CorElementType and the interop one, which needs their numeric values to match. A null
        /// typeArguments becomes an empty array in ToRaw.
        /// </summary>
        public CorType GetParameterizedType(CorElementType elementType, CorType[] typeArguments)
        {
            ICorDebugType[] rawArgs = CorType.ToRaw(typeArguments);
            ICorDebugType type;
            ((ICorDebugClass2)m_class).GetParameterizedType((CorDebugElementType)elementType, (uint)rawArgs.Length, rawArgs, out type);
            return new CorType(type, m_appDomain);
        }
    }

    internal sealed class CorType : WrapperBase
    {
        private readonly ICorDebugType m_type;
        private readonly CorAppDomain m_appDomain;
        /// <summary>
        /// Caches LmrType. It is filled on the first read and never cleared.
        /// </summary>
        private Type m_lmrType;

        internal CorType(ICorDebugType type, CorAppDomain appDomain)
            : base(type)
        {
            m_type = type;
            m_appDomain = appDomain;
        }

        internal ICorDebugType RawType
        {
            get { return m_type; }
        }

        public CorAppDomain AppDomain
        {
            get { return m_appDomain; }
        }

        /// <summary>
        /// The interop element type is cast back to the interpreter's CorElementType. This is the
        /// reverse of the cast in GetParameterizedType.
        /// </summary>
        public CorElementType Type
        {
            get
            {
                CorDebugElementType type;
                m_type.GetType(out type);
                return (CorElementType)type;
            }
        }

        /// <summary>
        /// The class of a class or value type; null for the other kinds.
        /// </summary>
        public CorClass Class
        {
            get
            {
                ICorDebugClass cls;
                HResult hr = (HResult)m_type.GetClass(out cls);
                return (HRUtility.Failed(hr) || cls == null) ? null : new CorClass(cls, m_appDomain);
            }
        }

        /// <summary>
        /// Generic arguments of a class, the element type of an array, pointer or by-ref, or the
        /// return and parameter types of a function pointer.
        /// </summary>
        public IEnumerable<CorType> TypeParameters
        {
            get
            {
                ICorDebugTypeEnum typeEnum;
                m_type.EnumerateTypeParameters(out typeEnum);
                return FromEnum(typeEnum, m_appDomain);
            }
        }

        public int Rank
        {
            get
            {
                uint rank;
                m_type.GetRank(out rank);
                return (int)rank;
            }
        }

        /// <summary>
        /// The first read asks GlobalContext and keeps the answer, and later reads return the same
        /// object. If the context returns null, the next read asks again.
        /// </summary>
        public Type LmrType
        {
            get
            {
                if (m_lmrType == null)
                {
                    m_lmrType = GlobalContext.GetTypeXForCorType(this);
                }
                return m_lmrType;
            }
        }

        /// <summary>
        /// The array (of the given rank), pointer or by-ref type over this type.
        /// </summary>
        public CorType GetArrayOrPointerType(int rank, CorElementType elementType)
        {
            // The domain's raw interface must support ICorDebugAppDomain2. The result is a new
            // CorType in the same domain as this one.
            ICorDebugType type;
            ((ICorDebugAppDomain2)m_appDomain.ICorDebugAppDomain).GetArrayOrPointerType((CorDebugElementType)elementType, (uint)rank, m_type, out type);
            return new CorType(type, m_appDomain);
        }

        /// <summary>
        /// The field is looked up by its metadata token. A null frame is passed through as a null
        /// raw frame. The HRESULT comes back unchanged so the caller chooses how to react, and
        /// value is null on failure or when no value is returned.
        /// </summary>
        public HResult TryGetStaticFieldValue(FieldInfo field, CorFrame frame, out CorValue value)
        {
            ICorDebugValue rawValue;
            HResult hr = (HResult)m_type.GetStaticFieldValue((uint)field.MetadataToken, frame == null ? null : frame.RawFrame, out rawValue);
            value = (HRUtility.Failed(hr) || rawValue == null) ? null : new CorValue(rawValue, m_appDomain);
            return hr;
        }

        /// <summary>
        /// Next is skipped when the count is zero. The result is sized by how many entries were
        /// actually fetched, so with a count of 2 and 2 fetched the caller gets two CorTypes in the
        /// given domain.
        /// </summary>
        internal static CorType[] FromEnum(ICorDebugTypeEnum typeEnum, CorAppDomain appDomain)
        {
            uint count;
            typeEnum.GetCount(out count);
            ICorDebugType[] types = new ICorDebugType[count];
            uint fetched = 0;
            if (count > 0)
            {
                typeEnum.Next(count, types, out fetched);
            }
            CorType[] result = new CorType[fetched];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new CorType(types[i], appDomain);
            }
            return result;
        }

        /// <summary>
        /// Null input gives an empty array. A null element inside the array throws
        /// NullReferenceException, because its raw field is read.
        /// </summary>
        internal static ICorDebugType[] ToRaw(CorType[] types)
        {
            ICorDebugType[] raw = new ICorDebugType[types == null ? 0 : types.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                raw[i] = types[i].m_type;
            }
            return raw;
        }
    }

    /// <summary>
    /// One function evaluation on a thread. Each call only starts the evaluation: the debuggee
    /// has to run (GlobalContext.WaitForFuncEvalComplete) before Result holds the answer.
    /// </summary>
    internal sealed class CorEval : WrapperBase
    {
        private readonly ICorDebugEval m_eval;
        private readonly CorThread m_thread;

        internal CorEval(ICorDebugEval eval, CorThread thread)
            : base(eval)
        {
            m_eval = eval;
            m_thread = thread;
        }

        public CorThread Thread
        {
            get { return m_thread; }
        }

        internal ICorDebugEval RawEval
        {
            get { return m_eval; }
        }

        /// <summary>
        /// Whether the evaluated code ended by throwing (its result is then the exception).
        /// </summary>
        public bool HasException
        {
            // GetResult may hand back a value pointer even here. It is released at once so this
            // check keeps no reference. Only an exact match with the has-exception code yields
            // true.
            get
            {
                IntPtr ipResult;
                int hr = m_eval.GetResult(out ipResult);
                if (ipResult != IntPtr.Zero)
                {
                    Marshal.Release(ipResult);
                }
                return hr == CORDBG_S_FUNC_EVAL_HAS_EXCEPTION;
            }
        }

        /// <summary>
        /// This is a success-class HRESULT (its severity bit is clear), so Check does not throw on
        /// it. Result also still returns the thrown exception object rather than null.
        /// </summary>
        private const int CORDBG_S_FUNC_EVAL_HAS_EXCEPTION = 0x00131303;

        /// <summary>
        /// Only failure HRESULTs throw. Success codes, including informational ones, pass through
        /// silently.
        /// </summary>
        private static void Check(int hr)
        {
            if (HRUtility.Failed((HResult)hr))
            {
                throw new CorDebugFailureException((HResult)hr);
            }
        }

        public void NewString(string value)
        {
            Check(m_eval.NewString(value));
        }

        /// <summary>
        /// Every dimension gets the same length and the same lower bound. For example, rank 2,
        /// length 3 and lower bound 0 request a 3-by-3 array indexed from zero.
        /// </summary>
        public void NewParameterizedArray(CorType elementType, int rank, int length, int lowerBound)
        {
            uint[] dims = new uint[rank];
            uint[] lowBounds = new uint[rank];
            for (int i = 0; i < rank; i++)
            {
                dims[i] = (uint)length;
                lowBounds[i] = (uint)lowerBound;
            }
            Check(((ICorDebugEval2)m_eval).NewParameterizedArray(elementType.RawType, (uint)rank, dims, lowBounds));
        }

        /// <summary>
        /// The object is allocated without running any constructor. Null typeArguments are sent as
        /// an empty list.
        /// </summary>
        public void NewParameterizedObjectNoConstructor(CorClass cls, CorType[] typeArguments)
        {
            ICorDebugType[] rawArgs = CorType.ToRaw(typeArguments);
            Check(((ICorDebugEval2)m_eval).NewParameterizedObjectNoConstructor(cls.m_class, (uint)rawArgs.Length, rawArgs));
        }

        public void CallParameterizedFunction(CorFunction function, CorType[] typeArguments, CorValue[] arguments)
        {
            CallOrCreate(function, typeArguments, arguments, false);
        }

        /// <summary>
        /// Allocates an object of the constructor's class and runs the constructor on it.
        /// </summary>
        public void NewParameterizedObject(CorFunction constructor, CorType[] typeArguments, CorValue[] arguments)
        {
            CallOrCreate(constructor, typeArguments, arguments, true);
        }

        /// <summary>
        /// Each argument becomes a COM interface pointer that carries its own reference. The
        /// finally block releases every non-zero entry, whether the call succeeds, fails, or a
        /// conversion throws partway through; entries not converted yet are still zero and are
        /// skipped.
        /// </summary>
        private void CallOrCreate(CorFunction function, CorType[] typeArguments, CorValue[] arguments, bool fNewObject)
        {
            ICorDebugType[] rawTypeArgs = CorType.ToRaw(typeArguments);
            IntPtr[] args = new IntPtr[arguments == null ? 0 : arguments.Length];
            try
            {
                for (int i = 0; i < args.Length; i++)
                {
                    args[i] = Marshal.GetComInterfaceForObject(arguments[i].ICorDebugValue, typeof(ICorDebugValue));
                }
                // The eval must support ICorDebugEval2. The same argument array serves both the
                // call path and the new-object path, chosen by fNewObject.
                ICorDebugEval2 eval2 = (ICorDebugEval2)m_eval;
                Check(fNewObject
                    ? eval2.NewParameterizedObject(function.RawFunction, (uint)rawTypeArgs.Length, rawTypeArgs, (uint)args.Length, args)
                    : eval2.CallParameterizedFunction(function.RawFunction, (uint)rawTypeArgs.Length, rawTypeArgs, (uint)args.Length, args));
            }
            finally
            {
                foreach (IntPtr arg in args)
                {
                    if (arg != IntPtr.Zero)
                    {
                        Marshal.Release(arg);
                    }
                }
            }
        }

        /// <summary>
        /// A fresh value of a primitive (or, with cls, a class) type; needs no run of the debuggee.
        /// </summary>
        public CorValue CreateValue(CorElementType elementType, CorClass cls)
        {
            // The value is bound to the thread's current domain. A null cls is passed on as a null
            // raw class.
            ICorDebugValue value;
            Check(m_eval.CreateValue((CorDebugElementType)elementType, cls == null ? null : cls.m_class, out value));
            return new CorValue(value, m_thread.AppDomain);
        }

        /// <summary>
        /// Unlike CreateValue, the value is bound to the type's own domain rather than the thread's
        /// current one.
        /// </summary>
        public CorValue CreateValueForType(CorType type)
        {
            ICorDebugValue value;
            Check(((ICorDebugEval2)m_eval).CreateValueForType(type.RawType, out value));
            return new CorValue(value, type.AppDomain);
        }

        /// <summary>
        /// What the finished evaluation returned or threw; null when it has none.
        /// </summary>
        public CorValue Result
        {
            get
            {
                IntPtr ipResult;
                // A failing HRESULT, or a success with a zero pointer, gives null. Otherwise the
                // pointer is wrapped and its reference released in finally, while the wrapper
                // keeps its own. The value is bound to the thread's current domain.
                HResult hr = (HResult)m_eval.GetResult(out ipResult);
                if (HRUtility.Failed(hr) || ipResult == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    return new CorValue((ICorDebugValue)Marshal.GetObjectForIUnknown(ipResult), m_thread.AppDomain);
                }
                finally
                {
                    Marshal.Release(ipResult);
                }
            }
        }
    }

    /// <summary>
    /// The IL view of a function's code (CorCode.GetCorILCode).
    /// </summary>
    internal sealed class CorILCode : WrapperBase
    {
        /// <summary>
        /// Only the function is stored. The raw IL code object goes to WrapperBase and is not
        /// otherwise kept here.
        /// </summary>
        private readonly CorFunction m_function;

        internal CorILCode(CorFunction function, ICorDebugILCode code)
            : base(code)
        {
            m_function = function;
        }
    }
}
