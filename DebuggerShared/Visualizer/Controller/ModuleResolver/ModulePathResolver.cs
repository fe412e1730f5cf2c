/*
 * Resolves a module to the path it was reported under, but only when a file exists there;
 * otherwise it reports failure with a null path.
 */
using System.IO;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    /// <summary>
    /// <para> Returns the actual module path. </para>
    /// </summary>
    public class ModulePathResolver : IModulePathResolver
    {
        public bool TryResolveModulePath(ModuleResolveData data, out string resolvedModulePath)
        {
            if (File.Exists(data.ModulePath))
            {
                resolvedModulePath = data.ModulePath;
                return true;
            }

            resolvedModulePath = null;
            return false;
        }
    }
}
