/*
 * Treats a module as resolved, with no path, when its process is debugged in a case this code does
 * not support: a remote process not using the Windows Phone 8 debug engine, or a process using an
 * unsupported debug engine.
 */
using SolvaVex.Infrastructure.Common;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    class NotSupportedProcessResolver : IModulePathResolver
    {
        public bool TryResolveModulePath(ModuleResolveData data, out string resolvedModulePath)
        {
            // The output stays null in every case, so a true result carries no path.
            resolvedModulePath = null;

            DebugProcess process = Package.VisualizerShared.DebugController.FindDebuggedProcess(data.ProcessId);
            if (process == null)
                return false;

            if (IsUnsupportedRemoteDebuggingScenario(data.ProcessId))
            {
                return true;
            }

            return process.IsUsingUnsupportedDebugEngine();
        }

        internal static bool IsUnsupportedRemoteDebuggingScenario(int processId)
        {
            DebugProcess process = Package.VisualizerShared.DebugController.FindDebuggedProcess(processId);

            return process != null && process.IsRemoteProcess && !process.UsesDebugEngine(Consts.DebugEngineGuids.WindowsPhone8);
        }
    }
}
