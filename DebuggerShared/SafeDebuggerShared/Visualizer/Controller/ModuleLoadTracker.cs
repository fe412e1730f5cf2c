/*
 * Records the file paths of modules loaded in each debugged process and finds loaded assemblies by
 * simple name. Start subscribes to the IDE's debugger events. Each module load is passed through a
 * chain of path resolvers and stored per process id, and leaving debugging for design mode clears
 * everything. The first lookup in each debugging session also collects the modules of all current
 * processes; for phone processes it collects the SDK's DLLs and winmd file instead. ModuleLoaded
 * fires once for every path added.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DataValueSharedInterfaces;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Visualizer.Controller.ModuleResolver;
using EnvDTE;
using Microsoft.VisualStudio.Debugger.Interop;
using SolvaVex.Infrastructure.Common.Services;

namespace SafeDebuggerShared.Visualizer.Controller
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleLoadTracker : IStartable
    {

        /// <summary>
        /// Tried in order, and the first resolver that succeeds supplies the path.
        /// </summary>
        private readonly IEnumerable<IModulePathResolver> _pathResolvers;
        private readonly WindowsPhone8ReferenceAssembliesProvider _assembliesProvider;
        private readonly WindowsPhoneSdkWinmdFinder _winmdFinder;
        /// <summary>
        /// Maps a process id to its module paths. The sets ignore case, so one path differing only
        /// in case is stored once per process.
        /// </summary>
        private readonly Dictionary<int, HashSet<string>> _modulesPerProcess = new Dictionary<int, HashSet<string>>();
        /// <summary>
        /// True at start and again after design mode is entered; the first lookup while debugging
        /// sets it to false.
        /// </summary>
        private bool _isFirstRequestSinceStartedDebugging = true;
        /// <summary>
        /// Caches file names without extension per full path; cleared together with the modules.
        /// </summary>
        private Dictionary<string, string> _assemblyPathToAssemblyName = new Dictionary<string, string>();

        /// <summary>
        /// Empty delegate so AddModule can raise it without a null check.
        /// </summary>
        public event EventHandler ModuleLoaded = delegate { };

        [ImportingConstructor]
        public ModuleLoadTracker(WindowsPhone8ReferenceAssembliesProvider assembliesProvider, WindowsPhoneSdkWinmdFinder winmdFinder)
        {
            try
            {
                _assembliesProvider = assembliesProvider;
                _winmdFinder = winmdFinder;
                try
                {
                    // The phone SDK resolvers come before the general module and PDB resolvers, so
                    // they get the first chance at a module.
                    _pathResolvers = new List<IModulePathResolver>
                    {
                        new WindowsPhoneSdk7PathResolver(),
                        new WindowsPhoneSdk8PathResolver(assembliesProvider),
                        new NotSupportedProcessResolver(), new ModulePathResolver(),
                        new PdbPathResolver()
                    };
                }
                catch (Exception ex)
                {
                    ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(ex.Message, ex);
                }
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public void Start()
        {
            // Module loads are only recorded after Start has subscribed these handlers.
            VisualStudioEvents.ModuleLoadedInDebugger += OnModuleLoaded;
            VisualStudioEvents.PreviewDebuggerEnterDesignMode += OnPreviewEnterDesignMode;
            VisualStudioEvents.DebuggerEnterDesignMode += OnDebugDesignMode;
        }

        public bool CanWaitForIdle { get { return false; } }

        private void OnDebugDesignMode(object sender, DebugModeChangedEventArgs e)
        {
            // Makes the next lookup collect the modules of all processes again.
            _isFirstRequestSinceStartedDebugging = true;
        }

        private void OnPreviewEnterDesignMode(object sender, DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            // Runs before the design-mode event, so the data is cleared on the same transition
            // that re-arms the first-lookup pass.
            _modulesPerProcess.Clear();
            _assemblyPathToAssemblyName.Clear();
        }

        public IEnumerable<string> GetLoadedAssemblies(string simpleAssemblyName)
        {
            // May fill the per-process sets before they are searched.
            LoadPreloadedAssemblies();

            // Distinct yields a path shared by several processes only once. The search is lazy and
            // runs only when the result is enumerated.
            foreach (string loadedAssembly in _modulesPerProcess.Values.SelectMany(s => s).Distinct())
            {
                // Matches ignoring case; for example, "system.core" matches a path ending in
                // "System.Core.dll".
                if (String.Equals(GetFileNameWithoutExtensionMemoized(loadedAssembly), simpleAssemblyName,
                    StringComparison.InvariantCultureIgnoreCase))
                    yield return loadedAssembly;
            }
        }

        private string GetFileNameWithoutExtensionMemoized(string assembliesFullPath)
        {
            // Uses the full path as the cache key and computes the name with
            // GetFileNameWithoutExtensionSafe.
            return _assemblyPathToAssemblyName.GetOrCreateValue(assembliesFullPath,
                GetFileNameWithoutExtensionSafe);
        }

        private string GetFileNameWithoutExtensionSafe(string path)
        {
            try
            {
                return System.IO.Path.GetFileNameWithoutExtension(path);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Invalid path - " + path, e);
                // The full path stands in as the name, so it only matches a request for that exact
                // string.
                return path;
            }
        }

        private void LoadPreloadedAssemblies()
        {
            var debugger = VisualizerShared.DebugController;

            // Runs once per session and only outside design mode. The flag is cleared before the
            // work starts, so a pass that stops partway is not repeated.
            if (_isFirstRequestSinceStartedDebugging && VisualStudioServices.DteDebugger.CurrentMode != dbgDebugMode.dbgDesignMode)
            {
                _isFirstRequestSinceStartedDebugging = false;
                using (var timer = new TraceStopWatch("LoadAssembliesPreloadedByVSHostingProcess"))
                {
                    // Processes using an unsupported debug engine are skipped.
                    var loadProcessModules = debugger.GetLoadedProcesses().Where(p => !p.IsUsingUnsupportedDebugEngine()).Select(p => new { p.ProcessId, Modules = GetModules(p) }).ToList();
                    Logger.SolvaVex.InfoFormat("Loading {0} modules that were loaded on first break state since we started debugging.", loadProcessModules.SelectMany(p => p.Modules).ToList().Count);
                    foreach (var proc in loadProcessModules)
                    {
                        foreach (var module in proc.Modules)
                        {
                            AddModule(module, proc.ProcessId);
                        }
                    }
                }
            }
        }

        private void OnModuleLoaded(object sender, ModuleLoadedInDebuggerEventArgs e)
        {
            // Module loads reported while in design mode are ignored.
            if (VisualStudioServices.DteDebugger.CurrentMode == dbgDebugMode.dbgDesignMode)
            {
                return;
            }

            var data = new ModuleResolveData
            {
                ProcessId = (int)e.ProcessID,
                ModulePath = e.ModulePath,
                PdbPath = e.SymbolsPath
            };

            // Modules that no resolver can place are not recorded, but they are still logged.
            var modulePath = ResolveModulePath(data);
            if (modulePath != null)
            {
                AddModule(modulePath, (int)e.ProcessID);
            }

            Logger.SolvaVex.InfoFormat("Loaded module - Path: {0}, IsUserCode: {1}, Message: {2}",
                e.ModulePath, e.IsUserCode, e.ModuleLoadMessage);
        }

        private void AddModule(string modulePath, int processID)
        {
            GetModulesList(processID).Add(modulePath);
            ModuleLoaded(this, EventArgs.Empty);
        }

        private HashSet<string> GetModulesList(int processID)
        {
            // An unseen process id gets a new case-insensitive set.
            return _modulesPerProcess.GetOrCreateValue(processID, _ => new HashSet<string>(StringComparer.InvariantCultureIgnoreCase));
        }

        private string ResolveModulePath(ModuleResolveData data)
        {
            foreach (var resolver in _pathResolvers)
            {
                string resolve;
                // Later resolvers are not asked once one succeeds.
                if (resolver.TryResolveModulePath(data, out resolve))
                    return resolve;
            }

            return null;
        }

        private IEnumerable<string> GetModules(DebugProcess p)
        {
            var sdkVersion = p.WindowsPhoneSdkVersion;
            // A process without a phone SDK contributes its own module paths.
            if (sdkVersion == WindowsPhoneSdk.Unknown)
                return p.Modules.Select(m => m.GetModulePath());

            System.IO.DirectoryInfo sdkLocation;
            // An SDK whose location cannot be found contributes nothing.
            if (!_assembliesProvider.TryGetWindowsPhoneSdkLocation(sdkVersion, out sdkLocation))
                return Enumerable.Empty<string>();

            try
            {
                // A phone process contributes the DLLs at the top level of the SDK folder, plus
                // the winmd path.
                var enumerateFiles = sdkLocation.EnumerateFiles("*.dll").Select(f => f.FullName);
                var systemAssembliesFile = _winmdFinder.GetPhoneWinmdFile(sdkVersion);
                return enumerateFiles.Append(systemAssembliesFile);
            }
            catch (Exception e)
            {
                // The error is logged without UI, and the process then contributes no modules.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to get phone .net framework files", e);
                return Enumerable.Empty<string>();
            }
        }

        public string GetModulePath(IDebugStackFrame2 vsStackFrame2)
        {
            // Unsupported engines give no module, so null is returned.
            var vsModule = vsStackFrame2.GetModule();
            if (vsModule == null)
            {
                Logger.SolvaVex.Warn("Unable to extract module from stackFrame, this may be an unsupported debug-engine (e.g. Xamarin)");
                return null;
            }

            var modulePath = vsModule.GetModulePath();
            // The module's symbol location is passed to the resolvers as the PDB path.
            var pdbPath = vsModule.GetModuleInfo().m_bstrUrlSymbolLocation;
            IDebugProcess2 process;
            // The process id is reached through the frame's thread, then its program, then its
            // process.
            vsStackFrame2.GetThread().GetProgram().GetProcess(out process);

            var data = new ModuleResolveData
            {
                ProcessId = (int)process.GetProcessId(),
                ModulePath = modulePath,
                PdbPath = pdbPath
            };

            return ResolveModulePath(data);
        }
    }
}
