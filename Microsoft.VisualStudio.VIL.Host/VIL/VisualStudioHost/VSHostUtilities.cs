/*
 * Maps between the debugger's Dkm objects and the interpreter's Cor wrappers for app domains and
 * modules, matching app domains by Id and modules by module version Id. A lookup that finds
 * nothing throws instead of returning null, so callers can use the result directly. The resolver
 * extension reaches the runtime instance through the global context, which it casts to
 * VSGlobalContext.
 */
using System;
using Microsoft.VisualStudio.Debugger.DefaultPort;
using Microsoft.VisualStudio.Debugger;
using Microsoft.VisualStudio.Debugger.CallStack;
using Microsoft.VisualStudio.Debugger.Clr;
using Microsoft.VisualStudio.Debugger.Metadata;

using Microsoft.VisualStudio.VIL.Host;
using Microsoft.VisualStudio.VIL.DebuggerHost;

using Ilrun;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
  internal static class VSHostUtilities
  {
    /// <summary>
    /// Finds the module's app domain by Id in the runtime instance, then the module instance inside
    /// that domain by its version Id; a miss at either step throws InterpreterExecutionException.
    /// </summary>
    public static DkmClrModuleInstance GetDkmClrModuleInstance(DkmClrRuntimeInstance runtimeInstance, Module module)
    {
      Microsoft.VisualStudio.Debugger.Clr.DkmClrAppDomain dkmClrAppDomain = runtimeInstance.FindAppDomain(CorDebugUtility.GetAppDomainForModule(module).Id);
      if (dkmClrAppDomain == null)
      {
        throw new InterpreterExecutionException("Unknown app domain");
      }
      Guid moduleVersionId = module.ModuleVersionId;
      Microsoft.VisualStudio.Debugger.Clr.DkmClrModuleInstance clrModuleInstance = dkmClrAppDomain.FindClrModuleInstance(moduleVersionId);
      if (clrModuleInstance == null)
      {
        throw new InterpreterExecutionException("Unknown module");
      }
      return clrModuleInstance;
    }

    public static DkmClrRuntimeInstance GetDkmClrRuntimeInstance(this AssemblyResolver resolver)
    {
      // The cast throws if the resolver's global context is not a VSGlobalContext; a null runtime
      // instance is reported as InvalidOperationException.
      DkmClrRuntimeInstance runtimeInstance = ((VSGlobalContext)resolver.GlobalContext).RuntimeInstance;
      if (runtimeInstance == null)
      {
        throw new InvalidOperationException("GetDkmClrRuntimeInstance cannot be called");
      }
      return runtimeInstance;
    }

    public static DkmClrAppDomain GetAppDomain(DkmStackWalkFrame frame)
    {
      // The null-conditional covers a frame with no instruction address; that case and a module
      // that is not a CLR module both end in the exception below.
      DkmClrModuleInstance dkmClrModuleInstance = frame.InstructionAddress?.ModuleInstance as DkmClrModuleInstance;
      if (dkmClrModuleInstance == null)
      {
        throw new InvalidOperationException("Expecting a frame in a managed module");
      }
      return dkmClrModuleInstance.AppDomain;
    }

    public static CorAppDomain GetCorAppDomain(GlobalContext globalContext, Microsoft.VisualStudio.Debugger.Clr.DkmClrAppDomain appDomain)
    {
      // Linear search over the process's app domains that returns the first one whose Id matches;
      // no match throws ArgumentException.
      foreach (CorAppDomain ad in globalContext.CorProcess.AppDomains)
      {
        if (ad.Id == appDomain.Id)
        {
          return ad;
        }
      }
      throw new ArgumentException("App domain not found", "appDomain");
    }

    public static DkmClrAppDomain GetDkmClrAppDomain(VSGlobalContext globalContext, CorAppDomain appDomain)
    {
      DkmClrAppDomain dkmClrAppDomain = globalContext.RuntimeInstance.FindAppDomain(appDomain.Id);
      if (dkmClrAppDomain == null)
      {
        throw new ArgumentException("DkmClrAppDomain not found", "appDomain");
      }
      return dkmClrAppDomain;
    }

    public static CorModule GetCorModule(GlobalContext globalContext, Microsoft.VisualStudio.Debugger.Clr.DkmClrModuleInstance modInst)
    {
      // Builds a new CorModule around the module instance's ICorDebugModule on each call; the cast
      // throws if the Cor object is some other type.
      return new CorModule((ICorDebugModule)modInst.GetCorObject(), globalContext.CorProcess);
    }

		public static bool IsRealRemoteDebugging(DkmProcess process)
		{
			// A connection counts as remote only when the LocalComputer flag is clear.
			return (process.Connection.Flags & DkmTransportConnectionFlags.LocalComputer) == 0;
		}
  }
}
