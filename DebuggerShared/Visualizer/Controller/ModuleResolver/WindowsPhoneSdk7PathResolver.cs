/*
 * Resolver for Windows Phone 7 processes that never supplies a path: it returns true when the
 * process uses the Windows Phone 7 debug engine and always leaves resolvedModulePath null.
 */
using static SolvaVex.Infrastructure.Common.Consts;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    public class WindowsPhoneSdk7PathResolver : WindowsPhonePathResolverBase
    {
        public WindowsPhoneSdk7PathResolver() : base(DebugEngineGuids.WindowsPhone7) { }

        public override bool TryResolveModulePath(ModuleResolveData data, out string resolvedModulePath)
        {
            resolvedModulePath = null;

            return IsWindowsPhoneProcess(data.ProcessId);
        }
    }
}
