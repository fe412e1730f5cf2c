using System;
using Ilrun;
using Microsoft.VisualStudio.VIL.DebuggerHost.FakeICorDebug;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Microsoft.VisualStudio.Debugger.Clr.NativeCompilation;
using Microsoft.VisualStudio.VIL.VisualStudioHost.ClrNc;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// The interpreter's context for one CLR runtime of a debuggee that the debug engine (Concord)
    /// stopped: the process comes from the runtime instance, and evaluations run in contexts made
    /// for the engine's app domains and stack frames.
    /// </summary>
    internal class VSGlobalContext : GlobalContext
    {
        private readonly DkmClrRuntimeInstance m_runtimeInstance;
        private readonly InterpreterOptions m_interpreterOptions;
        private readonly IVilDebugEngineCallback m_engineCallback;
        private readonly DebugAliasManager m_debugAliasManager;
        private readonly VilTypeSystem m_typeSystem;
        private HeapValueTracker m_heapValueTracker;
        private FakeProcess m_fakeProcess;
        private IClrNcHostService m_clrNcHostService;

        internal VSGlobalContext(DkmClrRuntimeInstance runtimeInstance, InterpreterOptions options, IVilDebugEngineCallback callback)
            : base(new CorProcess(runtimeInstance.GetCorProcess()), new VSOptions())
        {
            m_runtimeInstance = runtimeInstance;
            m_interpreterOptions = options;
            m_engineCallback = callback;
            m_debugAliasManager = new DebugAliasManager(this);
            m_typeSystem = new VilTypeSystem(this);
            CorDebugExtensions = new VSCorDebugExtensions();
        }

        public DkmClrRuntimeInstance RuntimeInstance
        {
            get { return m_runtimeInstance; }
        }

        internal InterpreterOptions InterpreterOptions
        {
            get { return m_interpreterOptions; }
        }

        internal IVilDebugEngineCallback EngineCallback
        {
            get { return m_engineCallback; }
        }

        internal VilTypeSystem TypeSystem
        {
            get { return m_typeSystem; }
        }

        internal DebugAliasManager DebugAliasManager
        {
            get { return m_debugAliasManager; }
        }

        /// <summary>
        /// Numbers the debuggee's heap objects the engine's side refers to (until the debuggee runs).
        /// </summary>
        internal HeapValueTracker HeapValueTracker
        {
            get { return m_heapValueTracker ?? (m_heapValueTracker = new HeapValueTracker(this)); }
        }

        internal FakeProcess FakeProcess
        {
            get { return m_fakeProcess ?? (m_fakeProcess = new FakeProcess(this)); }
        }

        /// <summary>
        /// Called before a real function evaluation on the context's thread. The debug engine's
        /// assert dialog belongs to the host; there is nothing to tell it on this side.
        /// </summary>
        internal void NotifyAssertUiControllerOfFuncEval(LocalContextWrapper lcw)
        {
        }

        /// <summary>
        /// The value a returned method left ($ReturnValue), as a slot of the app domain.
        /// </summary>
        internal Slot GetSlotForReturnValue(DkmManagedReturnValueInfo returnValueInfo, CorAppDomain appDomain)
        {
            var reference = returnValueInfo as DkmManagedReturnValueReference;
            if (reference == null || reference.CorValue == null)
            {
                return null;
            }
            return GetSlotForCorValue(new CorValue(reference.CorValue, appDomain));
        }

        /// <summary>
        /// The managed exception behind the process's stowed exception; the engine's stowed
        /// exception records (17.0) carry no managed object, so there is none.
        /// </summary>
        internal CorValue GetManagedStowedExceptionAsCorValue()
        {
            return null;
        }

        internal string GetUnableToDecodeTargetReflectionObjectMessage(TargetReflectionObjectException exception)
        {
            return String.Format(IsMinidumpDebugging ? VSHostResources.UnableToDecodeTargetReflectionObject_Minidump : VSHostResources.UnableToDecodeTargetReflectionObject_Live,
                exception.Message);
        }

        internal string GetStaticFieldNotAvailableMessage(MethodBase rootCall, StaticFieldNotAvailableException exception)
        {
            return String.Format(IsMinidumpDebugging ? VSHostResources.StaticVarNotAvailable_Minidump : VSHostResources.StaticVarNotAvailable_Live,
                exception.Field.Name);
        }

        internal string GetNativeMethodEvaluatedMessage(MethodBase rootCall, NativeMethodException exception)
        {
            if (exception.IsInternalCall)
            {
                return VSHostResources.NativeMethodEvaluated_NativeImplementation;
            }
            return String.Format(IsMinidumpDebugging ? VSHostResources.NativeMethodEvaluated_Minidump : VSHostResources.NativeMethodEvaluated_Live,
                (rootCall ?? exception.Method).FullName);
        }

        /// <summary>
        /// A dump has no live part: nothing can run in it.
        /// </summary>
        public override bool IsMinidumpDebugging
        {
            get { return m_runtimeInstance.Process.LivePart == null; }
        }

        /// <summary>
        /// A .NET Native program: its runtime is the engine's native compilation runtime.
        /// </summary>
        public override bool IsClrNativeCompilation()
        {
            return m_runtimeInstance is DkmClrNcRuntimeInstance;
        }

        /// <summary>
        /// A .NET Native module's bytes at an RVA: read in the debuggee, where the module is mapped.
        /// </summary>
        public override byte[] ReadRvaForClrNcModule(CorModule module, long rva, int countBytes)
        {
            byte[] buffer = new byte[countBytes];
            module.Process.ReadMemory(module.BaseAddress + (ulong)rva, buffer);
            return buffer;
        }

        public override IClrNcHostService GetClrNcHostService()
        {
            return m_clrNcHostService ?? (m_clrNcHostService = new ClrNcHostService());
        }

        public override SourceLocation[] GetSourceLocations(ExceptionStackFrame[] frames)
        {
            var ncRuntime = m_runtimeInstance as DkmClrNcRuntimeInstance;
            return ncRuntime != null ? ClrNcSourceResolver.Execute(ncRuntime, frames) : base.GetSourceLocations(frames);
        }

        /// <summary>
        /// The context an evaluation in the app domain runs in (no thread, no frame).
        /// </summary>
        internal LocalContextWrapper CreateLocalContext(DkmClrAppDomain appDomain)
        {
            return new LocalContextWrapper(this, GetResolver(appDomain), null, null, appDomain);
        }

        /// <summary>
        /// The context an evaluation in the stack frame runs in: its app domain, its thread and the
        /// debuggee's frame it stands for.
        /// </summary>
        internal LocalContextWrapper CreateLocalContext(DkmStackWalkFrame frame)
        {
            DkmClrAppDomain appDomain = VSHostUtilities.GetAppDomain(frame);
            CorThread thread = GetCorThread(frame);
            var lcw = new LocalContextWrapper(this, GetResolver(appDomain), thread, FindCorFrame(thread, frame), appDomain);
            lcw.Thread = frame.Thread;
            return lcw;
        }

        internal CorThread GetCorThread(DkmStackWalkFrame frame)
        {
            return new CorThread(m_runtimeInstance.GetCorThread(frame.Thread), CorProcess);
        }

        /// <summary>
        /// Lets the debuggee run the function evaluation on the context's thread (the engine continues
        /// the process until it completes or times out); false when the evaluated code threw.
        /// </summary>
        public override bool WaitForFuncEvalComplete(CorEval eval, EvaluationFlags funcEvalFlags)
        {
            LocalContextWrapper lcw = GetVSLocalContext();
            int hr = m_runtimeInstance.ContinueForFuncEval(lcw.Thread, eval.RawEval, lcw.FuncEvalFlags, lcw.Timeout, lcw.Expression);
            if (hr < 0)
            {
                throw new FuncEvalException(hr);
            }
            return !eval.HasException;
        }

        /// <summary>
        /// Calls the interpreter cannot run may run in a live debuggee when the evaluation allows it
        /// and has side effects allowed, outside a DisableRealFuncEvalHolder.
        /// </summary>
        internal override bool ShouldDoRealFuncEval()
        {
            var lcw = GetLocalContextNoThrow() as LocalContextWrapper;
            return !IsMinidumpDebugging && lcw != null && lcw.Thread != null && lcw.IsFuncEvalEnabled && !lcw.NoSideEffects && !DisableRealFuncEvalHolder.IsRealFuncEvalDisabled;
        }

        /// <summary>
        /// The hooks first, then the inspection hook: the expression evaluator's intrinsic methods
        /// (pseudo-variables, object ids, aliases) and the real function evaluation policy.
        /// </summary>
        public override Slot TryExecuteMethod(VirtualMachine vm, MethodBase method, CallArgs args)
        {
            return base.TryExecuteMethod(vm, method, args) ?? InspectionHook.TryExecuteMethod(GetVSLocalContext(), vm, method, args);
        }

        /// <summary>
        /// The innermost context, as the engine's side made it.
        /// </summary>
        internal LocalContextWrapper GetVSLocalContext()
        {
            return (LocalContextWrapper)GetLocalContext();
        }

        private AssemblyResolver GetResolver(DkmClrAppDomain appDomain)
        {
            return GetVirtualAppDomain(VSHostUtilities.GetCorAppDomain(this, appDomain)).AssemblyResolver;
        }

        /// <summary>
        /// The debuggee's frame of a stack walk frame: on the frame's thread, the frame of the same
        /// method whose stack range holds the walk frame's base.
        /// </summary>
        internal CorFrame FindCorFrame(CorThread thread, DkmStackWalkFrame frame)
        {
            var address = frame.InstructionAddress as DkmClrInstructionAddress;
            if (address == null)
            {
                return null;
            }
            Microsoft.VisualStudio.CorDebugInterop.ICorDebugChainEnum chains;
            thread.RawThread.EnumerateChains(out chains);
            var chain = new ICorDebugChain[1];
            uint fetched;
            while (chains.Next(1, chain, out fetched) == 0 && fetched == 1)
            {
                Microsoft.VisualStudio.CorDebugInterop.ICorDebugFrameEnum frames;
                chain[0].EnumerateFrames(out frames);
                var corFrame = new ICorDebugFrame[1];
                while (frames.Next(1, corFrame, out fetched) == 0 && fetched == 1)
                {
                    ulong start, end;
                    uint token;
                    corFrame[0].GetStackRange(out start, out end);
                    corFrame[0].GetFunctionToken(out token);
                    if ((int)token == address.MethodId.Token && frame.FrameBase >= start && frame.FrameBase <= end)
                    {
                        return new CorFrame(corFrame[0], CorProcess);
                    }
                }
            }
            return null;
        }
    }
}
