/*
 * Finds a module's DLL from its PDB path by taking the DLL to sit next to the PDB under the same
 * name, and caches each success so later lookups skip the file checks.
 */
using System.Collections.Generic;
using System.IO;
using DataValueSharedInterfaces;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    /// <summary>
    /// Resolve module by PDB path
    /// </summary>
    public class PdbPathResolver : IModulePathResolver
    {
        /// <summary>
        /// Keyed by PDB path and holding the resolved DLL path; failures are not stored, so a
        /// missing DLL is probed again on every call.
        /// </summary>
        private readonly Dictionary<string, string> _moduleToPdbPaths = new Dictionary<string, string>();

        public bool TryResolveModulePath(ModuleResolveData data, out string resolvedModulePath)
        {
            resolvedModulePath = GetModuleByPdb(data.PdbPath);
            if (resolvedModulePath == null)
            {
                Logger.SolvaVex.WarnFormat("Failed to locate DLL by PDB: {0}", data.PdbPath);
                return false;
            }

            _moduleToPdbPaths[data.PdbPath] = resolvedModulePath;
            return true;
        }

        private string GetModuleByPdb(string pdbPath)
        {
            string retModulePath = null;

            // A null or empty PDB path yields null, which TryResolveModulePath logs and reports as
            // failure.
            if (!string.IsNullOrEmpty(pdbPath))
            {
                retModulePath = _moduleToPdbPaths.GetValueOrFallback(pdbPath, null);
                if (retModulePath == null)
                {
                    retModulePath = LocateMatchingDllByPdb(pdbPath);
                }
            }
            return retModulePath;
        }

        private string LocateMatchingDllByPdb(string pdbPath)
        {
            string retModulePath = null;

            if (pdbPath != null && File.Exists(pdbPath))
            {
                Logger.SolvaVex.DebugFormat("Failed to locate DLL path of loaded module but PDB was found at: {0}. ", pdbPath);
                // Only the extension changes, so App.pdb maps to App.dll in the same folder, and
                // both files must exist.
                var matchingDllPath = Path.ChangeExtension(pdbPath, "dll");
                if (File.Exists(matchingDllPath))
                {
                    Logger.SolvaVex.DebugFormat("DLL was found based on PDB at: {0}. ", matchingDllPath);
                    retModulePath = matchingDllPath;
                }
            }
            return retModulePath;
        }
    }
}
