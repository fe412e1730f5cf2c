using System;
using System.Threading;
using Ilrun;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using MethodBase = Microsoft.VisualStudio.Debugger.Metadata.MethodBase;
using Microsoft.VisualStudio.VIL.DebuggerHost;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// What an evaluation does when the interpreted code recurses too deeply.
    /// </summary>
    internal enum StackOverflowBehavior
    {
        FailOnStackOverflow,
    }

    /// <summary>
    /// A local context the engine's side opens for one evaluation (using ... Dispose): it is the
    /// global context's current context until it is disposed, and it knows the engine's app domain.
    /// </summary>
    internal class LocalContextWrapper : LocalContext, IDisposable
    {
        private static int s_sequenceNumber;

        private readonly DkmClrAppDomain m_appDomain;
        private bool m_fNewManagedEE;
        private bool m_fDisposed;
        private bool m_fRealFuncEvalDisabled;

        /// <summary>
        /// A context like the current one (or over the first app domain when there is none).
        /// </summary>
        internal LocalContextWrapper(VSGlobalContext context)
            : this(context, GetCurrentOrFirst(context))
        {
        }

        private LocalContextWrapper(VSGlobalContext context, LocalContext current)
            : this(context, current.Resolver, current.ActiveThread, current.GetActiveFrameNoThrow(),
                   current is LocalContextWrapper ? ((LocalContextWrapper)current).AppDomain : VSHostUtilities.GetDkmClrAppDomain(context, current.Resolver.AppDomain))
        {
            Thread = (current as LocalContextWrapper)?.Thread;
        }

        /// <summary>
        /// A context over the app domain of a resolver (no thread, no frame).
        /// </summary>
        internal LocalContextWrapper(AssemblyResolver resolver)
            : this((VSGlobalContext)resolver.GlobalContext, resolver, null, null,
                   VSHostUtilities.GetDkmClrAppDomain((VSGlobalContext)resolver.GlobalContext, resolver.AppDomain))
        {
        }

        /// <summary>
        /// A context for the legacy expression evaluator: like the current one, over the resolver's
        /// app domain, evaluating through its binder and symbol provider.
        /// </summary>
        internal LocalContextWrapper(AssemblyResolver resolver, IDebugBinderInterpCallback binder, Microsoft.VisualStudio.Debugger.Interop.IDebugSymbolProviderDirect symbolProvider)
            : this(resolver)
        {
            Binder = binder;
            SymbolProvider = symbolProvider;
        }

        /// <summary>
        /// A context over the stack frame (its thread and debuggee frame) in the resolver's app domain.
        /// </summary>
        internal LocalContextWrapper(AssemblyResolver resolver, DkmClrAppDomain appDomain, DkmStackWalkFrame frame, StackOverflowBehavior stackOverflowBehavior)
            : this((VSGlobalContext)resolver.GlobalContext, resolver, appDomain, frame, ((VSGlobalContext)resolver.GlobalContext).GetCorThread(frame))
        {
            StackOverflowBehavior = stackOverflowBehavior;
            Thread = frame.Thread;
        }

        private LocalContextWrapper(VSGlobalContext context, AssemblyResolver resolver, DkmClrAppDomain appDomain, DkmStackWalkFrame frame, CorThread thread)
            : this(context, resolver, thread, context.FindCorFrame(thread, frame), appDomain)
        {
        }

        internal LocalContextWrapper(VSGlobalContext context, AssemblyResolver resolver, CorThread activeThread, CorFrame activeFrame, DkmClrAppDomain appDomain)
            : base(resolver, activeThread, activeFrame)
        {
            m_appDomain = appDomain;
            SequenceNumber = Interlocked.Increment(ref s_sequenceNumber);
            // The modules the debuggee loaded since the last evaluation become assemblies first (the AD7 path's FeqaLoader does the same).
            context.ProcessPendingModules();
            context.GetLocalContextManager().Enter(this);
        }

        public DkmClrAppDomain AppDomain
        {
            get { return m_appDomain; }
        }

        /// <summary>
        /// The legacy expression evaluator's binder, when the evaluation comes from it (null otherwise).
        /// </summary>
        public IDebugBinderInterpCallback Binder { get; private set; }

        public Microsoft.VisualStudio.Debugger.Interop.IDebugSymbolProviderDirect SymbolProvider { get; private set; }

        public StackOverflowBehavior StackOverflowBehavior { get; private set; }

        /// <summary>
        /// The engine's thread the evaluation runs on (function evaluations let it run).
        /// </summary>
        public DkmThread Thread { get; internal set; }

        /// <summary>
        /// Numbers the evaluations, for the trace events.
        /// </summary>
        public int SequenceNumber { get; private set; }

        /// <summary>
        /// Whether the evaluation comes from the new (Roslyn-based) managed expression evaluator.
        /// </summary>
        public bool IsNewManagedEE
        {
            get { return m_fNewManagedEE; }
        }

        public void SetNewManagedEE()
        {
            m_fNewManagedEE = true;
        }

        /// <summary>
        /// This context seen as the debugger host's local context.
        /// </summary>
        public LocalContext LocalContext
        {
            get { return this; }
        }

        public ISlotFactory SlotFactory
        {
            get { return VM.SlotFactory; }
        }

        public DkmInspectionSession InspectionSession { get; private set; }

        public DkmWorkList WorkList { get; private set; }

        public DkmFuncEvalFlags FuncEvalFlags { get; private set; }

        public uint Timeout { get; private set; }

        public string Expression { get; private set; }

        public bool NoSideEffects { get; private set; }

        /// <summary>
        /// The method the expression evaluator called first (for the messages about what failed).
        /// </summary>
        public MethodBase ExpressionEvaluatorRootCall { get; set; }

        /// <summary>
        /// Whether calls the interpreter cannot run may run in the debuggee (real function evaluation).
        /// Interpreting a method (a static constructor emulated inside DisableRealFuncEvalHolder) is no
        /// function evaluation: the holder only keeps a real one from running (ShouldDoRealFuncEval).
        /// </summary>
        public bool IsFuncEvalEnabled
        {
            get { return !m_fRealFuncEvalDisabled && (EvalFlags & EvaluationFlags.NoFuncEval) == 0; }
        }

        public void DisableRealFuncEval()
        {
            m_fRealFuncEvalDisabled = true;
        }

        public void SetEvalInfo(DkmInspectionSession inspectionSession, DkmWorkList workList, DkmEvaluationFlags evalFlags,
            DkmFuncEvalFlags funcEvalFlags, uint timeout, string expression, bool fNoSideEffects)
        {
            InspectionSession = inspectionSession;
            WorkList = workList;
            FuncEvalFlags = funcEvalFlags;
            Expression = expression;
            NoSideEffects = fNoSideEffects;
            SetEvalInfo(ToEvalFlags(evalFlags), timeout);
        }

        public void SetEvalInfo(DkmInspectionContext inspectionContext)
        {
            InspectionSession = inspectionContext.InspectionSession;
            FuncEvalFlags = inspectionContext.FuncEvalFlags;
            NoSideEffects = (inspectionContext.EvaluationFlags & DkmEvaluationFlags.NoSideEffects) != 0;
            SetEvalInfo(ToEvalFlags(inspectionContext.EvaluationFlags), inspectionContext.Timeout);
        }

        public void SetEvalInfo(EvaluationFlags evalFlags, uint timeout)
        {
            EvalFlags = evalFlags;
            Timeout = timeout;
        }

        private static EvaluationFlags ToEvalFlags(DkmEvaluationFlags evalFlags)
        {
            return (evalFlags & DkmEvaluationFlags.NoFuncEval) != 0 ? EvaluationFlags.NoFuncEval : EvaluationFlags.None;
        }

        public void Dispose()
        {
            if (!m_fDisposed)
            {
                m_fDisposed = true;
                GlobalContext.GetLocalContextManager().Leave(this);
            }
        }

        private static LocalContext GetCurrentOrFirst(VSGlobalContext context)
        {
            LocalContext current = context.GetLocalContextNoThrow();
            if (current != null)
            {
                return current;
            }
            foreach (VirtualAppDomain appDomain in context.VirtualAppDomains)
            {
                return new LocalContext(appDomain.AssemblyResolver, null, null);
            }
            foreach (CorAppDomain appDomain in context.CorProcess.AppDomains)
            {
                return new LocalContext(context.GetVirtualAppDomain(appDomain).AssemblyResolver, null, null);
            }
            throw new InvalidOperationException("The process has no app domain");
        }
    }
}
