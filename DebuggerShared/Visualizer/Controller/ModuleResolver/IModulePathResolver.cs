/*
 * Try-pattern lookup of a module file path, where false means no path was resolved.
 */
namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    public interface IModulePathResolver
    {
        bool TryResolveModulePath(ModuleResolveData data, out string resolvedModulePath);
    }
}
