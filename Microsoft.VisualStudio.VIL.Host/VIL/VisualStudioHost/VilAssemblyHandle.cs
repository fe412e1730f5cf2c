/*
 * Reference-counts holds on one assembly: the internal constructor starts a fresh Shared counter,
 * Copy makes another handle sharing it, and every constructor call increments that count. Each
 * handle's Dispose decrements it once, and the handle that brings it to zero calls
 * InternalReleaseAssembly on the type system.
 */
using System;
using System.Globalization;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Evaluation;
using Microsoft.VisualStudio.VIL.DebuggerHost;
using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
    /// <summary>
    /// A counted hold on a synthetic assembly VilTypeSystem loaded; the assembly is unloaded when
    /// the last copy is disposed.
    /// </summary>
    public sealed class VilAssemblyHandle : IDisposable
    {
        private sealed class Shared
        {
            internal int Count;
        }

        private readonly VilTypeSystem m_typeSystem;
        private readonly Shared m_shared;
        /// <summary>
        /// Makes Dispose idempotent per handle, so disposing one copy twice cannot take the shared
        /// count down on behalf of another copy.
        /// </summary>
        private bool m_fDisposed;

        internal VilAssemblyHandle(VilTypeSystem typeSystem, Assembly assembly)
            : this(typeSystem, assembly, new Shared())
        {
        }

        private VilAssemblyHandle(VilTypeSystem typeSystem, Assembly assembly, Shared shared)
        {
            m_typeSystem = typeSystem;
            Assembly = assembly;
            m_shared = shared;
            m_shared.Count++;
        }

        public Assembly Assembly { get; }

        internal VilAssemblyHandle Copy()
        {
            return new VilAssemblyHandle(m_typeSystem, Assembly, m_shared);
        }

        public void Dispose()
        {
            if (m_fDisposed)
            {
                return;
            }
            m_fDisposed = true;
            // Example: a handle plus one Copy gives count 2; disposing either leaves 1, and
            // disposing the other reaches 0 and releases the assembly.
            if (--m_shared.Count == 0)
            {
                m_typeSystem.InternalReleaseAssembly(Assembly);
            }
        }
    }
}
