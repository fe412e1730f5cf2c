/*
 * Loads assemblies as metadata-only reflection objects from a framework folder, so that
 * interpreted code resolves its references without the runtime loading them. A request goes
 * through ResolveAssembly, then the list of names meant to fail, then the already-loaded list,
 * then LoadAssemblyWithFakeFusion, which probes folders and hands the first file found to
 * LoadAssemblyFromFile. The loaded list and the mscorlib field are the shared state:
 * LoadAssemblyFromFile fills both, and GetSystemAssembly loads mscorlib on demand. Dispose
 * releases the metadata of every loaded module and empties that state.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Adds;
using System.IO;

using Microsoft.VisualStudio.Debugger.Metadata;
using Microsoft.MetadataReader;

namespace LmrHost
{
    /// <summary>
    /// The following enumeration lists clr versions for debugging.
    ///
    /// Note: running on an older version OS will not warn about incompatibilities
    /// with features of the requested version. E.g., using ClrVersion.V451 requires
    /// Windows 8.1 or later, since that's the release vehicle for the framework, but
    /// using this setting on an older version of the OS will not give an error or
    /// warning.
    ///
    /// V451, V451_CoreSystem_Debug, etc is only used with internal tests for now.
    /// Until we have a public façade for new features, the corespond OS side features
    /// and tests have to stay private.
    /// </summary>
    public enum ClrVersion
    {
        /// <summary>
        /// GetVersionDirectoryName maps each of these members to a folder name.
        /// </summary>
        V2      = 200,
        V35     = 350,
        V35SP1  = 351,
        V40     = 400,
        V45     = 450,
        V45_CoreSystem = 451,
        V451    = 460,
        V451_Debug = 461,
        V451_CoreSystem = 462,
        V451_CoreSystem_Debug = 463
    }

    /// <summary>
    /// The member name from ToString, such as X64, is used as a subfolder name when probing the
    /// framework folder for an assembly.
    /// </summary>
    public enum Processor
    {
        X86,
        X64,
        Arm
    }

    /// <summary>
    /// Loaded assemblies are kept in a list and looked up by name before any file is opened, so
    /// each definition is read once per universe.
    /// </summary>
    internal sealed class VirtualUniverse : Ilrun.CachedTypeUniverse, IDisposable
    {
        private readonly string m_frameworkDir;

        private readonly List<Assembly> m_loadedAssemblies = new List<Assembly>();
        private Assembly m_mscorlib;
        private readonly IReflectionFactory m_factory;
        private Processor m_processor;

        private List<string> m_assemblyNamesWhereFailureIsExpected = new List<string>();
        public List<string> AssemblyNamesWhereFailureIsExpected
        {
            get { return m_assemblyNamesWhereFailureIsExpected; }
        }
        /// <summary>
        /// The private constructor runs first and stores the folder and processor, then this body
        /// sets the readonly factory that LoadAssemblyFromFile passes to AssemblyFactory.
        /// </summary>
        public VirtualUniverse(ClrVersion version, Processor processor)
            : this(GetFrameworkDirectory(version, processor), processor)
        {
            m_factory = new Ilrun.CachedReflectionFactory();
        }

        /// <summary>
        /// Each module is cast to MetadataOnlyModule so its RawMetadata, the metadata opened in
        /// LoadAssemblyFromFile, can be disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (var assembly in this.m_loadedAssemblies)
            {
                foreach (var module in assembly.GetModules())
                {
                    ((MetadataOnlyModule)(object)module).RawMetadata.Dispose();
                }
            }

            // Once the list and the mscorlib field are cleared, a later GetSystemAssembly call
            // loads mscorlib again from disk.
            this.m_loadedAssemblies.Clear();
            this.m_mscorlib = null;
        }

        private VirtualUniverse(string frameworkDir, Processor processor)
        {
            m_frameworkDir = frameworkDir;
            m_processor = processor;
        }

        public override Assembly GetSystemAssembly()
        {
            this.EnsureMscorlibPresent();
            return this.m_mscorlib;
        }

        /// <summary>
        /// This behaves just like GetSystemAssembly and also loads mscorlib if it is not present.
        /// </summary>
        public override Assembly TryGetSystemAssembly()
        {
            return this.GetSystemAssembly();
        }
        public override Assembly ResolveWinMDAssembly(string typeName)
        {
            throw new NotSupportedException();
        }

        public override Assembly ResolveAssembly(AssemblyName name, bool fThrowOnError)
        {
            return ResolveAssemblyInternal(name, fThrowOnError);
        }

        private Assembly ResolveAssemblyInternal(AssemblyName name, bool fThrowOnError)
        {
            // The match is on the full display name from AssemblyName.ToString, including version,
            // culture and public key token, not just the simple name. A listed name yields null
            // even when fThrowOnError is true.
            if (m_assemblyNamesWhereFailureIsExpected.Contains(name.ToString()))
            {
                return null;
            }
            else
            {
                var assembly = this.GetExistingAssembly(name);
                if (assembly != null)
                {
                    return assembly;
                }

                // Only names that match no loaded assembly reach the file probing.
                return LoadAssemblyWithFakeFusion(name, fThrowOnError);
            }
        }

        public override Module ResolveModule(Assembly containingAssembly, string moduleName)
        {
            throw new NotSupportedException();
        }

        private Assembly LoadAssemblyWithFakeFusion(AssemblyName name, bool fThrowOnError)
        {
            Assembly assembly = null;

            // Probing uses only the simple name, so version and key play no part in which file is
            // picked, e.g. System.Xml becomes System.Xml.dll.
            string assemblyNameInWin32FusionForm = name.Name + ".dll";
            var pathInFrameworkDir = Path.Combine(m_frameworkDir, assemblyNameInWin32FusionForm);
            if (File.Exists(pathInFrameworkDir))
            {
                assembly = this.LoadAssemblyFromFile(pathInFrameworkDir);
            }
            else
            {
                // Second probe: a processor subfolder, e.g. frameworkDir\X64\System.Xml.dll for
                // Processor.X64.
                var pathInFrameworkPlatformDir = Path.Combine(Path.Combine(m_frameworkDir, m_processor.ToString()), assemblyNameInWin32FusionForm);
                if (File.Exists(pathInFrameworkPlatformDir))
                {
                    assembly = this.LoadAssemblyFromFile(pathInFrameworkPlatformDir);
                }
                else if (name.CultureInfo != null)
                {
                    // Third probe, tried only for names that carry a culture: a subfolder named
                    // after the culture, e.g. frameworkDir\fr-FR\Foo.resources.dll.
                    var localizedPath = Path.Combine(Path.Combine(m_frameworkDir, name.CultureName), assemblyNameInWin32FusionForm);
                    if (File.Exists(localizedPath))
                    {
                        assembly = this.LoadAssemblyFromFile(localizedPath);
                    }
                }

                if (assembly == null)
                {
                    // Last probe: the folder that holds this host assembly.
                    var binLocation = typeof(VirtualUniverse).Assembly.Location;
                    var localPath = Path.Combine(Path.GetDirectoryName(binLocation), assemblyNameInWin32FusionForm);
                    if (File.Exists(localPath))
                    {
                        assembly = this.LoadAssemblyFromFile(localPath);
                    }
                    else
                    {
                        // If every probe misses, the call throws when the caller asked for errors
                        // and returns null otherwise.
                        if (fThrowOnError)
                        {
                            throw new AssemblyResolutionFailureException();
                        }
                        return null;
                    }
                }
            }

            return assembly;
        }

        // ensure mscorlib is loaded, so that basic type infrastructure is created
        private void EnsureMscorlibPresent()
        {
            if (m_mscorlib == null)
            {
                // The return value is ignored because LoadAssemblyFromFile sets m_mscorlib itself.
                // Since errors are suppressed, m_mscorlib stays null if no mscorlib.dll is found.
                this.LoadAssemblyWithFakeFusion(new AssemblyName("mscorlib"), false);
            }
        }

        private Assembly GetExistingAssembly(AssemblyName name)
        {
            foreach (var loadedAssembly in m_loadedAssemblies)
            {
                // ReferenceMatchesDefinition checks the requested reference against each loaded
                // definition in load order, and the first match wins.
                if (AssemblyName.ReferenceMatchesDefinition(name, loadedAssembly.GetName()))
                {
                    return loadedAssembly;
                }
            }

            return null;
        }

        /// <summary>
        /// Environment variable naming the folder of the framework binaries to load.
        /// </summary>
        internal const string FrameworkDirectoryVariable = "VIL_FRAMEWORK_DIR";

        // The framework binaries come from the folder the setting names, by default from the
        // runtime this process runs on (whose objects the host hands to the interpreted code).
        private static string GetFrameworkDirectory(ClrVersion version, Processor processor)
        {
            var frameworkDir = Environment.GetEnvironmentVariable(FrameworkDirectoryVariable);
            // An empty variable is treated the same as an unset one.
            if (string.IsNullOrEmpty(frameworkDir))
            {
                frameworkDir = Path.GetDirectoryName(typeof(object).Assembly.Location);
            }

            return frameworkDir;
        }

        private static void CopyFolder(string sourceDir, string destDir)
        {
            // Copies recursively and never overwrites a file already present in the destination,
            // so running it again only adds missing files.
            if (!Directory.Exists(destDir))
            {
                Directory.CreateDirectory(destDir);
            }

            var diSource = new DirectoryInfo(sourceDir);
            foreach (var fiSource in diSource.GetFiles())
            {
                var dest = Path.Combine(destDir, fiSource.Name);
                if (!File.Exists(dest))
                {
                    fiSource.CopyTo(dest);
                }
            }

            foreach (var diSourceSubDir in diSource.GetDirectories())
            {
                CopyFolder(Path.Combine(sourceDir, diSourceSubDir.Name), Path.Combine(destDir, diSourceSubDir.Name));
            }
        }

        private static string GetVersionDirectoryName(ClrVersion version)
        {
            switch (version)
            {
                case ClrVersion.V2:
                    return "v2.0";
                case ClrVersion.V35:
                    return "v3.5";
                case ClrVersion.V35SP1:
                    return "v3.5sp1";
                case ClrVersion.V40:
                    return "v4.0";
                case ClrVersion.V45:
                    return "v4.5";
                case ClrVersion.V45_CoreSystem:
                    return "v4.5.SysBuild";
                case ClrVersion.V451:
                    return "v4.5.1";
                case ClrVersion.V451_Debug:
                    return "v4.5.1.Debug";
                case ClrVersion.V451_CoreSystem:
                    return "v4.5.1.SysBuild";
                case ClrVersion.V451_CoreSystem_Debug:
                    return "v4.5.1.SysBuild.Debug";
                default:
                    // Values outside the declared members, e.g. (ClrVersion)0, end here.
                    throw new ArgumentException("Invalid ClrVersion");
            }
        }

        public Assembly LoadAssemblyFromFile(string path)
        {
            // The metadata is mapped from the file, not copied into managed memory. Dispose
            // releases it through each module's RawMetadata.
            var dispenser = new MetadataDispenser();
            var file = dispenser.OpenFileAsFileMapping(path);

            var assembly = AssemblyFactory.CreateAssembly(this, file, m_factory, path);

            var name = assembly.GetName();
            // The first file named mscorlib, in any letter case, becomes the system assembly and
            // is added to the list.
            if (m_mscorlib == null && name.Name.Equals("mscorlib", StringComparison.InvariantCultureIgnoreCase))
            {
                m_mscorlib = assembly;
            }
            else if (name.Name.Equals(this.GetSystemAssembly().GetName().Name))
            {
                return this.GetSystemAssembly();
            }

            // Only the first mscorlib and assemblies other than the system one are recorded, so
            // GetExistingAssembly and Dispose see each of them once.
            this.m_loadedAssemblies.Add(assembly);
            return assembly;
        }
    }
}
