/*
 * Supplies Roslyn metadata references to framework facade assemblies. They are needed when the
 * assembly being compiled is not itself portable but references a portable class library. An
 * assembly counts as portable when it references System.Runtime with one specific public key
 * token. mscorlib is likewise matched by name and token. Facades come from the first existing
 * Facades folder under the .NET Framework reference assemblies, trying versions newest first.
 * GetFacadeReferences is a lazy iterator that yields nothing when any step fails.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using Microsoft.CodeAnalysis;
using DebuggerShared.Helpers;

namespace DebuggerShared.Visualizer
{
    public static class PortableClassLibraryReferenceHelper
    {
        /// <summary>
        /// True only when the compiled assembly is not portable and at least one of its references
        /// is.
        /// </summary>
        private static bool NeedToAddPortableFacadeLibraries(AssemblyMetadata assembly, List<AssemblyMetadata> referencedAssemblies)
        {
            return !IsPortableClassLibrary(assembly) && referencedAssemblies.Any(IsPortableClassLibrary);
        }

        private static string GetReferenceAssembliesPath()
        {
            // Prefers the 32-bit Program Files folder and falls back to ProgramFiles when that
            // variable is unset or empty.
            var programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");

            if (string.IsNullOrEmpty(programFilesPath))
            {
                programFilesPath = Environment.GetEnvironmentVariable("ProgramFiles");
            }

            if (string.IsNullOrEmpty(programFilesPath))
            {
                return null;
            }

            return Path.Combine(programFilesPath, "Reference Assemblies", "Microsoft", "Framework", ".NETFramework");
        }

        /// <summary>
        /// Runs lazily when enumerated; each failed check ends the sequence with no references.
        /// </summary>
        public static IEnumerable<PortableExecutableReference> GetFacadeReferences(AssemblyMetadata assembly, List<AssemblyMetadata> referencedAssemblies)
        {
            // Compiling PCLs requires adding the facade assemblies.
            // We explicitly compile using mscorlib 4.0, so we have to add additional facade assemblies from the reference assemblies directory.
            if (!NeedToAddPortableFacadeLibraries(assembly, referencedAssemblies))
            {
                yield break;
            }

            // The facade lookup runs only when mscorlib is among the references.
            var mscorlib = referencedAssemblies.FirstOrDefault(r => IsMscorlib(r.GetIdentity()));
            if (mscorlib == null)
            {
                yield break;
            }

            string facadesDirectory;
            if (!GetFacadesDirectory(mscorlib, out facadesDirectory))
            {
                yield break;
            }

            string[] files;
            try
            {
                // Only the top level of the folder is listed. Any exception from listing ends the
                // sequence empty.
                files = Directory.GetFiles(facadesDirectory, "*.dll", SearchOption.TopDirectoryOnly);
            }
            catch
            {
                yield break;
            }

            foreach (var file in files)
            {
                // One file-based metadata reference is yielded per DLL found.
                yield return MetadataReference.CreateFromFile(file);
            }
        }

        private static bool GetFacadesDirectory(AssemblyMetadata mscorlib, out string facadesDirectory)
        {
            var referenceAssembliesPath = GetReferenceAssembliesPath();

            // Ordered newest first, so the highest existing version wins; if v4.6 is absent but
            // v4.5.2 exists, v4.5.2's Facades folder is used.
            var targetFrameworks = new[]
                {
                    "v4.6",
                    "v4.5.2",
                    "v4.5.1",
                    "v4.5",
                    "v4",
                };

            foreach (var t in targetFrameworks)
            {
                facadesDirectory = Path.Combine(referenceAssembliesPath, t, "Facades");
                if (Directory.Exists(facadesDirectory))
                {
                    return true;
                }
            }

            facadesDirectory = null;
            return false;
        }

        /// <summary>
        /// These tokens are compared byte by byte with an identity's public key token, and names
        /// are compared ordinally, so case matters.
        /// </summary>
        private static readonly ImmutableArray<byte> SystemRuntimePublicKeyToken = ImmutableArray.Create<byte>(0xb0, 0x3f, 0x5f, 0x7f, 0x11, 0xd5, 0x0a, 0x3a);
        private static readonly ImmutableArray<byte> MscorlibPublicKeyToken = ImmutableArray.Create<byte>(0xb7, 0x7a, 0x5c, 0x56, 0x19, 0x34, 0xe0, 0x89);

        private static bool IsPortableClassLibrary(AssemblyMetadata md)
        {
            return HasSystemRuntime(md.GetReferencedAssembliesIdentities());
        }

        private static bool HasSystemRuntime(IEnumerable<AssemblyIdentity> identities)
        {
            return identities.Any(IsSystemRuntime);
        }

        private static bool IsMscorlib(AssemblyIdentity identity)
        {
            return
                string.Equals(identity.Name, "mscorlib", StringComparison.Ordinal) &&
                identity.PublicKeyToken.SequenceEqual(MscorlibPublicKeyToken);
        }

        private static bool IsSystemRuntime(AssemblyIdentity identity)
        {
            return
                string.Equals(identity.Name, "System.Runtime", StringComparison.Ordinal) &&
                identity.PublicKeyToken.SequenceEqual(SystemRuntimePublicKeyToken);
        }
    }
}
