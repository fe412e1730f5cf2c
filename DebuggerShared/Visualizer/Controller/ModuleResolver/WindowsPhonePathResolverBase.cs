/*
 * Shared base for Windows Phone module path resolvers: it stores the debug engine GUID each
 * subclass passes in and lets subclasses test a process id against that engine through
 * DebugController.
 */
using System;
using static SolvaVex.Infrastructure.Common.Consts;
using static DebuggerShared.Package.VisualizerShared;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    public abstract class WindowsPhonePathResolverBase : IModulePathResolver
    {
        public Guid DebugEngineGuid { get; private set; }

        protected WindowsPhonePathResolverBase(Guid debugEngineGuid)
        {
            DebugEngineGuid = debugEngineGuid;
        }

        public abstract bool TryResolveModulePath(ModuleResolveData data, out string resolvedModulePath);

        protected bool IsWindowsPhoneProcess(int processId)
        {
            return DebugController.UsesDebugEngine(processId, DebugEngineGuid);
        }
    }
}
