/*
 * Runs interpreted code against a virtual type universe built for one CLR version and processor,
 * answering a few runtime calls itself before deferring to the default static host. The
 * constructor links the universe, the virtual slot factory and a host-object slot factory, so host
 * objects the default factory rejects are wrapped instead. TryExecuteMethod matches each call by
 * declaring type and method name and returns ready slots for domain ids, thread id, current
 * thread, current culture and current domain; every other call goes to the base host. Disposing
 * the host disposes the universe.
 */
namespace CmdTests
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Threading;
    using Ilrun;
    using LmrHost;
    using Microsoft.VisualStudio.Debugger.Metadata;
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

    internal class VirtualHost :
        DefaultStaticHost, IDisposable
    {
        private readonly VirtualUniverse m_universe;
        private HostObjectSlot.HostObjectSlotFactory m_hostFac;
        private bool m_fSetCurrentCulture;
        private ClrVersion m_clrVersion;
        public VirtualHost(ClrVersion version, Processor processor)
            : base(new StaticFieldRepository(), new VirtualUniverse(version, processor), new VirtualSlotFactory())
        {
            m_clrVersion = version;
            // The cast holds because the base constructor received the VirtualUniverse created in
            // the initializer.
            m_universe = (VirtualUniverse)TypeUniverse;
            // The slot factory is built in the base initializer, before this instance exists, so
            // its host factory can only be attached here; until then its fallback path would use a
            // null factory.
            m_hostFac = new HostObjectSlot.HostObjectSlotFactory(this);
            ((VirtualSlotFactory)SlotFactory).HostFac = m_hostFac;
        }

        ~VirtualHost()
        {
            // False keeps the finalizer from touching the universe, which may already have been
            // finalized.
            Dispose(disposing: false);
        }


        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Dispose(disposing: true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_universe.Dispose();
            }
        }

        public ClrVersion ClrVersion
        {
            get
            {
                return m_clrVersion;
            }
        }

        public HostObjectSlot.HostObjectSlotFactory HostFac
        {
            get { return m_hostFac; }
        }

        class VirtualSlotFactory : DefaultSlotFactory
        {
            private HostObjectSlot.HostObjectSlotFactory m_hostFac;

            public HostObjectSlot.HostObjectSlotFactory HostFac
            {
                get { return m_hostFac; }
                set { m_hostFac = value; }
            }

            /// <summary>
            /// Tries the default wrapping first; only when it throws
            /// UnsupportedInterpreterOperationException is the object wrapped by the host-object
            /// factory, with null as the second argument.
            /// </summary>
            public override Slot GetSlotForHostObject(object value)
            {
                try
                {
                    return base.GetSlotForHostObject(value);
                }
                catch (UnsupportedInterpreterOperationException)
                {
                    return m_hostFac.GetSlotForObject(value, null);
                }
            }

        }

        /// <summary>
        /// Slot carrying a caller-supplied type, whose virtual address is built from the ThreadSlot
        /// type rather than from the instance.
        /// </summary>
        private class ThreadSlot
            : DefaultSlot
        {
            private Type m_type;

            internal ThreadSlot(IHost host, Type type)
                : base(host)
            {
                m_type = type;
            }
            public override VirtualAddress GetVirtualAddress()
            {
                return new VirtualAddress(typeof(ThreadSlot));
            }
            public override Type GetTypeX() { return m_type; }
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502")]
        public override Slot TryExecuteMethod(VirtualMachine virtualMachine, MethodBase method, CallArgs args)
        {
            if (method.DeclaringType != null)
            {
                string name = method.DeclaringType.FullName;
                // Only the TextInfo static constructor is skipped, yielding a null slot; the
                // checks below read the declaring type again, so reusing name here does not affect
                // them.
                if (name == "System.Globalization.TextInfo")
                {
                    name = method.Name;
                    if (name == ".cctor")
                        return Utility.GetSlotForNull(virtualMachine.SlotFactory);
                }

                if (method.DeclaringType.FullName.Equals("System.AppDomain")
                    && method.Name.Equals("GetId"))
                {
                    return Utility.GetSlotForInteger(virtualMachine.SlotFactory, AppDomain.CurrentDomain.Id);
                }
                else if (method.DeclaringType.FullName.Equals("System.Threading.Thread"))
                {
                    if (method.Name.Equals("get_ManagedThreadId"))
                    {
                        // A fixed id keeps results the same whichever real thread runs the test.
                        return Utility.GetSlotForInteger(virtualMachine.SlotFactory, 1234);
                    }
                    else if (method.Name.Equals("get_CurrentThread"))
                    {
                        // Wraps the real test thread, not an interpreted one.
                        return HostFac.GetSlotForObject(Thread.CurrentThread, null);
                    }
                    else if (method.Name.Equals("get_CurrentCulture"))
                    {
                        // Thread.CurrentCulture.get in mscorlib 4.5.1 loads resources 
                        // from strings. It's a pain!
                        if (!m_fSetCurrentCulture 
                            && method.DeclaringType.Assembly.GetName().Version.Major != typeof(object).Assembly.GetName().Version.Major)
                        {
                            // Taken only while the interpreted code has not set a culture and the
                            // declaring assembly's major version differs from the running
                            // mscorlib's; when both are major version 4, the getter falls through
                            // to the base host.
                            return RealObjectSlot.Create(virtualMachine.Host, Thread.CurrentThread.CurrentCulture);
                        }
                    }
                    else if (method.Name.Equals("GetDomainInternal")
                        || method.Name.Equals("GetFastDomainInternal"))
                    {
                        Slot slot = new AppDomainSlot(this, 1);
                        // On core-system versions the slot is returned but not stored as the
                        // current domain.
                        if (!IsCoreSystem(m_clrVersion))
                        {
                            // MSCORLIB's Thread.Start wants the thread injected into the current AppDomain,
                            // so let's do that.
                            DefaultHostUtility.SetSlotForCurrentAppDomain(virtualMachine, slot);
                        }
                        return slot;
                    }
                    else if (method.Name.Equals("set_CurrentCulture"))
                    {
                        // Don't want to try doing this - too much of a pain for the MSCORLIB 4.5.1 code.
                        m_fSetCurrentCulture = true;
                    }
                }
            }

            // Reached for every unmatched call, including set_CurrentCulture, which only records
            // the flag and is then executed by the base host.
            return base.TryExecuteMethod(virtualMachine, method, args);
        }

        /// <summary>
        /// Every known version must appear in one of the two lists; any other value throws
        /// ArgumentException, so a new ClrVersion member has to be added here.
        /// </summary>
        public static bool IsCoreSystem(ClrVersion clrVersion)
        {
            if (
                   clrVersion == ClrVersion.V2
                || clrVersion == ClrVersion.V35
                || clrVersion == ClrVersion.V35SP1
                || clrVersion == ClrVersion.V40
                || clrVersion == ClrVersion.V45
                || clrVersion == ClrVersion.V451
                || clrVersion == ClrVersion.V451_Debug
                )
            {
                return false;
            }
            else if (
                   clrVersion == ClrVersion.V45_CoreSystem
                || clrVersion == ClrVersion.V451_CoreSystem
                || clrVersion == ClrVersion.V451_CoreSystem_Debug
                )
            {
                return true;
            }
            throw new ArgumentException("Unknown CLR version");
        }

        internal override Assembly ResolveAssemblyNoThrowOnError(AssemblyName name)
        {
            // Passes false to the universe's resolver, which this method's callers rely on for
            // lookups that may fail.
            return m_universe.ResolveAssembly(name, false);
        }

        /// <summary>
        /// Scans the assemblies loaded in the current domain and returns the first whose name
        /// matches the virtual assembly's name as a reference; returns null when none matches.
        /// </summary>
        private System.Reflection.Assembly GetLiveAssembly(Assembly virtualAssembly)
        {
            foreach (var reflectionAssembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (AssemblyName.ReferenceMatchesDefinition(virtualAssembly.GetName(), new AssemblyName(reflectionAssembly.GetName())))
                {
                    return reflectionAssembly;
                }
            }
            return null;
        }

        public Assembly LoadAssemblyFromFile(string fileName)
        {
            // Loading goes straight to the universe, so the assembly becomes visible to later
            // resolution through it; the host loads it too, for host code handed its types.
            System.Reflection.Assembly.LoadFrom(fileName);
            return m_universe.LoadAssemblyFromFile(fileName);
        }
    }
}
