/*
 * Creates the GAC query object by calling CreateAssemblyCache in fusion.dll; PreserveSig=false
 * turns a failing HRESULT into an exception instead of a null result.
 */
using System.Runtime.InteropServices;

namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost.GAC.Fusion
{
    /// <summary>
    /// wrapper around the Fusion APIs for accessing the GAC
    /// </summary>
    static class AssemblyCache
    {
        /// <summary>
        /// create an assembly cache object. The instance can then be used to query the GAC for assembly
        /// information
        /// </summary>
        internal static IAssemblyCache CreateAssemblyCache()
        {
            IAssemblyCache assemblyCache;
            CreateAssemblyCache(out assemblyCache, 0);
            return assemblyCache;
        }

        /// <summary>
        /// SetLastError keeps the Win32 error for Marshal.GetLastWin32Error after the call.
        /// </summary>
        [DllImport("fusion.dll",EntryPoint = "CreateAssemblyCache", SetLastError = true, PreserveSig=false)]
        static extern private void CreateAssemblyCache(
            out IAssemblyCache ppAsmCache,
            uint dwReserved
            );
    }
}
