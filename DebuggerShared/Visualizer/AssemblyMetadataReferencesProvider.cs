/*
 * Builds Roslyn C# compilations from the assemblies loaded in the debugged process, so source code
 * can be analyzed against the binaries actually running. DebuggedAssemblyMetadataStore turns
 * module paths reported by ModuleLoadTracker into AssemblyMetadata and caches them by path. When
 * the debugger is about to return to design mode, it disposes and drops all of them and raises
 * AssembliesUnloaded. CompilationCreator picks an assembly for a code file, or else the module of
 * the current stack frame. It then collects that assembly's transitive references through the
 * store and caches one compilation per assembly identity. A module load or a store unload clears
 * that cache and raises CompilationsChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using SafeDebuggerShared.Visualizer.Controller;
using EnvDTE;
using EnvDTE80;
using JetBrains.Annotations;
using Microsoft;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using ReflectionMagic;
using DataValueSharedInterfaces;


namespace DebuggerShared.Visualizer
{
    static class AssemblyMetadataExtensions
    {
        public static AssemblyIdentity GetIdentity(this AssemblyMetadata assemblyMetadata)
        {
            // The identity is read through a dynamic call to GetAssembly, and the cast turns the
            // dynamic result back into a static type.
            return (AssemblyIdentity)assemblyMetadata.AsDynamic().GetAssembly().Identity;
        }

        public static ImmutableArray<AssemblyIdentity> GetReferencedAssembliesIdentities(this AssemblyMetadata assemblyMetadata)
        {
            var assembly = assemblyMetadata.AsDynamic().GetAssembly();
            return (ImmutableArray<AssemblyIdentity>) assembly.AssemblyReferences;
        }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class DebuggedAssemblyMetadataStore
    {
        private readonly ModuleLoadTracker _moduleLoadTracker;

        /// <summary>
        /// Keyed by assembly file path with a culture-invariant, case-insensitive comparer, so
        /// paths that differ only in letter case share one entry.
        /// </summary>
        private readonly Dictionary<string, AssemblyMetadata> _assemblyMetadatas;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check when the cache is
        /// cleared.
        /// </summary>
        public event EventHandler AssembliesUnloaded = delegate { };

        [ImportingConstructor]
        public DebuggedAssemblyMetadataStore(ModuleLoadTracker moduleLoadTracker)
        {
            // A failure here is logged and swallowed, so the shared part is still created even if
            // setup did not finish.
            try
            {
                _assemblyMetadatas = new Dictionary<string, AssemblyMetadata>(StringComparer.InvariantCultureIgnoreCase);
                _moduleLoadTracker = moduleLoadTracker;

                VisualStudioEvents.PreviewDebuggerEnterDesignMode += OnPreviewEnterDesignedMode;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        [CanBeNull]
        public AssemblyMetadata FindLoadedAssembly(AssemblyIdentity identity)
        {
            // Materialized once because enumerating the query may create and cache metadata, and
            // the result is scanned twice below.
            var loadedAssembliesWithTheSameName = FindLoadedAssembliesByName(identity.Name).ToArray();
            // Prefers a same-named assembly whose identity the desktop comparer finds equivalent;
            // otherwise it takes the first same-named one. A version mismatch therefore still
            // yields an assembly, and null comes back only when none with that name is loaded.
            return loadedAssembliesWithTheSameName.FirstOrDefault(candidate => AreEquivalent(identity, candidate.GetIdentity())) ??
                   loadedAssembliesWithTheSameName.FirstOrDefault();
        }

        public IEnumerable<AssemblyMetadata> FindLoadedAssembliesByName(string simpleAssemblyName)
        {
            // Each reported path goes through the path cache; paths whose file is missing give
            // null and are dropped, as is metadata without an identity.
            return _moduleLoadTracker
                .GetLoadedAssemblies(simpleAssemblyName)
                .Select(GetOrCreateAssemblyMetadata)
                .Where(md => md != null && md.GetIdentity() != null);
        }

        public AssemblyMetadata GetOrCreateAssemblyMetadata(string assemblyPath)
        {
            AssemblyMetadata existingAssemblyMetadata;
            if (_assemblyMetadatas.TryGetValue(assemblyPath, out existingAssemblyMetadata))
            {
                return existingAssemblyMetadata;
            }

            // A missing file is not cached, so a later call for the same path checks the disk
            // again.
            if (!File.Exists(assemblyPath))
            {
                return null;
            }

            return _assemblyMetadatas[assemblyPath] = AssemblyMetadata.CreateFromFile(assemblyPath);
        }

        /// <summary>
        /// All cached metadata is disposed before the dictionary is cleared, so none is left open.
        /// Subscribers are told afterwards, so that they can drop anything built from the disposed
        /// metadata.
        /// </summary>
        private void OnPreviewEnterDesignedMode(object sender, DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            foreach (var assemblyMetadata in _assemblyMetadatas.Values)
            {
                assemblyMetadata.Dispose();
            }

            _assemblyMetadatas.Clear();
            AssembliesUnloaded(this, EventArgs.Empty);
        }

        private static bool AreEquivalent(AssemblyIdentity referencedAssembly, AssemblyIdentity candidate)
        {
            // A null identity on either side counts as not equivalent, which sends
            // FindLoadedAssembly to its first-candidate fallback.
            if (referencedAssembly == null || candidate == null)
            {
                return false;
            }

            return DesktopAssemblyIdentityComparer.Default.Compare(referencedAssembly, candidate) == AssemblyIdentityComparer.ComparisonResult.Equivalent;
        }
    }

    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class CompilationCreator
    {
        private readonly ICurrentStackFrameFinder _currentStackFrameFinder;
        /// <summary>
        /// One compilation per assembly identity; entries live until any assembly loads or unloads.
        /// </summary>
        private readonly Dictionary<AssemblyIdentity, Compilation> _cachedCompilations;
        private readonly DebuggedAssemblyMetadataStore _debuggedAssemblyStore;
        private readonly ModuleLoadTracker _moduleLoadTracker;

        public event EventHandler CompilationsChanged;

        [ImportingConstructor]
        public CompilationCreator(ICurrentStackFrameFinder currentStackFrameFinder, DebuggedAssemblyMetadataStore debuggedAssemblyStore, ModuleLoadTracker moduleLoadTracker)
        {
            try
            {
                _currentStackFrameFinder = currentStackFrameFinder;
                _cachedCompilations = new Dictionary<AssemblyIdentity, Compilation>();
                _debuggedAssemblyStore = debuggedAssemblyStore;
                _moduleLoadTracker = moduleLoadTracker;

                // Both unloads and new module loads invalidate the cache, since a newly loaded
                // module can supply a reference that was missing when a compilation was built.
                _debuggedAssemblyStore.AssembliesUnloaded += OnAssembliesLoadedOrUnloaded;
                _moduleLoadTracker.ModuleLoaded += OnAssembliesLoadedOrUnloaded;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        [CanBeNull]
        internal Compilation GetOrCreateCompilation(string codeFullPath)
        {
            // The assembly of the code file's project wins; the module of the current frame is
            // only a fallback. Null is returned when neither gives an assembly with an identity.
            var assembly = FindAssemblyThatContainsCodeFile(codeFullPath) ?? FindCurrentlyExecutingAssembly();
            if (assembly is null || assembly.GetIdentity() is null)
            {
                return null;
            }
            return _cachedCompilations.GetOrCreateValue(
                assembly.GetIdentity(),
                _ => CreateCompilation(assembly));
        }

        private Compilation CreateCompilation(AssemblyMetadata assembly)
        {
            // References are the loaded assemblies reachable from this one, plus facade
            // references, plus the assembly itself.
            IEnumerable<MetadataReference> referencedAssemblies =
                GetReferencedAssemblies(assembly.GetIdentity())
                    .Append(assembly.GetReference());

            // Named after the assembly's simple name and created without syntax trees, so it
            // carries only metadata references.
            return CSharpCompilation.Create(assembly.GetIdentity().Name, options: GetCompilationOptions())
                .AddReferences(referencedAssemblies)
                .WithImportPrivateMembers();
        }

        private CSharpCompilationOptions GetCompilationOptions()
        {
            // Uses the same desktop identity comparer as the store's equivalence check, so
            // reference matching follows the same rules in both places.
            return new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary,
                assemblyIdentityComparer: DesktopAssemblyIdentityComparer.Default);
        }

        [CanBeNull]
        private AssemblyMetadata FindCurrentlyExecutingAssembly()
        {
            // Null when there is no current frame or the tracker knows no module path for it.
            if (_currentStackFrameFinder.CurrentVsSdkFrame == null)
            {
                return null;
            }
            var currentExecutingAssembly = _moduleLoadTracker.GetModulePath(_currentStackFrameFinder.CurrentVsSdkFrame);
            if (currentExecutingAssembly == null)
            {
                return null;
            }
            return _debuggedAssemblyStore.GetOrCreateAssemblyMetadata(currentExecutingAssembly);
        }

        [CanBeNull]
        private AssemblyMetadata FindAssemblyThatContainsCodeFile(string codeFileFullPath)
        {
            if (codeFileFullPath is null)
            {
                return null;
            }

            var projectContainingFile = codeFileFullPath.GetContainingProject();
            if (projectContainingFile is null)
            {
                return null;
            }
            
            // Matches the project's name against simple assembly names and takes the first hit. A
            // project whose assembly name differs from its project name finds nothing, and the
            // caller falls back to the stack frame.
            var debuggedAssembliesWithTheSameName = _debuggedAssemblyStore.FindLoadedAssembliesByName(projectContainingFile.Name);

            return debuggedAssembliesWithTheSameName.FirstOrDefault();
        }

        private IEnumerable<MetadataReference> GetReferencedAssemblies(AssemblyIdentity identity)
        {
            // Walks the identities reachable from identity through
            // GetReferencedAssemblyIdentities, maps each to loaded metadata and drops those not
            // loaded in the debuggee.
            var referencedAssemblies = identity
                .Traverse(GetReferencedAssemblyIdentities)
                .Select(FindAssembly)
                .WhereNotNull()
                .ToList();

            return referencedAssemblies
                .Select(m => m.GetReference())
                .Concat(PortableClassLibraryReferenceHelper.GetFacadeReferences(FindAssembly(identity), referencedAssemblies));
        }

        private AssemblyMetadata FindAssembly(AssemblyIdentity assembly)
        {
            return _debuggedAssemblyStore.FindLoadedAssembly(assembly);
        }

        private IEnumerable<AssemblyIdentity> GetReferencedAssemblyIdentities(AssemblyIdentity assemblyIdentity)
        {
            // An empty result for a null or unloaded identity ends the walk along that branch.
            if (assemblyIdentity == null)
            {
                return Enumerable.Empty<AssemblyIdentity>();
            }
            var assemblyMetadata = FindAssembly(assemblyIdentity);
            if (assemblyMetadata == null)
            {
                return Enumerable.Empty<AssemblyIdentity>();
            }

            return (ImmutableArray<AssemblyIdentity>)assemblyMetadata.AsDynamic().GetAssembly().AssemblyReferences;
        }

        private void OnAssembliesLoadedOrUnloaded(object sender, EventArgs e)
        {
            _cachedCompilations.Clear();
            // Null-conditional because, unlike AssembliesUnloaded, this event has no default
            // handler.
            CompilationsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
