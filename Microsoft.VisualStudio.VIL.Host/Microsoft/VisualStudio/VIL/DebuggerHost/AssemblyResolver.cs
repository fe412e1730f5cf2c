#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Reflection.Adds;
using System.Text;
using Ilrun;
using Microsoft.MetadataReader;
using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
using AssemblyContentType = Microsoft.VisualStudio.Debugger.Metadata.AssemblyContentType;
using AssemblyName = Microsoft.VisualStudio.Debugger.Metadata.AssemblyName;
using Module = Microsoft.VisualStudio.Debugger.Metadata.Module;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    #region AssemblyResolver
    
    internal class AssemblyResolver : CachedTypeUniverse, IDisposable
    {
        public readonly GlobalContext GlobalContext;

        private ReflectionFactory m_factory;
        private CorAppDomain m_appDomain;

        // Cached LMR assemblies, for frequently needed assemblies.
        private Assembly m_mscorlib;
        private Assembly m_intrinsicMethods;
        private Type m_intrinsicMethodsType;

        private DefaultHost m_host;

        // Set once Dispose has run.
        private bool m_fDisposed;

        #region Properties
        public bool IsDisposed { get { return m_fDisposed; } }
        public CorAppDomain AppDomain { get { return m_appDomain; } }
        public DefaultHost Host { get { return m_host; } internal set { m_host = value; } }
        #endregion Properties

        // Guards the pending module lists.
        private object m_lock = new object();

        /// <summary>
        /// Modules whose load has been reported but not yet processed.
        /// </summary>
        private Dictionary<CorModule, object> m_pendingLoadModules = new Dictionary<CorModule, object>();

        /// <summary>
        /// Modules whose metadata has changed and still needs to be reloaded.
        /// </summary>
        private Dictionary<CorModule, object> m_pendingUpdateModules = new Dictionary<CorModule, object>();

        // Cache of resolved LMR assemblies.
        private readonly Dictionary<CorAssembly, DebuggerAssembly> m_assemblies =
            new Dictionary<CorAssembly, DebuggerAssembly>();

        // Cache of all LMR assemblies created in this debugging session, by name.
        private readonly Dictionary<AssemblyName, Assembly> m_dict =
            new Dictionary<AssemblyName, Assembly>(new AssemblyNameComparer());

        private readonly Dictionary<Guid, CorModule> m_corModuleMap = new Dictionary<Guid, CorModule>();

        // Assemblies synthetically created on our side that do not correpond directly to a CorAssembly in the debuggee, e.g. mscorlib,
        // Windows.Foundation, etc. 
        private List<Assembly> m_syntheticallyLoadedAssemblies = new List<Assembly>();

        // Synthetic assemblies that need to be considered for unloading.
        private List<Assembly> m_unloadableAssemblies = new List<Assembly>();

        // Mapping from known types to some module that contains a definition for it (if it could be found).
        private KnownTypeResolution[] m_knownTypeResolutions = new KnownTypeResolution[KnownTypeMap.Count];

        #region Construction for testing versus use as the LMR ICE

        internal AssemblyResolver(CorAppDomain appDomain, GlobalContext context)
        {
            GlobalContext = context;

            m_appDomain = appDomain;

            m_factory = new ReflectionFactory();
        }

        #endregion Construction

        #region Disposing the AssemblyResolver

        /// <summary>
        /// Disposes the assemblies and modules created for this app domain and drops the cached references.
        /// Calling it more than once has no effect.
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly")]
        public void Dispose()
        {
            if (m_fDisposed == false)
            {
                m_fDisposed = true;

                foreach (DebuggerAssembly debuggerAssembly in this.m_assemblies.Values)
                {
                    debuggerAssembly.Dispose();
                }

                foreach (Assembly import in this.m_syntheticallyLoadedAssemblies)
                {
                    // Don't dispose the intrinsic methods assembly.
                    if (import != m_intrinsicMethods)
                    {
                        foreach (Module module in import.GetModules())
                        {
                            IDisposable disposableModule = module as IDisposable;

                            if (disposableModule != null)
                            {
                                disposableModule.Dispose();
                            }
                        }
                    }
                }

                m_mscorlib = null;
                m_intrinsicMethodsType = null;
                m_intrinsicMethods = null;
            }
        }

        #endregion Disposing

        #region Loading synthetic assemblies

        /// <summary>
        /// Loads a synthetic assembly, one that does not appear in the debuggee, from a file.
        /// </summary>
        /// <param name="path">Path of the assembly file.</param>
        /// <returns></returns>
        public Assembly LoadAssemblyFromFile(string path)
        {
            MetadataFile import = new MetadataDispenser().OpenFileAsFileMapping(path);

            return CreateAssembly(path, import, false);
        }

        /// <summary>
        /// Loads a synthetic assembly from metadata in native memory. When fAllowUnload is true,
        /// the assembly can later be unloaded with UnloadAssembly.
        /// </summary>
        public Assembly LoadAssemblyFromNativeMemory(IntPtr memory, int size, object memoryOwner, bool fAllowUnload = false)
        {
            MetadataFile import = new MetadataDispenser().OpenFromNativeMemory(memory, size, memoryOwner);

            return CreateAssembly("<Unknown>", import, fAllowUnload);
        }

        /// <summary>
        /// Loads a synthetic assembly from a byte array. When fAllowUnload is true,
        /// the assembly can later be unloaded with UnloadAssembly.
        /// </summary>
        public Assembly LoadAssemblyFromBytes(byte[] bytes, bool fAllowUnload = false)
        {
            MetadataFile import = new MetadataDispenser().OpenFromByteArray(bytes);

            return CreateAssembly("<Unknown>", import, fAllowUnload);
        }

        public Assembly GetIntrinsicMethodsAssembly()
        {
            if (m_intrinsicMethods == null)
            {
                MetadataFile import = this.GlobalContext.GetIntrinsicMethodsAssemblyFile();

                m_intrinsicMethods = AssemblyFactory.CreateAssembly(this, import, m_factory, "<Unknown>");

                OnNewAssemblyLoad(null, m_intrinsicMethods);

                m_syntheticallyLoadedAssemblies.Add(m_intrinsicMethods);
            }

            return m_intrinsicMethods;
        }

        public Type GetIntrinsicMethodsType()
        {
            if (m_intrinsicMethodsType == null)
            {
                m_intrinsicMethodsType = GetIntrinsicMethodsAssembly().GetType("Microsoft.VisualStudio.Debugger.Clr.IntrinsicMethods", true);
            }

            return m_intrinsicMethodsType;
        }

        public void UnloadAssembly(Assembly assembly)
        {
            if (m_unloadableAssemblies.Contains(assembly) == false)
            {
                // Implicit no-op - the assembly stays loaded.
                return;
            }

            UnloadAssemblyInternal(assembly);
        }
        #endregion Loading synthetic assemblies

        #region Resolving from CorModule

        /// <summary>
        /// This guy doesn't know if an assembly is dynamic or not. It just takes calculated things, looks
        /// them up or creates them, and hands them back. ResolveModule is called when debug functionality
        /// wants to "realize" an LMR module corresponding to a CorModule in the debuggee context.
        /// </summary>
        /// <param name="module"></param>
        public Module ResolveModule(CorModule module)
        {
            // Find the assembly given the corModule
            DebuggerAssembly debuggerAssembly = GetDebuggerAssembly(module, fCreate: false);

            if (debuggerAssembly == null)
            {
                throw this.GlobalContext.GetExceptionForFailedModuleResolution(module.Name);
            }

            debuggerAssembly.TryResolve();

            Module result = debuggerAssembly.GetResolvedModule(module);

            if (result != null)
            {
                return result;
            }

            throw this.GlobalContext.GetExceptionForFailedModuleResolution(module.Name);
        }

        /// <summary>
        /// Get an LMR module from an MVID.
        /// </summary>
        /// <param name="mvid">MVID of module.</param>
        /// <returns>LMR module.</returns>
        public Module ResolveModule(Guid mvid)
        {
            CorModule corModule;

            if (m_corModuleMap.TryGetValue(mvid, out corModule))
            {
                return this.ResolveModule(corModule);
            }

            // Synthetic assemblies and their modules are always available.
            foreach (Assembly syntheticAssembly in m_syntheticallyLoadedAssemblies)
            {
                foreach (Module module in syntheticAssembly.GetModules())
                {
                    if (module.ModuleVersionId == mvid)
                    {
                        return module;
                    }
                }
            }

            throw new ModuleResolutionFailureException();
        }

        #endregion

        #region Other API methods

        /// <summary>
        /// Tries to get the CorModule for the LMR module from the cache. If not, null.
        /// </summary>
        /// <param name="scope"></param>
        /// <returns></returns>
        public CorModule TryGetCorModule(Module scope)
        {
            Guid mvid = scope.ModuleVersionId;

            CorModule corModule;
            if (!m_corModuleMap.TryGetValue(mvid, out corModule))
            {
                return null;
            }

            return corModule;
        }

        public MetadataFile GetMetadataForModule(Module module)
        {
            return ((MetadataOnlyModule)module).RawMetadata;
        }

        /// <summary>
        /// Mainly useful for communicating Cor notifications about module load. If the module can be
        /// associated with a DebuggerAssembly already, or is not initialized at the moment, or is not
        /// really in suitable state to be resolved, this information will be filtered out at a later time.
        /// </summary>
        public void OnModuleLoad(CorModule module)
        {
            lock (m_lock)
            {
                m_pendingLoadModules.Add(module, null);
            }
        }
        public void OnModuleUnload(CorModule module)
        {
            lock (m_lock)
            {
                m_pendingLoadModules.Remove(module);
                m_pendingUpdateModules.Remove(module);
            }
        }

        public void OnModuleModified(CorModule modifiedModule)
        {
            lock (m_lock)
            {
                if ((m_pendingLoadModules.ContainsKey(modifiedModule) == false) && (m_pendingUpdateModules.ContainsKey(modifiedModule) == false))
                {
                    m_pendingUpdateModules.Add(modifiedModule, null);
                }
            }
        }

        public void OnBinaryLoaded(CorModule module)
        {
            Module result = null;
            DebuggerAssembly debuggerAssembly = GetDebuggerAssembly(module, fCreate: true);

            if (debuggerAssembly != null)
            {
                result = debuggerAssembly.GetResolvedModule(module);
            }

            if (result != null)
            {
                DebuggerMetadataFile dmf = ((MetadataOnlyModule)result).RawMetadata as DebuggerMetadataFile;

                if (dmf != null)
                {
                    dmf.OnManagedBinaryLoaded();
                }
            }
            else
            {
                LoadOrUpdateModule(module);
            }
        }

        /// <summary>
        /// Process any pending loaded modules.
        /// Checks if we already have a debugger assembly for this CorAssembly, and if not
        /// it creates a new assembly.
        /// If the assembly exists, it will go ahead and update the module on file we have
        /// for this module.
        /// </summary>
        public void ProcessPendingModules()
        {

            Dictionary<CorModule, object> newModules = null;
            Dictionary<CorModule, object> updatedModules = null;

            lock (m_lock)
            {
                if (m_pendingLoadModules.Count > 0)
                {
                    newModules = m_pendingLoadModules;

                    m_pendingLoadModules = new Dictionary<CorModule, object>();
                }

                if (m_pendingUpdateModules.Count > 0)
                {
                    updatedModules = m_pendingUpdateModules;

                    m_pendingUpdateModules = new Dictionary<CorModule, object>();
                }
            }

            if (newModules != null)
            {
                updatedModules = updatedModules ?? new Dictionary<CorModule, object>();

                foreach (CorModule module in newModules.Keys)
                {
                    DebuggerAssembly debuggerAssembly = GetDebuggerAssembly(module, fCreate: false);

                    if ((debuggerAssembly == null) || (debuggerAssembly.HasModule(module) == false))
                    {
                        updatedModules.Add(module, null);
                    }
                }
            }

            if (updatedModules != null)
            {
                foreach (CorModule module in updatedModules.Keys)
                {
                    this.LoadOrUpdateModule(module);
                }
            }
        }

        public IEnumerable<CorAssembly> EnumerateCorAssemblies()
        {
            return this.m_assemblies.Keys;
        }

        public IEnumerable<Assembly> EnumerateSyntheticAssemblies()
        {
            return m_syntheticallyLoadedAssemblies;
        }

        /// <summary>
        /// Enumerates the resolvable debuggee assemblies, followed by the synthetic assemblies that cannot be unloaded.
        /// </summary>
        public IEnumerable<Assembly> EnumerateAssembliesForLegacyEE()
        {
            foreach (DebuggerAssembly debuggerAssembly in m_assemblies.Values)
            {
                debuggerAssembly.TryResolve();

                if (debuggerAssembly.LmrAssembly != null)
                {
                    yield return debuggerAssembly.LmrAssembly;
                }
            }

            foreach (Assembly assembly in m_syntheticallyLoadedAssemblies)
            {
                if (m_unloadableAssemblies.Contains(assembly) == false)
                {
                    yield return assembly;
                }
            }
        }

        /// <summary>
        /// Finds a loaded CorModule by its name. A native image (name.ni.ext) in the same directory
        /// also matches. Null if no module matches.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public CorModule TryGetCorModule(string name)
        {
            string directory = null;
            string fileName = null;
            string extension = null;
            if (name.IndexOfAny(Path.GetInvalidPathChars()) == -1)
            {
                // Separate the name once instead of once per module.
                directory = Path.GetDirectoryName(name);
                fileName = Path.GetFileNameWithoutExtension(name);
                extension = Path.GetExtension(name);
            }

            foreach (CorModule corModule in m_corModuleMap.Values)
            {
                string potentialName = corModule.Name;

                if (string.Equals(potentialName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return corModule;
                }

                // Also match a native image of the module in the same directory.
                if ((directory != null) && (fileName != null))
                {
                    if ((potentialName.IndexOfAny(Path.GetInvalidPathChars()) == -1) && string.Equals(Path.GetDirectoryName(potentialName), directory, StringComparison.OrdinalIgnoreCase) && string.Equals(Path.GetExtension(potentialName), extension, StringComparison.OrdinalIgnoreCase))
                    {
                        string potentialFileName = Path.GetFileNameWithoutExtension(potentialName);

                        if (potentialFileName.EndsWith(".ni", StringComparison.OrdinalIgnoreCase))
                        {
                            potentialFileName = potentialFileName.Substring(0, potentialFileName.Length - ".ni".Length);
                        }

                        if (string.Equals(potentialFileName, fileName, StringComparison.OrdinalIgnoreCase))
                        {
                            return corModule;
                        }
                    }
                }
            }

            return null;
        }

        #endregion

        #region TypeResolver

        /// <summary>
        /// Gets the system assembly. Throws if it cannot be found.
        /// </summary>
        public override Assembly GetSystemAssembly()
        {
            Assembly result = this.TryGetSystemAssembly();

            if (result == null)
            {
                throw new AssertedInterpreterExecutionException("No system assembly");
            }

            return result;
        }

        /// <summary>
        /// Tries to find the system assembly. Null if not found.
        /// </summary>
        public override Assembly TryGetSystemAssembly()
        {
            if (m_mscorlib == null)
            {
                foreach (DebuggerAssembly debuggerAssembly in m_assemblies.Values)
                {
                    CorModule manifestModule = debuggerAssembly.ManifestModule;

                    if ((manifestModule != null) && GlobalContext.IsSystemModule(manifestModule))
                    {
                        debuggerAssembly.TryResolve();
                        break;
                    }
                }
            }

            return m_mscorlib;
        }

        /// <summary>
        /// Resolves assemblies by name, falling back to fusion when the assembly is not known yet.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="fThrowOnError"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public override Assembly ResolveAssembly(AssemblyName name, bool fThrowOnError)
        {
            // Specific cultures are resolved through their parent culture.
            if ((name.CultureInfo != null) && !name.CultureInfo.Equals(System.Globalization.CultureInfo.InvariantCulture) && !name.CultureInfo.IsNeutralCulture)
            {
                name = name.Clone();
                name.CultureInfo = name.CultureInfo.Parent;
            }

            Assembly assembly = TryResolveAssembly(name);
            if (assembly == null && this.GlobalContext.CanUseFusion)
            {
                assembly = FusionHelper.LoadAssemblyByName(this, name, fThrowOnError, this.GlobalContext.SpecialCasedAssemblies);
            }

            return assembly;
        }

        /// <summary>
        /// Finds the Windows Runtime assembly that defines the given type.
        /// </summary>
        public override Assembly ResolveWinMDAssembly(string typeName)
        {
            foreach (DebuggerAssembly debuggerAssembly in m_assemblies.Values)
            {
                AssemblyName assemblyName = debuggerAssembly.GetName();

                if ((assemblyName != null) && assemblyName.ContentType == AssemblyContentType.WindowsRuntime)
                {
                    debuggerAssembly.TryResolve();

                    Assembly lmrAssembly = debuggerAssembly.LmrAssembly;

                    if ((lmrAssembly != null) && (lmrAssembly.GetType(typeName) != null))
                    {
                        return lmrAssembly;
                    }
                }
            }

            foreach (Assembly assembly in m_syntheticallyLoadedAssemblies)
            {
                if ((assembly.GetName().ContentType == AssemblyContentType.WindowsRuntime) &&
                    (assembly.GetType(typeName) != null))
                {
                    return assembly;
                }
            }

            throw this.GlobalContext.GetExceptionForFailedWinMDAssemblyLoad(typeName);
        }

        /// <summary>
        /// Resolves a further module of an assembly by loading it from the directory of the containing assembly.
        /// </summary>
        /// <param name="containingAssembly"></param>
        /// <param name="moduleName"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
        public override Module ResolveModule(Assembly containingAssembly, string moduleName)
        {
            // Load the module if the file exists.
            string modulePath = Path.Combine(Path.GetDirectoryName(containingAssembly.Location), moduleName);
            if (File.Exists(modulePath))
            {
                MetadataFile file = new MetadataDispenser().OpenFileAsFileMapping(modulePath);
                MetadataOnlyModule newModule = new MetadataOnlyModule(this, file, m_factory, modulePath);
                newModule.SetContainingAssembly(containingAssembly);
                return newModule;
            }

            throw this.GlobalContext.GetExceptionForFailedAssemblyLoad(moduleName);
        }

        /// <summary>
        /// This version cleans out the core factory caches and memoization tables, along with the base version cleaning out 
        /// "assembly -> universe" maps and what not.
        /// </summary>
        /// <param name="module"></param>
        protected override void RemoveModuleFromCache(Module module)
        {
            m_factory.RemoveModuleFromCache(module);

            // A simple, if brute force, approach to invalidating stale dispatch information
            // when new metadata is loaded: the dispatch cache is always cleared.
            this.GlobalContext.VirtualDispatchResolver.ClearDispatchCache();

            base.RemoveModuleFromCache(module);
        }

        /// <summary>
        /// This does the lookup after the "where's the table entry" part.
        /// </summary>
        /// <param name="knownType"></param>
        /// <returns></returns>
        protected override Type TryResolveKnownType(KnownType knownType)
        {
            KnownTypeResolution knownTypeResolution = m_knownTypeResolutions[(int)knownType];

            if (knownTypeResolution == null)
            {
                // not in the known type resolution list
                return null;
            }

            // When the real module is present, try to resolve the type from the real module.
            // Otherwise, resolve the type from the fake module.
            Module realLmrReflectionModule = null;

            DebuggerAssembly realAssembly = knownTypeResolution.RealAssembly;
            if (realAssembly != null)
            {
                realAssembly.TryResolve();

                Assembly realAssemblyDescription = realAssembly.LmrAssembly;
                if (realAssemblyDescription != null)
                {
                    realLmrReflectionModule = realAssemblyDescription.ManifestModule;
                }
            }
            else
            {
                realLmrReflectionModule = knownTypeResolution.FakeModule;
            }

            if (realLmrReflectionModule == null)
            {
                return null;
            }

            // resolve the type using the metadata token
            return realLmrReflectionModule.ResolveType(knownTypeResolution.MetadataToken);
        }

        #endregion

        #region AssemblyResolver

        public bool IsSyntheticAssembly(Assembly assembly)
        {
            return m_syntheticallyLoadedAssemblies.Contains(assembly);
        }
        /// <summary>
        /// This method can be used to get an LMR module for a synthetic module rather than one generated from a CorModule
        /// from the debuggee.
        /// </summary>
        /// <param name="mvid"></param>
        /// <returns></returns>
        public Module GetSyntheticModule(Guid mvid)
        {
            foreach (Assembly syntheticAssembly in m_syntheticallyLoadedAssemblies)
            {
                foreach (Module module in syntheticAssembly.GetModules())
                {
                    if (module.ModuleVersionId == mvid)
                    {
                        return module;
                    }
                }
            }

            throw new ArgumentException("Invalid synthetic assembly MVID", "mvid");
        }

        #region public API specifically targeted towards implementing formatter specialcasing

        /// <summary>
        /// Looks the assembly up in the cache by name; if it is not there, searches the debuggee
        /// assemblies for one whose name matches the reference.
        /// </summary>
        public Assembly TryResolveAssembly(AssemblyName name)
        {
            Assembly cachedMatch;

            if (!m_dict.TryGetValue(name, out cachedMatch))
            {
                // Do a linear search.

                foreach (DebuggerAssembly debuggerAssembly in m_assemblies.Values)
                {
                    AssemblyName currentName = debuggerAssembly.GetName();

                    if ((currentName != null) && AssemblyName.ReferenceMatchesDefinition(name, currentName))
                    {
                        debuggerAssembly.TryResolve();

                        return debuggerAssembly.LmrAssembly;
                    }
                }
            }

            return cachedMatch;
        }

        /// <summary>
        /// Gets the CorModule with the given MVID, or null.
        /// </summary>
        /// <param name="mvid"></param>
        /// <returns></returns>
        public CorModule TryGetCorModule(Guid mvid)
        {
            CorModule corModule;

            m_corModuleMap.TryGetValue(mvid, out corModule);

            return corModule;
        }

        #endregion public API

        /// <summary>
        /// This is a private function. This is used to find the relationship between a given CorModule and its CorAssembly and find the debuggerassembly
        /// </summary>
        /// <param name="module">Module for which to find the debugger assembly</param>
        /// <param name="fCreate">If the debugger assm does not alredy exist, do we create it</param>
        /// <returns></returns>
        private DebuggerAssembly GetDebuggerAssembly(CorModule module, bool fCreate)
        {
            return GetDebuggerAssembly(module.Assembly, fCreate);
        }

        private DebuggerAssembly GetDebuggerAssembly(CorAssembly assembly, bool fCreate)
        {
            DebuggerAssembly debuggerAssembly = null;
            m_assemblies.TryGetValue(assembly, out debuggerAssembly);

            if ((debuggerAssembly == null) & fCreate)
            {
                debuggerAssembly = new DebuggerAssembly(this, assembly);
                m_assemblies.Add(assembly, debuggerAssembly);
            }

            return debuggerAssembly;
        }

        private void LoadOrUpdateModule(CorModule module)
        {
            // Get the assembly, creating it if we don't have one.
            DebuggerAssembly debuggerAssembly = GetDebuggerAssembly(module, fCreate: true);

            // Tell the assembly that a module has changed state.
            debuggerAssembly.OnModuleLoadOrUpdate(module);

            // The module may define some of the known types.
            try
            {
                IMetadataImport2 rawImport = null;

                try
                {
                    rawImport = (IMetadataImport2)module.GetMetadataImport();

                    this.LookForKnownTypes(rawImport, realAssembly: debuggerAssembly, fakeModule: null);
                }
                finally
                {
                    ComDisposer.Release(rawImport);
                }
            }
            catch (CorDebugFailureException)
            {
                // Can't do this for manually loaded modules.  Ignore this exception.
            }

            // If this assembly is already resolved, update the metadata file for the new module.
            Module lmrModule = debuggerAssembly.GetResolvedModule(module);

            if (lmrModule != null)
            {
                this.RemoveModuleFromCache(lmrModule);

                MetadataFile updatedFile = GetMetadata(module);
                ((MetadataOnlyModule)lmrModule).UpdateDynamicModule(updatedFile);
            }
        }

        private Assembly CreateAssembly(string path, MetadataFile import, bool fAllowUnload)
        {
            Assembly lmrAssembly = AssemblyFactory.CreateAssembly(this, import, m_factory, path);

            // If it's already in the dictionary, dispose our copy.
            AssemblyName lmrAssemblyName = lmrAssembly.GetName();

            this.OnNewAssemblyLoad(null, lmrAssembly);

            Assembly realLmrAssembly = m_dict[lmrAssemblyName];

            if (realLmrAssembly == lmrAssembly)
            {
                m_syntheticallyLoadedAssemblies.Add(lmrAssembly);

                if (fAllowUnload)
                {
                    m_unloadableAssemblies.Add(lmrAssembly);
                }
                else
                {
                    MetadataOnlyModule onlyModule = (MetadataOnlyModule)lmrAssembly.ManifestModule;

                    LookForKnownTypes((IMetadataImport2)onlyModule.RawImport, null, onlyModule);
                }

                return realLmrAssembly;
            }
            else
            {
                import.Dispose();
                return realLmrAssembly;
            }
        }

        private void UnloadAssemblyInternal(Assembly assembly)
        {
            m_unloadableAssemblies.Remove(assembly);
            m_syntheticallyLoadedAssemblies.Remove(assembly);
            m_dict.Remove(assembly.GetName());

            this.RemoveAssemblyFromCache(assembly);

            // Dispose the module, if possible.
            IDisposable disposable;

            foreach (Module module in assembly.GetModules())
            {
                disposable = module as IDisposable;

                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        private static bool IsManifest(CorModule module)
        {
            using (ComDisposer disposer = new ComDisposer())
            {
                IMetadataAssemblyImport import = (IMetadataAssemblyImport)module.GetMetadataImport();
                disposer.Add(import);

                // Check for an assembly in the scope.
                int assemblyDefinitionToken;

                if (import.GetAssemblyFromScope(out assemblyDefinitionToken) == 0)
                {
                    return true;
                }
            }

            return false;
        }

        // Update local state when a new assembly becomes available: register it by name and
        // remember it if it is the system assembly.
        private void OnNewAssemblyLoad(CorAssembly corAssembly, Assembly lmrAssembly)
        {
            AssemblyName assemblyName = lmrAssembly.GetName();

            if (!m_dict.ContainsKey(assemblyName))
            {
                m_dict.Add(assemblyName, lmrAssembly);
            }

            if ((m_mscorlib == null) && (corAssembly != null))
            {
                DebuggerAssembly debuggerAssembly = GetDebuggerAssembly(corAssembly, fCreate: false);

                if (GlobalContext.IsSystemModule(debuggerAssembly.ManifestModule))
                {
                    m_mscorlib = lmrAssembly;
                }
            }
        }

        private static ITypeUniverse GetUniverse(Module module)
        {
            return ((MetadataOnlyModule)module).AssemblyResolver;
        }

        private static string GetScopeNameFromCorModule(CorModule module)
        {
            using (ComDisposer disposer = new ComDisposer())
            {
                IMetadataImport import = module.GetMetadataImport();
                disposer.Add(import);
                int nameLength;
                Guid mvid;
                import.GetScopeProps(null, 0, out nameLength, out mvid);

                StringBuilder nameText = new StringBuilder(nameLength);
                import.GetScopeProps(nameText, nameText.Capacity, out nameLength, out mvid);
                nameText.Length = nameLength - 1;
                return nameText.ToString();
            }
        }

        private Assembly CreateAssemblyForCorAssembly(CorAssembly assembly, CorModule manifestModule, CorModule[] otherModules)
        {
            Assembly lmrAssembly;
            MetadataFile manifestRawImport = GetMetadata(manifestModule);
            string manifestModuleName = manifestModule.Name;

            if (otherModules == null)
            {
                lmrAssembly = AssemblyFactory.CreateAssembly(this, manifestRawImport, m_factory, manifestModuleName);
            }
            else
            {
                MetadataFile[] otherRawImports = new MetadataFile[otherModules.Length];
                string[] otherModuleNames = new string[otherModules.Length];

                for (int i = 0; i < otherRawImports.Length; i++)
                {
                    otherRawImports[i] = GetMetadata(otherModules[i]);
                    otherModuleNames[i] = otherModules[i].Name;
                }

                lmrAssembly = AssemblyFactory.CreateAssembly(this, manifestRawImport, otherRawImports, m_factory, manifestModuleName, otherModuleNames);
                lmrAssembly.GetModules();
            }

            return lmrAssembly;
        }

        private MetadataFile GetMetadata(CorModule module)
        {
            using (ComDisposer disposer = new ComDisposer())
            {
                IMetadataImport rawImport = module.GetMetadataImport();
                disposer.Add(rawImport);

                if (!this.GlobalContext.IsClrNativeCompilation())
                {
                    return new DebuggerMetadataFile(this, module, rawImport);
                }
                else
                {
                    // Native compilation needs its own representation of the metadata.
                    return new DebuggerClrNcMetaDataFile(this, module, rawImport);
                }
            }
        }
        
        /// <summary>
        /// We touch the raw standard metadata apis just to find the guys whose types we magically know about.
        /// </summary>
        /// <param name="rawImport"></param>
        /// <param name="realAssembly"></param>
        /// <param name="fakeModule"></param>
        private void LookForKnownTypes(IMetadataImport2 rawImport, DebuggerAssembly realAssembly, Module fakeModule)
        {
            int arrayLimit = KnownTypeMap.MaxNameLength + 1;
            StringBuilder nameBuilder = StringBuilderPool.Get(arrayLimit);

            try
            {
                foreach (int typeDef in this.EnumerateTypeDefs(rawImport))
                {
                    TypeAttributes realTypeAttributes;
                    int actualNameLength;
                    int extendsTypeRef;
                    rawImport.GetTypeDefProps(
                                    typeDef,
                                    nameBuilder,
                                    arrayLimit,
                                    out actualNameLength,
                                    out realTypeAttributes,
                                    out extendsTypeRef);
                    KnownType knownType;

                    // Make sure the type name fits in and is a known type.
                    if ((actualNameLength <= arrayLimit) && KnownTypeMap.TryGetByName(nameBuilder.ToString(), out knownType))
                    {
                        int index = (int)knownType;

                        if ((m_knownTypeResolutions[index] == null) || (m_knownTypeResolutions[index].RealAssembly == null))
                        {
                            m_knownTypeResolutions[index] = new KnownTypeResolution(typeDef, realAssembly, fakeModule);
                        }
                    }
                }
            }
            finally
            {
                StringBuilderPool.Release(ref nameBuilder);
            }
        }

        private IEnumerable<int> EnumerateTypeDefs(IMetadataImport2 rawImport)
        {
            HCORENUM enumerator = default(HCORENUM);

            try
            {
                uint count = 1;
                int typeDef;

                while (true)
                {
                    rawImport.EnumTypeDefs(ref enumerator, out typeDef, 1, out count);

                    if (count == 1)
                    {
                        yield return typeDef;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            finally
            {
                enumerator.Close(rawImport);
            }
        }

        #endregion AssemblyResolver
        #region Helper classes

        private class AssemblyNameComparer : IEqualityComparer<AssemblyName>
        {
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1")]
            public bool Equals(AssemblyName x, AssemblyName y)
            {
                string fullName = x.FullName;
                string otherFullname = y.FullName;

                return fullName == otherFullname;
            }

            [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
            public int GetHashCode(AssemblyName obj)
            {
                return obj.FullName.GetHashCode();
            }
        }

        private class DebuggerAssembly
        {
            /// <summary>
            /// The resolver that owns this assembly.
            /// </summary>
            public readonly AssemblyResolver Resolver;
            /// <summary>
            /// Cor representation of the assembly.
            /// </summary>
            public readonly CorAssembly Assembly;

            // The module information we've gleaned for this assembly
            private CorModule m_manifestModule;
            private MetadataFile m_manifestMetadataFile;
            private AssemblyName m_assemblyName;
            // Modules in the corasm other than the manifest module, as best we know
            private Dictionary<CorModule, object> m_additionalModules;

            // Modules for which we don't yet have metadata.
            private Dictionary<CorModule, object> m_modulesMissingMetadata;

            /// <summary>
            /// LMR representation of the assembly. Null until/unless we create it.
            /// </summary>
            public Assembly LmrAssembly { get; private set; }

            public DebuggerAssembly(AssemblyResolver resolver, CorAssembly assembly)
            {
                Resolver = resolver;
                Assembly = assembly;
            }

            public void Dispose()
            {
                IDisposable disposableAssembly = this.LmrAssembly as IDisposable;
                if (disposableAssembly != null)
                {
                    disposableAssembly.Dispose();
                }

                if (m_manifestMetadataFile != null)
                {
                    m_manifestMetadataFile.Dispose();
                }
            }

            public CorModule ManifestModule { get { return m_manifestModule; } }

            public bool CanResolve
            {
                get { return (m_manifestModule != null) && (m_modulesMissingMetadata == null || m_modulesMissingMetadata.Count == 0); }
            }

            public void OnModuleLoadOrUpdate(CorModule module)
            {
                if (module.HasMetadata)
                {
                    if ((m_modulesMissingMetadata != null) && (m_modulesMissingMetadata.ContainsKey(module)))
                    {
                        m_modulesMissingMetadata.Remove(module);
                    }

                    if (AssemblyResolver.IsManifest(module))
                    {
                        m_manifestModule = module;
                    }
                    else
                    {
                        if (m_additionalModules == null)
                        {
                            m_additionalModules = new Dictionary<CorModule, object>();
                        }

                        if (m_additionalModules.ContainsKey(module) == false)
                        {
                            m_additionalModules.Add(module, null);
                        }
                    }

                    // save the map in the resolver
                    Guid mvid = CorDebugUtility.GetGuidFromCorModule(module);
                    this.Resolver.m_corModuleMap[mvid] = module;
                }
                else
                {
                    if (m_modulesMissingMetadata == null)
                    {
                        m_modulesMissingMetadata = new Dictionary<CorModule, object>();
                    }

                    if (m_modulesMissingMetadata.ContainsKey(module) == false)
                    {
                        m_modulesMissingMetadata.Add(module, null);
                    }
                }
            }

            public bool HasModule(CorModule module)
            {
                return (module == m_manifestModule) || ((m_additionalModules != null) && m_additionalModules.ContainsKey(module));
            }

            public void TryResolve()
            {
                if ((this.LmrAssembly == null) && this.CanResolve)
                {
                    CorModule[] otherModules = null;

                    if (m_additionalModules != null)
                    {
                        otherModules = new CorModule[m_additionalModules.Count];

                        int index = 0;

                        foreach (CorModule additionalModule in m_additionalModules.Keys)
                        {
                            otherModules[index++] = additionalModule;
                        }
                    }

                    LmrAssembly = Resolver.CreateAssemblyForCorAssembly(Assembly, m_manifestModule, otherModules);

                    if (LmrAssembly != null)
                    {
                        Resolver.OnNewAssemblyLoad(Assembly, LmrAssembly);
                    }
                }
            }

            public MetadataFile GetManifestModuleMetadataFile()
            {
                if (m_manifestMetadataFile != null)
                {
                    return m_manifestMetadataFile;
                }
                else
                {
                    return m_manifestMetadataFile =
                        (m_manifestModule != null) ?
                        Resolver.GetMetadata(m_manifestModule) :
                        null;
                }
            }

            public AssemblyName GetName()
            {
                if (m_assemblyName != null)
                {
                    return m_assemblyName;
                }
                else if (this.LmrAssembly != null)
                {
                    m_assemblyName = this.LmrAssembly.GetName();
                    return m_assemblyName;
                }
                else
                {
                    MetadataFile manifestMetadataFile = this.GetManifestModuleMetadataFile();
                    if (manifestMetadataFile == null)
                    {
                        return null;
                    }
                    
                    m_assemblyName = CorDebugUtility.GetAssemblyNameFromManifest(m_manifestModule, manifestMetadataFile);
                    return m_assemblyName;
                }
            }

            public Module GetResolvedModule(CorModule corModule)
            {
                if (this.LmrAssembly != null)
                {
                    if (m_additionalModules == null)
                    {
                        return this.LmrAssembly.ManifestModule;
                    }
                    else
                    {
                        string scopeName = AssemblyResolver.GetScopeNameFromCorModule(corModule);

                        return this.LmrAssembly.GetModule(scopeName);
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        private class KnownTypeResolution
        {
            public readonly int MetadataToken;
            public readonly DebuggerAssembly RealAssembly;
            public readonly Module FakeModule;

            public KnownTypeResolution(int metadataToken, DebuggerAssembly realAssembly, Module fakeModule)
            {
                MetadataToken = metadataToken;
                RealAssembly = realAssembly;
                FakeModule = fakeModule;
            }
        }

        #endregion Helper classes
    }

    #endregion AssemblyResolver    
}
