/*
 * Runs a query type's EntryQuery or ExitQuery method inside the interpreter for the profiler. It
 * turns the live call's this, arguments and return value into slots, and turns the query's object
 * array back into host objects. RunPDQ gets the query assembly's location and hint path from the
 * profiler's GetPDQAssembly export. RunPDQInternal then builds one runner under the shared lock,
 * and Run executes the query on a new VirtualMachine. One InProcUniverse and InProcHost serve
 * every call in the process; they are created on first use and released by StaticDispose. An
 * unexpected exception sets a process-wide flag, and after that every RunPDQ returns null at once.
 */
namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost
{
    using System;
    using System.CodeDom.Compiler;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Reflection;
    using System.Reflection.Adds;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Security.Policy;
    using HostObjectSlot;
    using Ilrun;

    using ConstructorInfo = Microsoft.VisualStudio.Debugger.Metadata.ConstructorInfo;
    using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

    public class NPRunner
    {
        /// <summary>
        /// Signature of the profiler's GetPDQAssembly export. A result of 0 means the two BSTR
        /// outputs were filled; any other result makes RunPDQ return null.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private delegate int NativeGetPDQAssembly(
            int assemblyIndex,
            [MarshalAs(UnmanagedType.BStr)] out string assemblyLocation,
            [MarshalAs(UnmanagedType.BStr)] out string hintPath);

        /// <summary>
        /// GetModuleHandleW only finds a module that is already loaded in the process; it never
        /// loads the profiler itself.
        /// </summary>
        [SuppressUnmanagedCodeSecurity]
        private static class NativeMethods
        {
            [DllImport("kernel32.dll")]
            public static extern IntPtr GetModuleHandleW(
                [In, MarshalAs(UnmanagedType.LPWStr)] string moduleName);

            [DllImport("kernel32.dll", CharSet = CharSet.Ansi, BestFitMapping = false)]
            public static extern IntPtr GetProcAddress(
                IntPtr hModule,
                [In, MarshalAs(UnmanagedType.LPStr)] string procedureName);
        }

        /// <summary>
        /// Guards creation and disposal of the shared universe and host, and serializes every query
        /// run. This matters because each run resets the host's static field repository and
        /// replaces its slot factory.
        /// </summary>
        private static object s_lock = new object();

        /// <summary>
        /// Shared by all runs. Null until the first runner creates them, and null again after
        /// StaticDispose or a failed creation.
        /// </summary>
        private static InProcHost s_host;
        private static InProcUniverse s_universe;
        /// <summary>
        /// Set only by DisablePDQExecution and never cleared, not even by StaticDispose.
        /// </summary>
        private static bool s_isExecutionDisabled;

        private const string ProfilerModuleName = "Microsoft.IntelliTrace.Profiler.1.0.dll";

        private const string ProfilerMethodName = "GetPDQAssembly";

        private const string EntryQueryName = "EntryQuery";
        private const string ExitQueryName = "ExitQuery";
        private const string ExitQuery2Name = "ExitQuery2";
        /// <summary>
        /// The largest int is used as each run's instruction limit for the VirtualMachine.
        /// </summary>
        private readonly int MaxInstrCount = Int32.MaxValue;
        private static readonly string TraceLogEventSource = "TraceLog Profiler";

        /// <summary>
        /// Per-call state: a runner serves a single query, so the lazily found type and method
        /// below are cached for that call only.
        /// </summary>
        private string _assemblyLoc;
        private string _hintPath;
        private bool _isEntryQuery;
        private string _containingType;
        private MethodBase _pdqMethod;
        private Type _pdqType;

        /// <summary>
        /// Drops both the universe and the host. A later runner builds them again unless execution
        /// has been disabled.
        /// </summary>
        public static void StaticDispose()
        {
            lock (s_lock)
            {
                if (s_universe != null)
                {
                    s_universe.Dispose();
                    s_universe = null;
                    s_host = null;
                }
            }
        }

        public static object[] RunPDQ(
            int assemblyIndex,
            string containingType,
            bool isEntryQuery,
            object thisArg,
            object[] args,
            object retVal)
        {
            // Read without taking the lock. Once set, the profiler gets null for every query.
            if (s_isExecutionDisabled)
            {
                return null;
            }

            string assemblyLocation = null;
            string hintPath = null;
            try
            {
                // A non-zero result from the profiler gives null for this call but leaves
                // execution enabled. Only exceptions disable it.
                if (0 != GetAssemblyAndHintPath(assemblyIndex, out hintPath, out assemblyLocation))
                {
                    return null;
                }
                return RunPDQInternal(containingType, isEntryQuery, thisArg, args, retVal, assemblyLocation, hintPath);
            }
            catch (Exception ex)
            {
                DisablePDQExecution(ex);
                return null;
            }
        }

        private static void DisablePDQExecution(Exception ex)
        {
            // Prevent trying query execution over and over again.
            s_isExecutionDisabled = true;
            try
            {
                // The entry is written with the app domain's friendly name, the entry module's
                // name (empty when there is no entry assembly) and the message followed by the
                // stack trace. Event log failures are swallowed, so they never replace the query
                // failure being reported.
                Assembly entryAssembly = Assembly.GetEntryAssembly();
                string msg = ex.Message ?? string.Empty;
                msg = msg + Environment.NewLine + (ex.StackTrace ?? string.Empty);
                EventLog.WriteEntry(
                    TraceLogEventSource,
                    string.Format(
                        CultureInfo.CurrentUICulture,
                        NotifyPointInProcHostResources.ProfilerPDQException,
                        AppDomain.CurrentDomain.FriendlyName,
                        entryAssembly == null ? "" : entryAssembly.ManifestModule.Name,
                        msg));
            }
            catch (InvalidOperationException)
            {
                // The event source could not be used. Just ignore it.
            }
            catch (SecurityException)
            {
                // Not allowed to enumerate the event sources. Just ignore it.
            }
            catch (Win32Exception)
            {
                // An exception from trying to write event logs. May not have permission to write to windows event 
                // logs. Just ignore it.
            }
        }

        internal static object[] RunPDQInternal(
            string containingType, 
            bool isEntryQuery, 
            object thisArg, object[] args, object retVal,
            string hintPath, string assemblyLocation)
        {
            // The runner's whole life runs under s_lock, so queries from different threads run one
            // at a time. The constructor's own lock on s_lock re-enters the monitor this thread
            // already holds.
            lock (s_lock)
            {
                NPRunner runner = new NPRunner(hintPath, assemblyLocation, containingType, isEntryQuery);
                return runner.Run(isEntryQuery, thisArg, args, retVal);
            }
        }

        // The profiler's export is looked up at runtime instead of being bound statically.
        private static int GetAssemblyAndHintPath(int assemblyIndex, out string assemblyLocation, out string hintPath)
        {
            // The handle is zero when the profiler module is not loaded. GetProcAddress then
            // yields zero, GetDelegateForFunctionPointer throws on a zero pointer, and RunPDQ
            // disables execution.
            var dll = NativeMethods.GetModuleHandleW(ProfilerModuleName);
            var proc = NativeMethods.GetProcAddress(dll, ProfilerMethodName);
            var dg = (NativeGetPDQAssembly)Marshal.GetDelegateForFunctionPointer(proc, typeof(NativeGetPDQAssembly));
            return dg.Invoke(assemblyIndex, out assemblyLocation, out hintPath);
        }

        /// <summary>
        /// Made per runner around the shared host and installed as the host's factory, so that it
        /// turns this call's objects into slots. Stays null when the host could not be created.
        /// </summary>
        internal HostObjectSlotFactory SlotFactory { get; set; }

        private NPRunner(string hintPath, string assemblyLocation, string containingType, bool isEntryQuery)
        {
            // Double-checked creation. The outer test skips the lock once the host exists; the
            // inner test stops a second thread from building another universe. A failure disables
            // execution and leaves s_host null.
            if (s_host == null && !s_isExecutionDisabled)
            {
                lock (s_lock)
                {
                    if (s_host == null && !s_isExecutionDisabled)
                    {
                        try
                        {
                            // The universe is rooted at the location of the assembly that defines
                            // object in this process.
                            s_universe = new InProcUniverse(typeof(object).Assembly.Location);
                            s_host = new InProcHost(s_universe);
                        }
                        catch (Exception ex)
                        {
                            DisablePDQExecution(ex);
                        }
                    }
                }
            }

            if (s_host != null)
            {
                this.SlotFactory = new HostObjectSlotFactory(s_host);
                // Each new runner replaces the host's factory. Because runs are serialized under
                // s_lock, a run never sees another run's factory.
                s_host.Factory = this.SlotFactory;
            }
            
            _assemblyLoc = assemblyLocation;
            _hintPath = hintPath;
            _isEntryQuery = isEntryQuery;
            _containingType = containingType;
        }

        /// <summary>
        /// Compiled only into DEBUG builds. An environment variable VSTD_ASSERT_ON_START whose
        /// value contains "pdqhost" fires a failing assert.
        /// </summary>
        [Conditional("DEBUG")]
        private static void MaybeAssertOnStart()
        {
            var vstdAssertOnStart = Environment.GetEnvironmentVariable("VSTD_ASSERT_ON_START");
            if (vstdAssertOnStart != null)
            {
                if (vstdAssertOnStart.Contains("pdqhost"))
                {
                    Debug.Assert(false, "Triggering assert as requested.");
                }
            }
        }

        private object[] Run(bool isEntryQuery, object thisArg, object[] args, object retVal)
        {
            VirtualMachine vm = new VirtualMachine(s_host);
            vm.MaxInstructionCount = MaxInstrCount;

            // Statics that the interpreted query sets start fresh on each run. The repository is
            // removed again at the end of Run.
            s_host.InProcStaticFieldRepository.ResetStaticFields();
            CallArgs callArgs = null;
            Slot returnValueSlot = null;
            bool fail = false;
            try
            {
                // The argument slots are built before the query object exists, so pdqThis is null
                // here. The query instance is set into callArgs.This afterwards.
                if (isEntryQuery)
                {
                    callArgs = this.AcquireSlotsForEntryQuery(vm, null, thisArg, args);
                }
                else
                {
                    // Building the exit arguments already resolves NPMethod, and through it
                    // PDQType, to choose between ExitQuery2 and ExitQuery.
                    callArgs = this.AcquireSlotsForExitQuery(vm, null, thisArg, args, retVal);
                }

                // A missing query type, public instance constructor or query method is reported as
                // a failed query rather than thrown.
                callArgs.This = InstantiateMethod(vm);
                if (callArgs.This == null || NPMethod == null)
                {
                    fail = true;
                }
                else
                {
                    returnValueSlot = vm.ExecuteMethod(NPMethod, callArgs);
                }
            }
            catch (BaseInterpreterException)
            {
                fail = true;
            }

            object[] results = null;
            if (fail)
            {
                // On failure the profiler receives the single marker string "|FAILEDQUERY|"
                // instead of query results.
                results = new object[] { "|FAILEDQUERY|" };
            }
            else if (!returnValueSlot.IsNull())
            {
                // When the query returns a null array, results stays null. Otherwise each element
                // is decoded in turn. o starts as a fresh object and is passed by reference so the
                // decoder can replace it.
                results = new object[returnValueSlot.GetArrayLength()];
                for (int i = 0; i < results.Length; i++)
                {
                    object o = new object();
                    SlotDecoder.TryGetAsHostObject(returnValueSlot.GetElement(i), null, ref o);
                    results[i] = o;
                }
            }

            s_host.RemoveStaticFieldRepository();
            return results;
        }

        /// <summary>
        /// Creates the query object by running, with no arguments, the first constructor that
        /// GetConstructors returns for public instance constructors. Returns null when the type or
        /// a constructor is missing.
        /// </summary>
        private Slot InstantiateMethod(VirtualMachine vm)
        {
            if (PDQType == null)
            {
                return null;
            }

            ConstructorInfo[] ci = 
                PDQType.GetConstructors(Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.Instance |
                                        Microsoft.VisualStudio.Debugger.Metadata.BindingFlags.Public);

            if (ci == null || ci.Length == 0)
            {
                return null;
            }

            return vm.ExecuteMethod(ci[0], new CallArgs());
        }

        /// <summary>
        /// Looked up from the containing type name, assembly location and hint path. A null result
        /// is looked up again on the next access.
        /// </summary>
        private Type PDQType
        {
            get
            {
                if (_pdqType == null)
                {
                    _pdqType = s_universe.TryGetPDQType(_containingType, _assemblyLoc, _hintPath);
                }

                return _pdqType;
            }
        }

        /// <summary>
        /// Entry queries use EntryQuery. Exit queries prefer ExitQuery2 and fall back to ExitQuery,
        /// and that choice decides the argument shape AcquireSlotsForExitQuery builds.
        /// </summary>
        private MethodBase NPMethod
        {
            get
            {
                if (_pdqMethod == null && PDQType != null)
                {
                    if (_isEntryQuery)
                    {
                        _pdqMethod = PDQType.GetMethod(EntryQueryName);
                    }
                    else
                    {
                        _pdqMethod = PDQType.GetMethod(ExitQuery2Name);
                        if (_pdqMethod == null)
                        {
                            _pdqMethod = PDQType.GetMethod(ExitQueryName);
                        }
                    }
                }

                return _pdqMethod;
            }
        }

        private bool IsExitQuery2
        {
            get
            {
                return NPMethod != null && NPMethod.Name == ExitQuery2Name;
            }
        }

        /// <summary>
        /// EntryQuery receives two arguments: the traced call's this and an object array of its
        /// arguments.
        /// </summary>
        private CallArgs AcquireSlotsForEntryQuery(VirtualMachine vm, Slot pdqThis, object thisArg, object[] args)
        {
            Slot[] callArgSlots = this.AcquireSlotsForMethodCall(vm, thisArg, args);
            return new CallArgs(pdqThis, callArgSlots);
        }

        private Slot[] AcquireSlotsForMethodCall(VirtualMachine vm, object thisArg, object[] args)
        {
            // A null argument list becomes an empty object array, so the query always receives an
            // array.
            if (args == null)
            {
                args = new object[]{};
            }

            Type objType = s_host.TypeUniverse.GetBuiltInType(CorElementType.Object);
            // Copy args into array slot of objects and then box any value types.
            Slot argArraySlot = s_host.SlotFactory.CreateArray(objType, new int[] { args.Length }, new int[1]);
            // The array has a single dimension of args.Length with lower bound 0, taken from new
            // int[1].
            for (int i = 0; i < args.Length; i++)
            {
                var argSlot = this.SlotFactory.GetSlotForObject(args[i], objType);
                // A value whose slot is not already a box is boxed, because an object array
                // element must be a reference. For example, an int 5 is stored as a boxed Int32
                // slot.
                if (args[i] != null && args[i].GetType().IsValueType && !argSlot.IsBox)
                {
                    argSlot = Utility.Box(vm, argSlot);
                }

                argArraySlot.StoreElement(i, argSlot);
            }

            Slot thisSlot = this.SlotFactory.GetSlotForObject(thisArg, objType);
            return new Slot[] { thisSlot, argArraySlot };
        }

        /// <summary>
        /// ExitQuery2 receives the return value first, then this and the argument array: (ret,
        /// this, object[] args). The older ExitQuery receives only the return value.
        /// </summary>
        private CallArgs AcquireSlotsForExitQuery(VirtualMachine vm, Slot pdqThis, object thisArg, object[] args, object retVal)
        {
            Type objType = s_host.TypeUniverse.GetBuiltInType(CorElementType.Object);
            Slot retSlot = this.SlotFactory.GetSlotForObject(retVal, objType);
            if (IsExitQuery2)
            {
                Slot[] callArgSlots = this.AcquireSlotsForMethodCall(vm, thisArg, args);
                Slot[] allSlots = new Slot[callArgSlots.Length + 1];
                allSlots[0] = retSlot;
                Array.Copy(callArgSlots, 0, allSlots, 1, callArgSlots.Length);
                return new CallArgs(pdqThis, allSlots);
            }

            // Legacy exit query: only the return value is passed.
            return new CallArgs(pdqThis, new[] { retSlot });
        }
    }

}
