/*
 * Finds, from whatever a caller holds (a debuggee value, an app domain, an LMR type or method, or a
 * slot), the per-domain pieces of the debugger host: the domain's assembly resolver (the type
 * universe), its host and slot factory, and the process-wide GlobalContext. Every LMR entity
 * belongs to the universe that created it, and each app domain has exactly one such universe.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection.Adds;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal static class Plumbing
    {
        internal static AssemblyResolver GetAssemblyResolver(CorAppDomain appDomain)
        {
            return appDomain.Process.GlobalContext.GetVirtualAppDomain(appDomain).AssemblyResolver;
        }

        internal static AssemblyResolver GetAssemblyResolver(ICorValue value)
        {
            return GetAssemblyResolver(value.AppDomain);
        }

        internal static AssemblyResolver GetAssemblyResolver(Type type)
        {
            return (AssemblyResolver)LmrPlumbing.GetTypeUniverseForType(type);
        }

        internal static GlobalContext GetGlobalContext(CorAppDomain appDomain)
        {
            return appDomain.Process.GlobalContext;
        }

        internal static GlobalContext GetGlobalContext(ICorValue value)
        {
            return GetGlobalContext(value.AppDomain);
        }

        internal static GlobalContext GetGlobalContext(Type type)
        {
            return GetAssemblyResolver(type).GlobalContext;
        }

        internal static GlobalContext GetGlobalContext(MethodBase method)
        {
            return ((AssemblyResolver)LmrPlumbing.GetTypeUniverseForMethod(method)).GlobalContext;
        }

        internal static GlobalContext GetGlobalContext(Slot slot)
        {
            return GetGlobalContext(slot.GetTypeX());
        }

        internal static IHost GetIHost(CorAppDomain appDomain)
        {
            return appDomain.Process.GlobalContext.GetVirtualAppDomain(appDomain).Host;
        }

        internal static ISlotFactory GetSlotFactory(Type type)
        {
            return GetAssemblyResolver(type).Host.SlotFactory;
        }
    }
}

namespace Ilrun
{
    /// <summary>
    /// HRESULT helpers: failure is the sign bit, as in the SUCCEEDED/FAILED macros.
    /// </summary>
    internal static class HRUtility
    {
        internal static bool Failed(HResult hr)
        {
            return (int)hr < 0;
        }

        internal static HResult GetHRForException(Exception e)
        {
            return (HResult)Marshal.GetHRForException(e);
        }

        internal static Exception GetExceptionForHR(HResult hr)
        {
            return new Microsoft.VisualStudio.VIL.DebuggerHost.CorDebugFailureException(hr);
        }
    }
}
