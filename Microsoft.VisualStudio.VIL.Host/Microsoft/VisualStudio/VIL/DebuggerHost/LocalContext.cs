/*
 * The context one evaluation runs in: which app domain (resolver), thread and frame of the stopped
 * debuggee it looks at, how it may evaluate (flags), and the interpreter instance that runs it.
 * GlobalContext keeps the active contexts in a LocalContextManager: evaluations nest (a hook may
 * start another), so the innermost context is the current one until it is left.
 */
using System;
using System.Collections.Generic;
using Ilrun;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// How an evaluation may touch the debuggee.
    /// </summary>
    [Flags]
    internal enum EvaluationFlags
    {
        None = 0,
        NoFuncEval = 0x1,
    }

    internal class LocalContext
    {
        private readonly CorFrame m_activeFrame;
        private VirtualMachine m_vm;

        internal LocalContext(AssemblyResolver resolver, CorThread activeThread, CorFrame activeFrame)
        {
            Resolver = resolver;
            ActiveThread = activeThread;
            m_activeFrame = activeFrame;
        }

        public AssemblyResolver Resolver { get; }

        public GlobalContext GlobalContext
        {
            get { return Resolver.GlobalContext; }
        }

        /// <summary>
        /// The thread evaluations run on; null when the context has none (only metadata work).
        /// </summary>
        public CorThread ActiveThread { get; }

        public EvaluationFlags EvalFlags { get; set; }

        /// <summary>
        /// The interpreter for this context, made on first use over the app domain's host.
        /// </summary>
        public VirtualMachine VM
        {
            get
            {
                if (m_vm == null)
                {
                    m_vm = new VirtualMachine(Resolver.Host);
                }
                return m_vm;
            }
        }

        /// <summary>
        /// Drops the interpreter (and its call stack); the next use of VM makes a fresh one.
        /// </summary>
        public void ResetVM()
        {
            if (m_vm != null)
            {
                m_vm.Dispose();
                m_vm = null;
            }
        }

        public CorFrame GetActiveFrameNoThrow()
        {
            return m_activeFrame;
        }

        public CorFrame GetActiveFrame()
        {
            if (m_activeFrame == null)
            {
                throw new InterpreterExecutionException("There is no active frame");
            }
            return m_activeFrame;
        }
    }

    internal class LocalContextManager
    {
        private readonly List<LocalContext> m_contexts = new List<LocalContext>();

        public LocalContext CurrentInstance
        {
            get
            {
                LocalContext current = CurrentInstanceNoThrow;
                if (current == null)
                {
                    throw new AssertedInterpreterExecutionException("No local context is active");
                }
                return current;
            }
        }

        public LocalContext CurrentInstanceNoThrow
        {
            get
            {
                lock (m_contexts)
                {
                    return m_contexts.Count == 0 ? null : m_contexts[m_contexts.Count - 1];
                }
            }
        }

        internal void Enter(LocalContext context)
        {
            lock (m_contexts)
            {
                m_contexts.Add(context);
            }
        }

        /// <summary>
        /// Leaves the context (the innermost one, as contexts nest).
        /// </summary>
        internal void Leave(LocalContext context)
        {
            lock (m_contexts)
            {
                int index = m_contexts.LastIndexOf(context);
                if (index >= 0)
                {
                    m_contexts.RemoveAt(index);
                }
            }
            context.ResetVM();
        }
    }
}
