/*
 * Loads a helper assembly into the process being debugged and runs its static entry point, doing
 * every step as an evaluated call inside the debuggee through RealFuncEval. Each public
 * LoadFEQADll overload wraps its debugger interface in a LocalContextWrapper and hands off to
 * LoadFEQADllImpl. That method loads the assembly only if the resolver cannot already see it, then
 * requires an active frame, then calls InitializeFeqaDll. Loading first tries an immersive bind
 * context that probes the assembly's directory and falls back to Assembly.LoadFrom. Outcomes are a
 * bool plus an fRetry out flag, set to 1 when a later attempt might succeed; the static
 * ObtainFeqaDllLocationParameters builds the names and paths read through m_parameters.
 */
using System;
using System.Collections.Generic;
using Microsoft.VisualStudio.Debugger;
using Ilrun;
using System.Reflection.Adds;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Microsoft.VisualStudio.VIL.Host;
using System.IO;
using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL;
using System.Collections;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Interop;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    internal class FeqaLoader
    {
        /// <summary>
        /// Names and paths built by ObtainFeqaDllLocationParameters; read by the lookup, load and
        /// initialize steps.
        /// </summary>
        protected FeqaDllLocationParameters m_parameters;
        /// <summary>
        /// Passed unchanged to the entry point, boxed as a UIntPtr slot.
        /// </summary>
        protected ulong m_sharedMemoryAddr;
        /// <summary>
        /// Source of the Resolver, GlobalContext and LocalContext properties, which are looked up
        /// again on every access.
        /// </summary>
        private CorAppDomain m_appDomain;

        internal FeqaLoader(CorAppDomain appDomain, FeqaDllLocationParameters parameters, ulong sharedMemoryAddr)
        {
            m_appDomain = appDomain;
            m_parameters = parameters;
            m_sharedMemoryAddr = sharedMemoryAddr;
        }

        /// <summary>
        /// Returns null when the resolver cannot find the assembly; LoadFEQADllImpl uses that as
        /// its "not yet loaded" test.
        /// </summary>
        private Assembly GetFEQAAssembly()
        {
            AssemblyName feqaAssemblyName = new AssemblyName(m_parameters.AssemblyName);
            return Resolver.TryResolveAssembly(feqaAssemblyName);
        }

        /// <summary>
        /// Returns the boolean the entry point returns, or false when the assembly cannot be
        /// resolved or the evaluation throws InterpreterExecutionException.
        /// </summary>
        private bool InitializeFeqaDll(CorThread activeThread)
        {
            Assembly bindingAssembly = GetFEQAAssembly();
            if (bindingAssembly == null)
            {
                return false;
            }
            // The entry point must be a non-public static method; the class is looked up by its
            // unqualified name within the resolved assembly.
            MethodInfo methodInfo = bindingAssembly.GetType(m_parameters.EntryPointClassName).GetMethod(m_parameters.EntryPointMethodName, BindingFlags.NonPublic | BindingFlags.Static);

            var sharedMemoryAddrSlot = Utility.GetSlotForObject(LocalContext.VM.SlotFactory, (UIntPtr)m_sharedMemoryAddr);
            Slot isClrV45OrBetterSlot = Utility.GetSlotForBool(LocalContext.VM.SlotFactory, activeThread.Process.IsCLRv45OrBetter());
            // Slot order must match the entry point's parameters: native DLL path, shared memory
            // address, then the CLR v4.5-or-later flag; the null target means a static call.
            CallArgs args = new CallArgs(null, new Slot[] { 
                Utility.GetSlotForString(LocalContext.VM.SlotFactory, m_parameters.NativeDllPath), 
                sharedMemoryAddrSlot, 
                isClrV45OrBetterSlot });

            ICorValue resultValue;
            try
            {
                resultValue = RealFuncEval.DoRealFuncEval(methodInfo, args);
            }
            catch (InterpreterExecutionException)
            {
                return false;
            }
            // The evaluated return value is mapped back to an interpreter slot and read as a
            // boolean.
            bool isVsResolverAssemblyLoaded = Ilrun.SlotDecoder.GetAsBoolean(GlobalContext.GetSlotForCorValue(resultValue));
            if (!isVsResolverAssemblyLoaded)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Overload for the interop binder path; pending modules are processed on the global
        /// context before the load attempt checks whether the assembly resolves.
        /// </summary>
        public bool LoadFEQADll(out int fRetry, CorThread thread, IDebugBinderInterpCallback binder, IDebugSymbolProviderDirect symProv)
        {
            using (var lcw = new LocalContextWrapper(Resolver, binder, symProv))
            {
                if (thread == null)
                {
                    thread = lcw.ActiveThread;
                }

                lcw.GlobalContext.ProcessPendingModules();

                return LoadFEQADllImpl(out fRetry, lcw);
            }
        }

        /// <summary>
        /// Overload for the stack-walk path; its wrapper uses FailOnStackOverflow and no
        /// pending-module processing is done here.
        /// </summary>
        public bool LoadFEQADll(out int fRetry, DkmClrAppDomain appDomain, DkmStackWalkFrame frame)
        {
            using (var lcw = new LocalContextWrapper(Resolver, appDomain, frame, StackOverflowBehavior.FailOnStackOverflow))
            {
                return LoadFEQADllImpl(out fRetry, lcw);
            }
        }

        /// <summary>
        /// fRetry is 0 on success and on failures that are not worth retrying, and 1 when there is
        /// no active frame or a load failure flagged it. Repeat calls skip the load step once the
        /// assembly resolves and go straight to initialization.
        /// </summary>
        private bool LoadFEQADllImpl(out int fRetry, LocalContextWrapper lcw)
        {
            CorThread thread = lcw.ActiveThread;
            fRetry = 0;

            if (GetFEQAAssembly() == null)
            {
                if (!LoadFeqaAssembly(out fRetry))
                {
                    return false;
                }
            }

            // Without an active frame no initialization is attempted; fRetry = 1 asks the caller
            // to try again later.
            CorFrame frame = lcw.GetActiveFrameNoThrow();
            if (frame == null)
            {
                fRetry = 1;
                return false;
            }

            return InitializeFeqaDll(thread);
        }

        protected AssemblyResolver Resolver
        {
            get
            {
                return Plumbing.GetAssemblyResolver(m_appDomain);
            }
        }

        protected GlobalContext GlobalContext
        {
            get
            {
                return m_appDomain.Process.GlobalContext;
            }
        }

        protected LocalContext LocalContext
        {
            get
            {
                return m_appDomain.Process.GlobalContext.GetLocalContext();
            }
        }

        /// <summary>
        /// Attempts to load the FEQA assembly in the debuggee, first through an immersive bind context,
        /// then through System.Reflection.Assembly.LoadFrom.
        /// Return value:
        ///     true, if it loaded successfully;
        ///     false, otherwise.
        /// </summary>
        protected bool LoadFeqaAssembly(out int fRetry)
        {
            // fRetry ends up holding the value from the last attempt that ran: if the bind-context
            // attempt fails with fRetry = 1 and LoadFrom then fails with 0, the caller sees 0.
            fRetry = 0;
            if (LoadFeqaAssemblyUsingImmersiveBindContext(out fRetry))
            {
                return true;
            }
            else if (LoadFeqaAssemblyUsingLoadFromContext(out fRetry))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Attempts to call System.Reflection.Assembly.LoadFrom using the debuggee directly.
        /// </summary>
        private bool LoadFeqaAssemblyUsingLoadFromContext(out int fRetry)
        {
            fRetry = 0;

            // Selects the LoadFrom overload whose single parameter is exactly System.String.
            MethodBase methodBase = Resolver.GetKnownType(KnownType.Assembly).GetMethod("LoadFrom", new Microsoft.VisualStudio.Debugger.Metadata.Type[] { Resolver.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING) });
            CallArgs args = new CallArgs(null, new Slot[] { Utility.GetSlotForString(LocalContext.VM.SlotFactory, m_parameters.AssemblyPath) });
            // Allows exactly one retry after HResult 0x40020; a second occurrence goes down the
            // failure path.
            bool retriedOnSecurityError = false;

            while (true)
            {
                // The returned assembly handle is released when each iteration ends, including
                // after break, so success only means the call completed without an exception.
                using (CHandleDisposer loadedAssembly = new CHandleDisposer())
                {
                    try
                    {
                        loadedAssembly.Value = RealFuncEval.DoRealFuncEval(methodBase, args);
                        break;
                    }
                    catch (FuncEvalException exc)
                    {
                        if (exc.HResult == 0x40020 && !retriedOnSecurityError)
                        {
                            retriedOnSecurityError = true;
                            continue;
                        }
                        // Only HResults 0x40004 and 0x40003 leave fRetry at 0; any other,
                        // including a repeated 0x40020, sets it to 1.
                        if (exc.HResult != 0x40004 && exc.HResult != 0x40003)
                        {
                            fRetry = 1;
                        }
                        return false;
                    }
                    catch (InterpreterExecutionException)
                    {
                        // An interpreter failure is reported with fRetry left at 0.
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Attempts to resolve the FEQA entry point class in the debuggee through an immersive bind context
        /// that probes the FEQA assembly's directory.
        /// </summary>
        private bool LoadFeqaAssemblyUsingImmersiveBindContext(out int fRetry)
        {
            // Builds a one-entry List<string> holding the assembly's directory, passes it to a
            // bind context, then calls GetType on that context with the assembly-qualified entry
            // class name. The type returned is discarded; success means the call finished without
            // an exception.
            fRetry = 0;
            try
            {
                // When the runtime has no such type this returns false at once, so
                // LoadFeqaAssembly falls back to LoadFrom.
                if (GetBindContextType() == null)
                {
                    return false;
                }

                using (CHandleDisposer listOfString = new CHandleDisposer())
                {
                    listOfString.Value = CreateEmptyGenericListOfStringInDebuggee();
                    AddStringToGenericListInDebuggee(listOfString.Value, Path.GetDirectoryName(m_parameters.AssemblyPath));

                    using (CHandleDisposer bindContext = new CHandleDisposer())
                    {
                        bindContext.Value = CreateBindContext(listOfString.Value);

                        if (bindContext.Value == null)
                        {
                            return false;
                        }

                        // GetType is found by name alone on the bind context's runtime type.
                        MethodBase getType = bindContext.Value.LmrType.GetMethod("GetType");
                        CallArgs args = new CallArgs(GlobalContext.GetSlotForCorValue(bindContext.Value), new Slot[] { Utility.GetSlotForString(LocalContext.VM.SlotFactory, m_parameters.AssemblyQualifiedEntryPointClassName) });
                        bool couldHaveClearedSecurityCriticalFrame = false;

                        // Same single-retry scheme and fRetry rules as the LoadFrom path.
                        while (true)
                        {
                            try
                            {
                                using (CHandleDisposer retVal = new CHandleDisposer())
                                {
                                    retVal.Value = RealFuncEval.DoRealFuncEval(getType, args);
                                }
                                break;
                            }
                            catch (FuncEvalException exc)
                            {
                                if (exc.HResult == 0x40020 && !couldHaveClearedSecurityCriticalFrame)
                                {
                                    couldHaveClearedSecurityCriticalFrame = true;
                                    continue;
                                }
                                else if (exc.HResult != 0x40004 && exc.HResult != 0x40003)
                                {
                                    fRetry = 1;
                                }
                                return false;
                            }
                            catch (InterpreterExecutionException)
                            {
                                return false;
                            }
                        }
                        return true;
                    }
                }
            }
            catch (BaseInterpreterException)
            {
                return false;
            }
        }

        /// <summary>
        /// Builds List&lt;string&gt; from the debuggee's metadata; used for both the constructor
        /// and Add lookups.
        /// </summary>
        private Microsoft.VisualStudio.Debugger.Metadata.Type GetListOfSystemDotString()
        {
            return Resolver.GetKnownType(KnownType.List).MakeGenericType(new Microsoft.VisualStudio.Debugger.Metadata.Type[] {
                 Resolver.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING) });
        }

        private CorValue CreateEmptyGenericListOfStringInDebuggee()
        {
            // The parameterless constructor is evaluated, so the new list lives in the debuggee.
            ConstructorInfo constructor = GetListOfSystemDotString().GetConstructor(new Microsoft.VisualStudio.Debugger.Metadata.Type[0]);
            CallArgs args = new CallArgs(null, new Slot[0]);
            return RealFuncEval.DoRealFuncEval(constructor, args);
        }

        private void AddStringToGenericListInDebuggee(ICorValue list, string str)
        {
            // Add is found by name alone on List<string>.
            MethodBase addMethod = GetListOfSystemDotString().GetMethod("Add");
            CallArgs args = new CallArgs(GlobalContext.GetSlotForCorValue(list), new Slot[] { Utility.GetSlotForString(LocalContext.VM.SlotFactory, str) });
            RealFuncEval.DoRealFuncEval(addMethod, args);
        }

        private Microsoft.VisualStudio.Debugger.Metadata.Type GetBindContextType()
        {
            // The NoThrow lookup yields null when the type is unavailable instead of throwing.
            return Resolver.GetKnownTypeNoThrow(KnownType.ImmersiveBindContext);
        }

        /// <summary>
        /// Calls a non-public (IList&lt;string&gt;, string, bool) constructor; the list supplies
        /// the probe directories, the other two arguments are a fixed string and false. Returns
        /// null on InterpreterExecutionException.
        /// </summary>
        private ICorValue CreateBindContext(ICorValue list)
        {
            Microsoft.VisualStudio.Debugger.Metadata.Type bindContextType = GetBindContextType();
            Microsoft.VisualStudio.Debugger.Metadata.Type systemDotString = Resolver.GetBuiltInType(CorElementType.ELEMENT_TYPE_STRING);
            Microsoft.VisualStudio.Debugger.Metadata.Type boolean = Resolver.GetBuiltInType(CorElementType.ELEMENT_TYPE_BOOLEAN);
            // The lookup uses IList<string> to match the constructor's declared signature, while
            // the argument passed is the concrete List<string>.
            Microsoft.VisualStudio.Debugger.Metadata.Type genericList = Resolver.GetKnownType(KnownType.IList).MakeGenericType(new Microsoft.VisualStudio.Debugger.Metadata.Type[] { systemDotString });

            ConstructorInfo constructor = bindContextType.GetConstructor(
                BindingFlags.NonPublic | BindingFlags.Instance,
                null,
                new Microsoft.VisualStudio.Debugger.Metadata.Type[] { genericList, systemDotString, boolean },
                null);

            CallArgs args = new CallArgs(null, new Slot[]
                {
                    GlobalContext.GetSlotForCorValue(list),
                    Utility.GetSlotForString(LocalContext.VM.SlotFactory, "Dummy string"),
                    Utility.GetSlotForBool(LocalContext.VM.SlotFactory, false)
                });

            try
            {
                return RealFuncEval.DoRealFuncEval(constructor, args);
            }
            catch (InterpreterExecutionException)
            {
                return null;
            }
        }

        /// <summary>
        /// Names carry the current VS assembly version. Both files must sit in a Runtime subfolder
        /// next to this assembly; if either is missing the result is null. Example: with this
        /// assembly in D, the managed path is
        /// D\Runtime\Microsoft.VisualStudio.Debugger.Runtime.dll.
        /// </summary>
        internal static FeqaDllLocationParameters ObtainFeqaDllLocationParameters()
        {
            string feqaAssemblyName = "Microsoft.VisualStudio.Debugger.Runtime, Version=" + VisualStudioVersionInfo.VSAssemblyVersion + ", Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
            string assemblyQualifiedEntryPointClassName = "Microsoft.VisualStudio.Debugger.Runtime.Main, Microsoft.VisualStudio.Debugger.Runtime, Version=" + VisualStudioVersionInfo.VSAssemblyVersion + ", Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
            AssemblyName name = new AssemblyName(feqaAssemblyName);
            string runtimeDir = Path.Combine(Path.GetDirectoryName(typeof(FeqaLoader).Assembly.Location), "Runtime\\");
            // name.Name drops version, culture and token, leaving only the simple name for the
            // file name.
            string assemblyPath = Path.Combine(runtimeDir, name.Name + ".dll");
            if (!System.IO.File.Exists(assemblyPath))
            {
                return null;
            }
            string nativeDllPath = Path.Combine(runtimeDir, "Microsoft.VisualStudio.Debugger.Runtime.Impl.dll");
            if (!System.IO.File.Exists(nativeDllPath))
            {
                return null;
            }
            // EntryPointClassName is the unqualified form used by InitializeFeqaDll, while the
            // assembly-qualified form is what the bind-context GetType call needs.
            return new FeqaDllLocationParameters { AssemblyName = feqaAssemblyName, AssemblyPath = assemblyPath, AssemblyQualifiedEntryPointClassName = assemblyQualifiedEntryPointClassName, EntryPointClassName="Microsoft.VisualStudio.Debugger.Runtime.Main", EntryPointMethodName = "Initialize", NativeDllPath = nativeDllPath };
        }
    }
}
