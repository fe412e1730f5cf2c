/*
 * Loads .NET assemblies as metadata only, from files mapped by a MetadataDispenser, into one
 * shared set that answers assembly, module and type lookups. Each resolve first scans the loaded
 * list by assembly-name matching. On a miss it probes the code base, then assemblies loaded in the
 * AppDomain, then a hint folder and nearby folders, then the GAC if a registry switch enabled it.
 * OpenFileWorker adds each opened assembly under m_lock unless another thread registered the same
 * name first. The constructor opens mscorlib first, because later opens of any mscorlib.dll return
 * that copy, and Dispose releases every module's mapping.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

using Microsoft.Win32;

using Microsoft.VisualStudio.Debugger.Metadata;

using Microsoft.MetadataReader;
using System.Reflection.Adds;

using Ilrun;
using Microsoft.VisualStudio.Vil.NotifyPointInProcHost.GAC.Fusion;

// Implementation of ITypeUniverse
namespace Microsoft.VisualStudio.Vil.NotifyPointInProcHost {
    using Assembly = Microsoft.VisualStudio.Debugger.Metadata.Assembly;
    using AssemblyName = Microsoft.VisualStudio.Debugger.Metadata.AssemblyName;
    using Module = Microsoft.VisualStudio.Debugger.Metadata.Module;
    using ProcessorArchitecture = Microsoft.VisualStudio.Debugger.Metadata.ProcessorArchitecture;
    using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

    /// <summary>
    /// Represents a closed universe of assemblies, which can be queried for types.
    /// </summary>
    internal class InProcUniverse : CachedTypeUniverse, IDisposable
    {
        /// <summary>
        /// Registry subkey under HKLM, built once from the executing assembly's major and minor
        /// version; only whether it and the value below exist matters.
        /// </summary>
        static string FusionRegistryCheckLocation;
        /// <summary>
        /// Value name checked under that key; its data is never read, only whether it exists.
        /// </summary>
        static string FusionDQCheckKeyName;
        /// <summary>
        /// GAC query object shared by all instances; it stays null, and the GAC step in
        /// DoResolveAssembly is skipped, unless the registry value existed when the type was first
        /// used.
        /// </summary>
        static IAssemblyCache _fusionAssemblyCache;

        /// <summary>
        /// Maps files for reading; every assembly and module in this universe is opened through it.
        /// </summary>
        private MetadataDispenser _dispenser;

        /// <summary>
        /// Runs once per process, so changing the registry value later has no effect on a running
        /// process.
        /// </summary>
        static InProcUniverse()
        {
            // ToString(2) keeps major and minor only, so a version a.b.c.d yields "a.b" as the
            // path segment.
            FusionRegistryCheckLocation = @"Software\Microsoft\VisualStudio\" + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(2) + @"\TraceDebugger";
            FusionDQCheckKeyName = "DQFusionLookup";

            _fusionAssemblyCache = null;

            // OpenSubKey returns null for a missing key, which the check below handles; the using
            // block closes the key once it has been read.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(FusionRegistryCheckLocation))
            {
                if (key != null)
                {
                    // GetValue returns null only when the value is absent, so a value holding any
                    // data turns the GAC lookup on.
                    if (key.GetValue(FusionDQCheckKeyName) != null)
                    {
                        // The import uses PreserveSig=false, so a failing HRESULT throws here, and
                        // an exception in a static constructor surfaces as
                        // TypeInitializationException on first use of the class.
                        _fusionAssemblyCache = AssemblyCache.CreateAssemblyCache();
                    }
                }
            }
        }

        // This is the mapping of handcrafted type names from TypeName.cs to actual types
        Dictionary<string, Type> _pdqTypes = new Dictionary<string, Type>();

        // List of all assemblies loaded in the universe
        List<Assembly> _assemblies = new List<Assembly>();

        /// <summary>
        /// One factory is passed to every AssemblyFactory.CreateAssembly call, so all assemblies in
        /// this universe share it.
        /// </summary>
        CachedReflectionFactory _factory = new CachedReflectionFactory();

        /// <summary>
        /// Guards _assemblies; it is taken both for snapshots and for the check-then-add in
        /// OpenFileWorker.
        /// </summary>
        readonly Object m_lock = new Object();

        // All assemblies/modules imported are relative to this assembly.
        Module _mscorlib;

        // Create the universe with no assemblies.
        // Assemblies can be added into the Universe as necessary. (See IUseLiveContext)
        // The fileMscorlib is retained and will be used to resolve the mscorlib assembly.
        public InProcUniverse(string fileMscorlib)
        {
            // The dispenser must exist before the first OpenFileWorker call, which maps the
            // mscorlib file through it.
            _dispenser = new MetadataDispenser();

            // Cache the core system assembly.
            Module mscorlib = this.OpenFileWorker(fileMscorlib).ManifestModule;
            // Set only after opening, so OpenFileWorker's mscorlib shortcut, which needs _mscorlib
            // non-null, does not fire for this first load; the assembly is also added to
            // _assemblies like any other.
            this._mscorlib = mscorlib;
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing branch releases anything; with false nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                //try explicitly releasing all metadata files and release our dispenser
                this._dispenser = null;
                // The null check lets Dispose run twice: the second call finds _assemblies null
                // and skips the loop.
                if (null != this._assemblies)
                {
                    foreach (Microsoft.VisualStudio.Debugger.Metadata.Assembly asm in this._assemblies)
                    {
                        foreach (Microsoft.VisualStudio.Debugger.Metadata.Module module in asm.GetModules())
                        {
                            // Disposing each module's raw metadata releases the mapping the
                            // dispenser opened, so the file is no longer held open.
                            MetadataOnlyModule mom = (MetadataOnlyModule)module;
                            mom.RawMetadata.Dispose();
                        }
                    }

                    this._assemblies = null;
                }
            }
        }

        #endregion Implementation of IDisposable

        /// <summary>
        /// Looks up a type by full name in the assembly at assemblyLoc and caches the outcome per
        /// type name, including misses stored as null. The lock is released while the assembly is
        /// resolved, so slow probing does not block other callers. The second check under the lock
        /// keeps whichever result a racing thread stored first.
        /// </summary>
        internal Type TryGetPDQType(string containingType, string assemblyLoc, string hintPath)
        {
            Type t;

            // if it has already been loaded, return it
            lock (this._pdqTypes)
            {
                if (this._pdqTypes.TryGetValue(containingType, out t))
                    return t;
            }

            var name = new AssemblyName();
            // The code base is an existing local path, found either by reading assemblyLoc as an
            // absolute URI or by probing hintPath and nearby folders; it stays null when neither
            // finds a file.
            name.CodeBase = GuessAssemblyCodeBase(assemblyLoc, hintPath);
            name.Name = assemblyLoc;

            // With throwOnError false an unresolvable assembly gives null instead of an exception,
            // and the type lookup below then caches null for this name.
            var assembly = ResolveAssembly(name, hintPath, false);
            if (containingType != null)
            {
                lock (this._pdqTypes)
                {
                    if (!this._pdqTypes.TryGetValue(containingType, out t))
                    {
                        // attempt to get the type from the assembly
                        if (assembly != null)
                        {
                            // GetType returns null when the assembly has no such type, and that
                            // null is cached below like a hit.
                            t = assembly.GetType(containingType);
                        }
                        // cache the attempt - regardless of success or failure since the failure will be common
                        // enough to cache.
                        this._pdqTypes[containingType] = t;
                    }
                    return t;
                }
            }

            return null;
        }

        /// <summary>
        /// Resolve assuming aqn is a legal assembly-name string (e.g. no url). 
        /// Bails out early in the common case that the assembly was previously loaded. 
        /// </summary>
        /// <param name="name"></param>
        /// <returns>null if not previously loaded</returns>
        Assembly TryResolveAssembly(AssemblyName name)
        {
            // Scans a snapshot so the list can grow on other threads during the scan; the first
            // match in load order wins.
            foreach (Assembly asm in this.GetAssembliesCopy())
            {
                var n = asm.GetName();

                if (AssemblyName.ReferenceMatchesDefinition(name, n))
                {
                    return asm;
                }
            }
            return null;
        }

        //  Grab a snapshot of the assemblies list.
        Assembly[] GetAssembliesCopy()
        {
            // Monitor locks are re-entrant, so OpenFileWorker, which already holds m_lock when it
            // calls TryResolveAssembly, can take it again here without deadlock.
            lock (m_lock)
            {
                return _assemblies.ToArray();
            }
        }

        // Resolve assembly from name.
        // This will resolve the assembly, load it into the universe, and return it.
        // This will throw if we can't find assembly.
        public override Microsoft.VisualStudio.Debugger.Metadata.Assembly ResolveAssembly(
            AssemblyName name,
            bool fThrowOnError
            )
        {
            // Resolves with no hint folder; fThrowOnError chooses between an exception and null on
            // a miss.
            return this.ResolveAssembly(name, null, fThrowOnError);
        }

        /// <summary>
        /// The "hintPath" is a directory on the local file system that holds the required assembly. It might not 
        /// hold the AssemblyName. It is used only if the requested assembly location cannot be determined from 
        /// examining the platform/environment that's running this code.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="hintPath"></param>
        /// <returns></returns>
        public Microsoft.VisualStudio.Debugger.Metadata.Assembly ResolveAssembly(
            AssemblyName name,
            string hintPath
            )
        {
            // Always throws UnresolvedAssemblyException on a miss.
            return this.ResolveAssembly(name, hintPath, true);
        }

        /// <summary>
        /// An assembly already in the universe is returned without touching the file system; only a
        /// miss goes on to DoResolveAssembly.
        /// </summary>
        internal Microsoft.VisualStudio.Debugger.Metadata.Assembly ResolveAssembly(
            AssemblyName name,
            string hintPath,
            bool throwOnError
            )
        {
            // If the assembly is already loaded, we're done.
            {
                Microsoft.VisualStudio.Debugger.Metadata.Assembly asm = TryResolveAssembly(name);
                if (asm != null)
                {
                    return asm;
                }
            }

            return DoResolveAssembly(name, hintPath, throwOnError);
        }

        /// <summary>
        /// Probes in a fixed order and stops at the first hit: a file named by the code base, then
        /// a matching assembly loaded in this AppDomain, then the hint and probing folders, then
        /// the GAC. The file it finds is opened and registered through OpenFile, so a later resolve
        /// of the same name hits the loaded list instead.
        /// </summary>
        private Microsoft.VisualStudio.Debugger.Metadata.Assembly DoResolveAssembly(AssemblyName name, string hintPath, bool throwOnError)
        {
            // Ok, let's resolve it.
            string name_target = GetAssemblyFile(name.CodeBase);
            Uri uri = null;
            if (name_target == null)
            {
                // try faster path since Assembly.Load just checks GAC
                foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies())
                {
                    // Requires a full-name match that ignores case, plus a code base that is an
                    // absolute URI to an existing local file; a loaded assembly failing either
                    // test is passed over.
                    if (StringComparer.OrdinalIgnoreCase.Equals(a.GetName().FullName, name.FullName) &&
                        Uri.TryCreate(a.CodeBase, UriKind.Absolute, out uri) &&
                        uri != null &&
                        File.Exists(uri.LocalPath))
                    {
                        name_target = uri.LocalPath;
                        break;
                    }
                }
            }
            if (name_target == null)
            {
                // Probing uses only the simple name, so Name "Foo" tries "Foo", "Foo.dll" and
                // "Foo.exe" in each folder.
                name_target = GuessAssemblyPath(name.Name, hintPath);
            }

            if (name_target == null && _fusionAssemblyCache != null)
            {
                // The buffer is preset to 1024 characters and cchBuf reports that capacity, giving
                // QueryAssemblyInfo room to write the path.
                ASSEMBLY_INFO info = new ASSEMBLY_INFO();
                info.cchBuf = 1024;
                info.pszCurrentAssemblyPathBuf = new string('\0', (int)info.cchBuf);

                string displayName = name.FullName + ", ProcessorArchitecture=";
                ProcessorArchitecture arch = name.ProcessorArchitecture;
                //We want to match the version if we can 
                if (arch == ProcessorArchitecture.None)
                {
                    // With no architecture given, the first query asks for the MSIL build.
                    arch = ProcessorArchitecture.MSIL;
                }

                // A negative HRESULT means the query found no valid entry under that display name.
                int hr = _fusionAssemblyCache.QueryAssemblyInfo(
                    (uint)QUERYASMINFO_FLAG.QUERYASMINFO_FLAG_VALIDATE,
                    displayName + arch.ToString(),
                    ref info
                    );

                //We can't match the version correctly, but we know the PA is None, so let's just find
                //any version of the component
                if (hr < 0)
                {
                    // Only a name that had no architecture switches to the architecture reported
                    // for the loaded core library before the second query.
                    if (name.ProcessorArchitecture == ProcessorArchitecture.None)
                    {
                        arch = (ProcessorArchitecture)typeof(Object).Assembly.GetName().ProcessorArchitecture;
                    }

                    hr = _fusionAssemblyCache.QueryAssemblyInfo(
                        (uint)QUERYASMINFO_FLAG.QUERYASMINFO_FLAG_VALIDATE,
                        displayName + arch.ToString(),
                        ref info
                        );
                }
                // Only S_OK (0) counts as success; any other code leaves the path unset.
                if (hr == 0)
                {
                    // The cache has written the assembly's path into the buffer field.
                    name_target = info.pszCurrentAssemblyPathBuf;
                }
            }

            if (name_target == null)
            {
                // With throwOnError false a miss returns null, which TryGetPDQType relies on.
                if (throwOnError)
                {
                    throw new UnresolvedAssemblyException("Reference to unloaded assembly:" + name.ToString());
                }
                else
                {
                    return null;
                }
            }
            // OpenFile opens and registers the assembly; if another thread registered the same
            // name meanwhile, that earlier instance is returned instead.
            return OpenFile(name_target);
        }

        /// <summary>
        /// Turns assemblyLoc into an existing file path, first by reading it as an absolute URI and
        /// then by probing it as a name in the hint and nearby folders; returns null if neither
        /// finds a file.
        /// </summary>
        private static string GuessAssemblyCodeBase(string assemblyLoc, string hintPath)
        {
            var assemblyFileLoc = GetAssemblyFile(assemblyLoc);

            if (assemblyFileLoc == null)
            {
                assemblyFileLoc = GuessAssemblyPath(assemblyLoc, hintPath);
            }

            return assemblyFileLoc;
        }

        /// <summary> 
        ///     with no fusion cache, get the assembly
        /// </summary>
        /// <param name="assemblyName"></param>
        /// <param name="hintPath"></param>
        private static string GuessAssemblyPath(string assemblyName, string hintPath)
        {
            // The name is tried as given first, so "Foo.dll" is found as is, while "Foo" falls
            // through to the .dll try and then the .exe try.
            string file = GuessPathFromAssemblyName(assemblyName, hintPath);
            if (file == null)
            {
                const string E_ExtraFileExtension = ".dll";
                file = GuessPathFromAssemblyName(assemblyName + E_ExtraFileExtension, hintPath);
            }
            if (file == null)
            {
                const string E_ExtraFileExtension2 = ".exe";
                file = GuessPathFromAssemblyName(assemblyName + E_ExtraFileExtension2, hintPath);
            }
            return file;
        }

        /// <summary>
        /// Look at URI and turn it into an existing file location
        /// </summary>
        static string GetAssemblyFile(string codeBase)
        {
            Uri uri = null;
            string target = null;
            if (Uri.TryCreate(codeBase, UriKind.Absolute, out uri) &&
                uri != null &&
                File.Exists(uri.LocalPath))
            {
                target = uri.LocalPath;
            }
            return target;
        }

        // Load an assembly or module from disk!
        // Return the assembly.
        private Assembly OpenFileWorker(string filename)
        {
            return OpenFileWorker(filename, null);
        }

        // Load a manifest file with a set of constituent netmodules.
        // manifestFile is either a Manifest DLL or a net module .netmodule
        // netModuleFiles are a set of constituent netmodule dll's which are associated with the manifestFile.
        // Only the manifestFile is resolvable throug the universe's ResolveAssembly.
        // Throws FileNotFoundExecption() if the file can't be found.
        private Assembly OpenFileWorker(string manifestFile, string[] netModuleFiles)
        {
            // If the runtime has asked us to open the mscorlib that the universe has cached, then returned the cached copy.
            if ((null != this._mscorlib) && manifestFile.EndsWith("mscorlib.dll", StringComparison.OrdinalIgnoreCase))
            {
                // Any path ending in mscorlib.dll, from whatever folder, returns the assembly
                // opened in the constructor instead of mapping a second mscorlib.
                return this.GetSystemAssembly();
            }

            // Files are mapped before the lock is taken, so several threads may open the same file
            // at once; the check under the lock below picks one winner.
            MetadataFile manifestFileMapping = this.OpenMetadataFile(manifestFile);
            MetadataFile[] netModuleFileMappings = null;
            // A null or empty module list leaves netModuleFileMappings null.
            if ((null != netModuleFiles) && netModuleFiles.Length > 0)
            {
                netModuleFileMappings = new MetadataFile[netModuleFiles.Length];
                for (int i = 0; i < netModuleFiles.Length; i++)
                {
                    netModuleFileMappings[i] = this.OpenMetadataFile(netModuleFiles[i]);
                }
            }

            var assembly = AssemblyFactory.CreateAssembly(this,
                manifestFileMapping,
                netModuleFileMappings,
                this._factory,
                manifestFile,
                netModuleFiles);

            lock (m_lock)
            {
                // Rechecks by name under m_lock, so the test and the Add cannot interleave with
                // another opener.
                var otherasm = this.TryResolveAssembly(assembly.GetName());

                // Check if someone beat us to it.
                if (otherasm != null)
                {
                    ((IDisposable)assembly).Dispose();
                    // The duplicate just built has been disposed and the earlier instance is
                    // returned, so each name maps to one Assembly object.
                    return otherasm;
                }

                this._assemblies.Add(assembly);
            }

            return assembly;
        }

        // Open an assembly given a file name.
        // Import into the universe and return it.
        // filename - the fully qualified name of the assembly
        public Microsoft.VisualStudio.Debugger.Metadata.Assembly OpenFile(string filename)
        {
            return OpenFile(filename, null);
        }

        // Open an assembly given a file name of the manifest portion, with each constituent net module dll
        // Import this set into the universe and return assembly.
        // manifestFile - the fully qualified name of the manifest portion the assembly. This is the module of the assembly that can be referenced.
        // netmoduleFiles - each of the constituent net modules of the assembly. The manifest module is the first element.
        // All files must be rooted. (They may not be relative, nor exist in the same directory)
        public Microsoft.VisualStudio.Debugger.Metadata.Assembly OpenFile(string manifestFile, string[] netModuleFiles)
        {
            return OpenFileWorker(manifestFile, netModuleFiles);
        }

        internal MetadataFile OpenMetadataFile(String filename)
        {
            return this._dispenser.OpenFileAsFileMapping(filename);
        }

        // Resolve a module given a containing assembly, filename. This is called for resolving netmodules when image is IsManifest
        public override Microsoft.VisualStudio.Debugger.Metadata.Module ResolveModule(
            Microsoft.VisualStudio.Debugger.Metadata.Assembly containingAssembly,
            string moduleName
            )
        {
            // A module is looked for beside its manifest, so the containing assembly must have a
            // file location.
            if (containingAssembly == null || string.IsNullOrEmpty(containingAssembly.Location))
            {
                throw new ArgumentException("manifestModule needs to be associated with an assembly with valid location");
            }
            // A location of C:\a\Foo.dll with module "Bar.netmodule" gives C:\a\Bar.netmodule.
            string moduleFile = Path.Combine(Path.GetDirectoryName(containingAssembly.Location), moduleName);

            // Opened directly rather than through OpenFileWorker, so the module is not added to
            // _assemblies.
            MetadataOnlyModule module = OpenModuleFile(moduleFile);

            // Links the module to its assembly before handing it back.
            module.SetContainingAssembly(containingAssembly);

            return module;
        }

        public MetadataOnlyModule OpenModuleFile(String moduleFileName)
        {
            MetadataFile moduleFileMapping = this.OpenMetadataFile(moduleFileName);
            return new MetadataOnlyModule(this, moduleFileMapping, moduleFileName);
        }

        // Get a reference to mscorlib.dll
        // Throw if not found.
        public override Microsoft.VisualStudio.Debugger.Metadata.Assembly GetSystemAssembly()
        {
            // Returns the assembly of the module cached by the constructor; nothing is resolved
            // again.
            return _mscorlib.Assembly;
        }

        // Same as GetSystemAssembly.
        public override Microsoft.VisualStudio.Debugger.Metadata.Assembly TryGetSystemAssembly()
        {
            // Never null here, since the constructor either sets _mscorlib or throws.
            return GetSystemAssembly();
        }

        // Given an assembly name like mscorlib or mscorlib.dll, try to find the path to where inproc46 currently runs.
        // We're most interested in the verion of the core FX libraries mscorlib, System, and System.Data
        static string GuessPathFromAssemblyName(string assemblyName, string hintPath)
        {
            // first, check if we're using redistributable files as part of an in-proc solution.
            var folderPath = hintPath;
            // A null or empty hint folder is skipped by CheckPath.
            var location = CheckPath(folderPath, assemblyName);
            if (location != null)
                return location;

            // search now for inproc assemblies
            var assembly = typeof(InProcUniverse).Assembly;
            // Next comes the folder of the assembly that holds this class.
            location = CheckPath(assembly, assemblyName);
            if (location != null)
                return location;

            // Next, search in the same location as our current code.
            var currentLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
            if (!string.IsNullOrEmpty(currentLocation))
            {
                location = CheckPath(Path.GetDirectoryName(currentLocation), assemblyName);
                if (location != null)
                {
                    return location;
                }
            }

            // finally check in the same location as the core fx assembly
            assembly = typeof(Object).Assembly;
            // Last comes the folder of the loaded core library, which holds framework assemblies
            // such as System.dll.
            location = CheckPath(assembly, assemblyName);
            if (location != null)
                return location;

            return null;
        }

        static string CheckPath(System.Reflection.Assembly a, string dllName)
        {
            return CheckPath(Path.GetDirectoryName(a.Location), dllName);
        }

        static string CheckPath(string folderPath, string dllName)
        {
            if (string.IsNullOrEmpty(folderPath))
                return null;

            string fileName = Path.Combine(folderPath, dllName);
            // Only an existing file counts, because File.Exists returns false for a directory with
            // that name.
            if (File.Exists(fileName))
            {
                return fileName;
            }

            return null;
        }
    }
}
