/*
 * Supplies host-specific option values to the interpreter and recognizes the debugger visualizer
 * assembly by its full display name. The override reports false for throwing field access
 * exceptions on ICorDebug failures.
 */
using System;

using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.VisualStudio.VIL.Host;
using Microsoft.VisualStudio.VIL.DebuggerHost;

namespace Microsoft.VisualStudio.VIL.VisualStudioHost
{
  class VSOptions : Options
  {
    internal override bool ThrowFieldAccessExceptionOnICorDebugFailures
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// Compares the assembly's full name, so version, culture and public key token all have to
    /// match.
    /// </summary>
    internal static bool IsCollectionVisualizerAssembly(Assembly assembly)
    {
      return IsCollectionVisualizerAssembly(assembly.GetName().FullName);
    }

    internal static bool IsCollectionVisualizerAssembly(string assemblyName)
    {
      // Fixed list of known full names; only the Version part differs between them.
      string vs2010 = "Microsoft.VisualStudio.DebuggerVisualizers, Version=9.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
      string vs2012 = "Microsoft.VisualStudio.DebuggerVisualizers, Version=10.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
      string vs2012Update2 = "Microsoft.VisualStudio.DebuggerVisualizers, Version=11.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
      string vs2013 = "Microsoft.VisualStudio.DebuggerVisualizers, Version=12.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
      string vs2015 = "Microsoft.VisualStudio.DebuggerVisualizers, Version=14.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";
      // This entry takes its version from the running host's assembly version, so the current
      // release matches without another constant.
      string vsCurrent = "Microsoft.VisualStudio.DebuggerVisualizers, Version=" + VisualStudioVersionInfo.VSAssemblyVersion + ", Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a";

      // String.Equals is ordinal and case-sensitive here, so any difference in spacing or casing
      // gives false.
      if (assemblyName.Equals(vs2010) || assemblyName.Equals(vs2012) || assemblyName.Equals(vs2012Update2) || assemblyName.Equals(vs2013)
        || assemblyName.Equals(vs2015) || assemblyName.Equals(vsCurrent))
      {
        return true;
      }

      return false;
    }

  }
}
