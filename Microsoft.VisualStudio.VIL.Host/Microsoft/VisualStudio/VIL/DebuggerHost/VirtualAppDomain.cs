/*
 * Wraps one ICorDebug application domain together with the assembly resolver and host that serve
 * it. The constructor stores only the domain and the global context. Init must run before Host,
 * SlotFactory or AssemblyResolver are used, since it builds the resolver, then a host over this
 * object, and then links the host back into the resolver.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection.Adds;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    /// <summary>
    /// Represents a virtualization for CorAppDomain so that MDbg
    /// can work with appdomains.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable")]
    class VirtualAppDomain
    {
        /// <summary>
        /// The CorAppDomain that this class represents.
        /// </summary>
        private CorAppDomain m_appDomain;
        /// <summary>
        /// The assemblyresolver for this appdomain
        /// </summary>
        private AssemblyResolver m_assemblyResolver;
        /// <summary>
        /// The DebuggerHost for this appdomain
        /// </summary>
        private DebuggerHost m_host;

        /// <summary>
        /// The global context this appdomain belongs to.
        /// </summary>
        internal readonly GlobalContext GlobalContext;

        public Ilrun.ISlotFactory SlotFactory
        {
          // This forwards to the host, so it fails until Init has run.
          get { return this.Host.SlotFactory; }
        }

        /// <summary>
        /// the host for this appDomain
        /// </summary>
        /// <returns></returns>
        internal Ilrun.IHost Host {
          get { return m_host; }
        }

        /// <summary>
        /// Create the virtual CLR appdomain object.
        /// </summary>
        /// <param name="appDomain"></param>
        /// <param name="context"></param>
        internal VirtualAppDomain(CorAppDomain appDomain, GlobalContext context)
        {
            m_appDomain = appDomain;
            GlobalContext = context;
        }

        /// <summary>
        /// We construct the objects that require us at this moment for them
        /// to be valid.
        /// </summary>
        internal void Init() {
          // The resolver is created before the host and only given the host afterwards. While the
          // host is being constructed, this object already has a resolver, but that resolver has
          // no host yet.
          this.m_assemblyResolver = new AssemblyResolver(m_appDomain, GlobalContext);
          this.m_host = new DebuggerHost(this);
          this.m_assemblyResolver.Host = m_host;
        }

        /// <summary>
        /// return the debugger-specific implementation of the assemblyresolver for
        /// this appDomain only
        /// </summary>
        public AssemblyResolver AssemblyResolver
        {
          get
          {
            return m_assemblyResolver;
          }
        }

        /// <summary>
        /// Return the CorAppDomain wrapped by this object.
        /// </summary>
        internal CorAppDomain AppDomain
        {
            get { return m_appDomain; }
        }
    }
}
