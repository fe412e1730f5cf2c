/*
 * Maps a module of a Windows Phone 8 process to the matching file in the installed SDK's reference
 * assemblies folder. The constructor asks the provider once for every WindowsPhoneSdk value and
 * caches the folders it finds. TryResolveModulePath then gets the process's SDK through
 * DebugController and passes the module to TryResolve. TryResolve searches the cached folder by
 * file name and, for SDK 8.1 only, falls back to an exe next to the module's pdb.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using static DebuggerShared.Package.VisualizerShared;

namespace DebuggerShared.Visualizer.Controller.ModuleResolver
{
    public class WindowsPhoneSdk8PathResolver : WindowsPhonePathResolverBase
    {
        private readonly Dictionary<WindowsPhoneSdk, DirectoryInfo> _sdkDirectories;

        public WindowsPhoneSdk8PathResolver(IWindowsPhoneReferenceAssembliesProvider locationsProvider)
            : base(SolvaVex.Infrastructure.Common.Consts.DebugEngineGuids.WindowsPhone8)
        {
            _sdkDirectories = GetInstalledSdkLocations(locationsProvider);
        }

        private Dictionary<WindowsPhoneSdk, DirectoryInfo> GetInstalledSdkLocations(IWindowsPhoneReferenceAssembliesProvider provider)
        {
            // Every enum value is tried, Unknown included, and SDKs with no folder are left out,
            // so a later lookup can miss.
            return Enum.GetValues(typeof(WindowsPhoneSdk))
                .Cast<WindowsPhoneSdk>()
                .Select(sdk =>
                {
                    DirectoryInfo info;
                    var exists = provider.TryGetWindowsPhoneSdkLocation(sdk, out info);

                    return new { Sdk = sdk, Exists = exists, Location = info };
                })
                .Where(arg => arg.Exists)
                .ToDictionary(key => key.Sdk, value => value.Location);
        }

        public override bool TryResolveModulePath(ModuleResolveData data, out string resolvedModulePath)
        {
            resolvedModulePath = null;

            var processId = data.ProcessId;
            var sdk = DebugController.GetWindowsPhoneSdk(processId);

            // Unknown stops here before any folder is searched.
            if (sdk == WindowsPhoneSdk.Unknown)
            {
                return false;
            }

            var result = TryResolve(sdk, data);
            if (result != null)
            {
                resolvedModulePath = result.FullName;
                return true;
            }

            return false;
        }

        private FileSystemInfo TryResolve(WindowsPhoneSdk sdk, ModuleResolveData data)
        {
            var moduleName = Path.GetFileName(data.ModulePath);
            // Names ending in .winmd are kept; other names lose their last extension and gain
            // .dll. So "mscorlib.ni.dll" becomes "mscorlib.dll" and "App.exe" becomes "App.dll".
            if (!moduleName.EndsWith(".winmd", StringComparison.InvariantCultureIgnoreCase))
            {
                moduleName = Path.GetFileNameWithoutExtension(moduleName);
                moduleName = Path.ChangeExtension(moduleName, ".dll");
            }

            DirectoryInfo sdkDirectory;
            // Only the top level of the folder is searched, and the name comparison ignores case.
            var resolvedModule = _sdkDirectories.TryGetValue(sdk, out sdkDirectory)
                ? sdkDirectory.EnumerateFiles().FirstOrDefault(info => info.Name.Equals(moduleName, StringComparison.OrdinalIgnoreCase))
                : null;
            if (resolvedModule == null)
            {
                // Example: with PdbPath C:\out\App.pdb, the fallback returns C:\out\App.exe if
                // that file exists.
                if (sdk == WindowsPhoneSdk.Sdk81)
                {
                    if (data.PdbPath != null)
                    {
                        var withExeExtension = Path.ChangeExtension(data.PdbPath, ".exe");
                        if (File.Exists(withExeExtension))
                        {
                            return new FileInfo(withExeExtension);
                        }
                    }
                }
            }
            return resolvedModule;
        }
    }
}
