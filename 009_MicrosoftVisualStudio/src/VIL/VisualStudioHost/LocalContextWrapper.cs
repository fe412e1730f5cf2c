using System;
using System.Threading;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.VIL.DebuggerHost;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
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
        }

        /// <summary>
        /// A context over the app domain of a resolver (no thread, no frame).
        /// </summary>
        internal LocalContextWrapper(AssemblyResolver resolver)
            : this((VSGlobalContext)resolver.GlobalContext, resolver, null, null,
                   VSHostUtilities.GetDkmClrAppDomain((VSGlobalContext)resolver.GlobalContext, resolver.AppDomain))
        {
        }

        internal LocalContextWrapper(VSGlobalContext context, AssemblyResolver resolver, CorThread activeThread, CorFrame activeFrame, DkmClrAppDomain appDomain)
            : base(resolver, activeThread, activeFrame)
        {
            m_appDomain = appDomain;
            SequenceNumber = Interlocked.Increment(ref s_sequenceNumber);
            context.GetLocalContextManager().Enter(this);
        }

        public DkmClrAppDomain AppDomain
        {
            get { return m_appDomain; }
        }

        /// <summary>
        /// The legacy expression evaluator's binder, when the evaluation comes from it (null otherwise).
        /// </summary>
        public IDebugBinderDirect Binder { get; private set; }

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
