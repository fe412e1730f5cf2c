/*
 * Resolves an assembly name to a file on disk for the interpreter host and loads it through the
 * AssemblyResolver. LoadAssemblyByName hands mscorlib straight to the resolver's system assembly.
 * Any other name is probed by GuessPathFromAssemblyName in a fixed order: the directory of a
 * loaded .exe, the system WinMetadata folder for Windows Runtime names, the GAC, the system
 * assembly's directory, and the directories of assemblies already loaded. Special-cased
 * directories are tried only after all of these miss. GAC lookup either checks known GAC folder
 * layouts on disk or queries a Fusion IAssemblyCache, which can come from a private CLR install
 * named by environment variables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Text;
using Ilrun;
using Microsoft.VisualStudio.Debugger.Metadata;
using Type = Microsoft.VisualStudio.Debugger.Metadata.Type;

namespace Microsoft.VisualStudio.VIL.DebuggerHost
{
    internal static class FusionHelper
    {
        /// <summary>
        /// Mirrors the native structure that QueryAssemblyInfo fills through a ref parameter, so
        /// the field order and sizes must match it exactly; cbAssemblyInfo has to hold the struct
        /// size before the call.
        /// </summary>
        private struct ASSEMBLY_INFO
        {
            public uint cbAssemblyInfo;
            public uint dwAssemblyFlags;
            public ulong uliAssemblySizeInKB;
            /// <summary>
            /// Points into a caller-owned character buffer that Fusion writes the null-terminated
            /// path into, so that buffer must stay pinned for the whole query.
            /// </summary>
            public unsafe char* pszCurrentAssemblyPathBuf;
            /// <summary>
            /// Capacity of the path buffer counted in characters, not bytes.
            /// </summary>
            public uint cchBuf;
        }

        /// <summary>
        /// Matches the CreateAssemblyCache export so it can be called through a function pointer
        /// taken from a fusion.dll loaded from a private CLR directory.
        /// </summary>
        private delegate HResult CreateAssemblyCacheDelegate(
            out IAssemblyCache cache,
            uint dwReserved
            );

        /// <summary>
        /// The order of the declared methods sets the COM vtable layout; the underscore
        /// placeholders are never called, but they keep QueryAssemblyInfo at its native slot.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae")]
        private interface IAssemblyCache
        {
             void UninstallAssembly_();

             /// <summary>
             /// PreserveSig returns the HRESULT instead of throwing, so callers treat any negative
             /// value as failure.
             /// </summary>
             [PreserveSig]
             HResult QueryAssemblyInfo(
               [In] uint dwFlags,
               [In] [MarshalAs(UnmanagedType.LPWStr)] string pszAssemblyName,
               ref ASSEMBLY_INFO pAsmInfo
               );

             void CreateAssemblyCacheItem_();
             void CreateAssemblyScavenger_();
             void InstallAssembly_();
        }

        private static class NativeMethods
        {
            /// <summary>
            /// Used only when no private CLR install root is given, so it binds to whichever
            /// fusion.dll the loader resolves.
            /// </summary>
            [DllImport("fusion.dll", EntryPoint = "CreateAssemblyCache")]
            internal static extern HResult Native_CreateAssemblyCache(out IAssemblyCache cache, uint dwReserved);

            [DllImport("kernel32.dll", SetLastError = true)]
            internal static extern IntPtr LoadLibraryW([MarshalAs(UnmanagedType.LPWStr)] string libName);

            [DllImport("kernel32.dll")]
            [SuppressMessage("Microsoft.Globalization", "CA2101:SpecifyMarshalingForPInvokeStringArguments", MessageId = "1")]
            internal static extern IntPtr GetProcAddress(IntPtr hModule, [MarshalAs(UnmanagedType.LPStr)] string procName);

            [DllImport("mscoree.dll")]
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            internal static extern HResult GetCORVersion(
              [In] [MarshalAs(UnmanagedType.LPWStr)] string buffer,
              int cchBuffer,
              out int dwLength
            );

            [DllImport("mscoree.dll")]
            [SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
            internal static extern HResult LoadLibraryShim(
               [MarshalAs(UnmanagedType.LPWStr)] string szDllName,
               [MarshalAs(UnmanagedType.LPWStr)] string szVersion,
               IntPtr pvReserved,
               out IntPtr phModDll
            );
        }

        const int QUERYASMINFO_FLAG_VALIDATE = 0x1;

        /// <summary>
        /// Read in parallel with s_comPlusVersionPrivateGacs by index; while this is null,
        /// LookupAssemblyInGac makes a single lookup with null settings.
        /// </summary>
        static string[] s_comPlusInstallRootPrivateGacs;
        static string[] s_comPlusVersionPrivateGacs;

        /// <summary>
        /// Returns the loaded assembly, or null when nothing is found and fThrowOnError is false;
        /// with fThrowOnError true a miss throws instead.
        /// </summary>
        internal static Assembly LoadAssemblyByName(
            AssemblyResolver resolver,
            AssemblyName assemblyName,
            bool fThrowOnError,
            IList<SpecialCasedAssemblyLoadInfo> specialCasedAssemblies
            )
        {
            // Only the exact, case-sensitive name "mscorlib" takes this path; the system assembly
            // comes from the resolver with no file probe.
            if (assemblyName.Name.Equals("mscorlib"))
            {
                return resolver.GetSystemAssembly();
            }

            string path = GuessPathFromAssemblyName(resolver, assemblyName);

            // Special-cased directories are consulted only after the general probe fails, so a
            // match in the exe directory, the GAC or a loaded assembly's directory takes priority.
            if (specialCasedAssemblies != null)
            {
                if (path == null)
                {
                    path = ResolveSpecialAssemblies(specialCasedAssemblies, assemblyName);
                }
            }

            if (path != null)
            {
                return resolver.LoadAssemblyFromFile(path);
            }

            if (fThrowOnError)
            {
                // The exception is built by the process's global context from the full display
                // name and then thrown here.
                throw resolver.AppDomain.Process.GlobalContext.GetExceptionForFailedAssemblyLoad(assemblyName.FullName);
            }

            return null;

        }

        private static string ResolveSpecialAssemblies(
            IList<SpecialCasedAssemblyLoadInfo> specialCasedAssemblies,
            AssemblyName nameObject
            )
        {
            // List order is priority: the first entry whose suggested directory actually holds a
            // matching file decides the result.
            foreach (SpecialCasedAssemblyLoadInfo info in specialCasedAssemblies)
            {
                string suggestedDirectory = info.FindSuggestedDirectory(nameObject);
                if (suggestedDirectory != null)
                {
                    string ret = CheckPath(suggestedDirectory, nameObject);
                    if (ret != null)
                    {
                        return ret;
                    }
                }
            }
            return null;
        }

        private static string LookupWinmdAssembly(AssemblyName name)
        {
            // For a Windows Runtime name "Foo", this checks SystemDirectory\WinMetadata\Foo.winmd
            // through the .winmd branch of CheckPath.
            string systemDir = Environment.SystemDirectory;
            string winmdDir = System.IO.Path.Combine(systemDir, "WinMetadata");
            return CheckPath(winmdDir, name);
        }

        /// <summary>
        /// With private GACs configured, each root and version pair is tried in turn and the first
        /// non-null result wins; if none matches, result is null and the HResult of the last
        /// attempt is returned, or E_FAIL if there were no pairs.
        /// </summary>
        internal static HResult LookupAssemblyInGac(AssemblyName name, bool fSystemGacSupercedesRascalGac, out string result)
        {
            if (s_comPlusInstallRootPrivateGacs == null)
            {
                return LookupAssemblyInGacInternal(null, null, fSystemGacSupercedesRascalGac, name, out result);
            }

            HResult hr = HResult.E_FAIL;

            for (int i = 0; i < s_comPlusVersionPrivateGacs.Length; i++)
            {
                hr = LookupAssemblyInGacInternal(
                    s_comPlusInstallRootPrivateGacs[i],
                    s_comPlusVersionPrivateGacs[i],
                    fSystemGacSupercedesRascalGac,
                    name,
                    out result);
                // Success is judged by a non-null path rather than by the HResult.
                if (result != null)
                {
                    return hr;
                }
            }

            result = null;
            return hr;
        }

        private static string GetLocationOfAssemblyInSystemGac(
            bool fLegacyGac,
            bool fV4Point0Prefix,
            AssemblyName name,
            ProcessorArchitecture procArch)
        {
            StringBuilder sb = new StringBuilder();
            // Appending a null value adds nothing, so without SystemDrive the path starts at
            // \Windows\.
            sb.Append(Environment.GetEnvironmentVariable("SystemDrive"));
            sb.Append(@"\Windows\");
            if (!fLegacyGac)
            {
                sb.Append(@"Microsoft.NET\");
            }

            sb.Append(@"Assembly\");

            // Only MSIL, X86 and Amd64 have a GAC folder; any other architecture returns null, and
            // the caller skips that candidate.
            switch (procArch)
            {
                case ProcessorArchitecture.MSIL:
                    sb.Append(@"GAC_MSIL");
                    break;
                case ProcessorArchitecture.X86:
                    sb.Append(@"GAC_32");
                    break;
                case ProcessorArchitecture.Amd64:
                    sb.Append(@"GAC_64");
                    break;
                default:
                    return null;
            }

            sb.Append(@"\");
            sb.Append(name.Name);
            sb.Append(@"\");
            if (fV4Point0Prefix)
            {
                sb.Append("v4.0_");
            }

            int major = 0;
            int minor = 0;
            int build = 0;
            int revision = 0;

            Version version = name.Version;
            if (version != null)
            {
                major = version.Major;
                minor = version.Minor;
                build = version.Build;
                revision = version.Revision;
            }
            sb.AppendFormat("{0}.{1}.{2}.{3}__", major, minor, build, revision);

            byte[] publicKeyToken = name.GetPublicKeyToken();

            Debug.Assert(publicKeyToken != null);

            // Each token byte becomes two uppercase hex digits, so an 8-byte token adds 16
            // characters after "__".
            foreach (byte b in publicKeyToken)
            {
                sb.AppendFormat("{0:X2}", b);
            }

            sb.Append(@"\");
            sb.Append(name.Name);
            sb.Append(@".dll");

            return sb.ToString();
        }

        /// <summary>
        /// The on-disk probe runs only when fSystemGacSupercedesRascalGac is set, no install root
        /// is passed and COMPLUS_InstallRoot is set; in every other case, or when no candidate file
        /// exists, the path comes from a Fusion query.
        /// </summary>
        private static unsafe HResult LookupAssemblyInGacInternal(
            string comPlusInstallRoot,
            string comPlusVersion,
            bool fSystemGacSupercedesRascalGac,
            AssemblyName name,
            out string result)
        {
            //-----------------------------------------------------------------
            // We want to know where Fusion would have put the assembly, so
            // find the first Fusion cache that would have mapped the
            // assembly and return that location.

            // voodoo constants: fSystemGacSupercedesRascalGac is a very niche
            // scenario; the effect is that even you have a public private GAC
            // override enabled, the runtime will still look at the system GAC
            // first. This is only relevant if your process is currently loading
            // the private GAC version of an assembly.

            if (fSystemGacSupercedesRascalGac
                && comPlusInstallRoot == null
                && Environment.GetEnvironmentVariable("COMPLUS_InstallRoot") != null
                )
            {
                // An unsigned name returns E_FAIL here without falling through to the Fusion
                // query.
                if (name.GetPublicKeyToken() == null)
                {
                    // Fusion assumes two things:
                    // 1) since this is happening at debug time and not run-time, assume that the user knows the
                    // version # and hence this is an assembly whose full identity was specified
                    // 2) since they do know the full identity, the identity is strong
                    result = null;
                    return HResult.E_FAIL;
                }

                // Why twice? The first folder name includes an extra v4.0_ at the front
                // This means the assembly was compiled against .NET 4.0, and this tells fusion
                // to NOT apply any v1/v1.1 version policies
                foreach (bool legacyGac in new bool[] { false, true })
                {
                    // Candidates are tried in this order: the newer layout for MSIL, then for the
                    // host process's own architecture (read from mscorlib's name), each without
                    // and then with the v4.0_ prefix; then the legacy layout for the same two
                    // architectures. That is at most six paths.
                    foreach (Microsoft.VisualStudio.Debugger.Metadata.ProcessorArchitecture procArch in new Microsoft.VisualStudio.Debugger.Metadata.ProcessorArchitecture[] { Microsoft.VisualStudio.Debugger.Metadata.ProcessorArchitecture.MSIL, (Microsoft.VisualStudio.Debugger.Metadata.ProcessorArchitecture)typeof(object).Assembly.GetName().ProcessorArchitecture })
                    {
                        // The v4.0_ prefix exists only in the newer GAC layout, so the legacy
                        // layout is tried without it.
                        foreach (bool fV4Point0Prefix in legacyGac ? new bool[] { false } : new bool[] { false, true })
                        {
                            var gacLocation = GetLocationOfAssemblyInSystemGac(legacyGac, fV4Point0Prefix, name, procArch);

                            if (gacLocation != null && System.IO.File.Exists(gacLocation))
                            {
                                result = gacLocation;
                                return HResult.S_OK;
                            }
                        }
                    }
                }
            }

            result = null;

            FusionHelper.IAssemblyCache cache;
            // If the cache cannot be created, that HRESULT is returned unchanged and result stays
            // null.
            HResult hr = CreateAssemblyCache(comPlusInstallRoot, comPlusVersion, out cache);

            // A negative HRESULT has the severity bit set and means failure.
            if ((int)hr < 0)
            {
                return hr;
            }

            ASSEMBLY_INFO asmInfo = new ASSEMBLY_INFO();
            // Fusion uses this size to check which version of the structure it was given.
            asmInfo.cbAssemblyInfo = (uint)Marshal.SizeOf(typeof(ASSEMBLY_INFO));
            char[] cachePath = new char[256]; // The max path is 260, and cross-process dlls are almost surely in the right place.
            // Pinning keeps the buffer from moving while native code writes into it; the path has
            // to be copied out before the block ends.
            fixed (char* ptr = &cachePath[0])
            {
                asmInfo.pszCurrentAssemblyPathBuf = ptr;
                asmInfo.cchBuf = (uint)cachePath.Length;

                uint flags = 0; // NOTE: we do not want QUERYASMINF_FLAG_VALIDATE here because its semantic depends on whether its invoked from native or manged code.

                // With no architecture given, the caller's AssemblyName object is set to MSIL in
                // place, and the caller sees this change.
                bool archSpecified = name.ProcessorArchitecture != Microsoft.VisualStudio.Debugger.Metadata.ProcessorArchitecture.None;
                if (!archSpecified)
                {
                    // If we didn't have a fusion name, rascal may not know whether to use Amd64 or MSIL,
                    // if it's running under wow64.  MSIL is preferable, as it will prevent mixed-format
                    // assembly loading later, so use that as our search GAC-bucket.
                    name.ProcessorArchitecture = Microsoft.VisualStudio.Debugger.Metadata.ProcessorArchitecture.MSIL;
                }

                // Fusion receives the display name with the architecture added as an explicit
                // ProcessorArchitecture attribute.
                string toQuery = name.ToString() + ", ProcessorArchitecture=" + name.ProcessorArchitecture;
                hr = cache.QueryAssemblyInfo(flags, toQuery, ref asmInfo);

                if ((int)hr < 0)
                {
                    if (!archSpecified)
                    {
                        // The retry clones the name first, so the host architecture is set only on
                        // the copy, while the caller's object keeps MSIL.
                        name = name.Clone();
                        name.ProcessorArchitecture = (Microsoft.VisualStudio.Debugger.Metadata.ProcessorArchitecture)typeof(object).Assembly.GetName().ProcessorArchitecture;
                        
                        toQuery = name.ToString() + ", ProcessorArchitecture=" + name.ProcessorArchitecture;
                        hr = cache.QueryAssemblyInfo(flags, toQuery, ref asmInfo);
                    }

                    if ((int)hr < 0)
                    {
                        return hr;
                    }
                }

                // Copies the null-terminated path Fusion wrote into the pinned buffer.
                result = new string(ptr);
            }

            return HResult.S_OK;
        }

        [SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId="err")]
        [SuppressMessage("Microsoft.Usage", "CA1801:ReviewUnusedParameters", MessageId="resolver")]
        private static HResult CreateAssemblyCache(
            string privateClrInstallRoot,
            string privateClrVersion,
            out IAssemblyCache cache)
        {
            // if comPlusInstallRoot is null, use the environment variable, if that's null,
            // we will default to the process settings
            if (privateClrInstallRoot == null)
            {
                // Parameters given as null fall back to these environment variables, and if those
                // are unset too, the process's default fusion.dll is used.
                privateClrInstallRoot = Environment.GetEnvironmentVariable("Interpreter_PrivateClrInstallRoot");
            }
            if (privateClrVersion == null)
            {
                privateClrVersion = Environment.GetEnvironmentVariable("Interpreter_PrivateClrVersion");
            }

            if (privateClrInstallRoot != null)
            {
                // Root D:\clr with version v4.0 loads D:\clr\v4.0\fusion.dll; a null version
                // leaves an empty segment between the two backslashes.
                IntPtr spShimModuleHandle = NativeMethods.LoadLibraryW(privateClrInstallRoot + "\\" + privateClrVersion + "\\" + "fusion.dll");

                int err = Marshal.GetLastWin32Error();

                Debug.Assert(spShimModuleHandle != IntPtr.Zero);

                // Binds the delegate to the CreateAssemblyCache export of the fusion.dll just
                // loaded.
                CreateAssemblyCacheDelegate call = (CreateAssemblyCacheDelegate)Marshal.GetDelegateForFunctionPointer(NativeMethods.GetProcAddress(spShimModuleHandle, "CreateAssemblyCache"), typeof(CreateAssemblyCacheDelegate));

                // HACK HACK HACK We've got to set the environment variables to have a shot at fooling FusionSituation.
                string comPlusInstallRootOld = Environment.GetEnvironmentVariable("COMPLUS_InstallRoot");
                // The COMPLUS variables are process-wide, so for the duration of the call they are
                // visible to anything else that reads them.
                string comPlusVersionOld = Environment.GetEnvironmentVariable("COMPLUS_Version");
                Environment.SetEnvironmentVariable("COMPLUS_InstallRoot", privateClrInstallRoot);
                Environment.SetEnvironmentVariable("COMPLUS_Version", privateClrVersion);

                try
                {
                    return call(out cache, 0);
                }
                finally
                {
                    // The finally block restores the earlier values even if the call throws; a
                    // value that was null removes the variable, and the different casing below
                    // still names the same variable because Windows environment names ignore case.
                    Environment.SetEnvironmentVariable("COMPLUS_InstallRoot", comPlusInstallRootOld);
                    Environment.SetEnvironmentVariable("COMPLUS_VERSION", comPlusVersionOld);
                }
            }
            else
            {
                // With no private install root, the cache comes from the fusion.dll resolved by
                // the loader.
                return NativeMethods.Native_CreateAssemblyCache(out cache, 0);
            }
        }

        /// <summary>
        /// Returns the first hit in probe order; the HResult of the GAC lookup is ignored, and only
        /// its result path counts.
        /// </summary>
        private static string GuessPathFromAssemblyName(AssemblyResolver resolver, AssemblyName name)
        {
            string result;

            // The exe directory is searched across all app domains of the process, not just the
            // resolver's own domain.
            string exeDir = GetExeDir(resolver.AppDomain.Process);
            if (exeDir != null)
            {
                result = CheckPath(exeDir, name);
                if (result != null)
                {
                    return result;
                }
            }

            if(name.ContentType == Microsoft.VisualStudio.Debugger.Metadata.AssemblyContentType.WindowsRuntime)
            {
                result = LookupWinmdAssembly(name);
                // The cast to object makes this a plain reference comparison with null.
                if ((object)result != null)
                {
                    return result;
                }
            }

            LookupAssemblyInGac(name, true, out result);
            if (result != null)
            {
                return result;
            }

            // Probes the directory of the system assembly's Location, which is the directory
            // mscorlib was loaded from.
            result = CheckBySystemAssemblyLocation(resolver.GetSystemAssembly(), name);
            if (result != null)
            {
                return result;
            }

            result = CheckByPreviousBinds(resolver, name);
            if (result != null)
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Uses the first loaded assembly whose name ends in .exe (case-insensitive) and treats
        /// that name as a full path; enumeration order decides which exe wins when there are
        /// several.
        /// </summary>
        private static string GetExeDir(CorProcess process)
        {
            foreach (CorAppDomain appDomain in process.AppDomains)
            {
                AssemblyResolver resolver = Plumbing.GetAssemblyResolver(appDomain);
                {
                    foreach (CorAssembly corAssembly in resolver.EnumerateCorAssemblies())
                    {
                        string assemblyName = corAssembly.Name;

                        if (assemblyName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                        {
                            return System.IO.Path.GetDirectoryName(corAssembly.Name);
                        }
                    }
                }
            }

            return null;
        }

        private static string CheckByPreviousBinds(AssemblyResolver resolver, AssemblyName name)
        {
            // Used only as a set of directories already probed, so each directory is checked once;
            // the int values are ignored.
            Dictionary<string, int> checkedDirs = new Dictionary<string, int>();

            foreach (CorAssembly corAssembly in resolver.EnumerateCorAssemblies())
            {
                string pathThis = System.IO.Path.GetDirectoryName(corAssembly.Name);

                if (!checkedDirs.ContainsKey(pathThis))
                {
                    string result = CheckPath(pathThis, name);
                    if (result != null)
                    {
                        return result;
                    }
                    // Recorded only after a miss, because a hit has already returned.
                    checkedDirs.Add(pathThis, 0);
                }
            }

            return null;
        }

        private static string CheckBySystemAssemblyLocation(Microsoft.VisualStudio.Debugger.Metadata.Assembly systemAssembly, AssemblyName name)
        {
            return CheckPath(System.IO.Path.GetDirectoryName(systemAssembly.Location), name);
        }

        /// <summary>
        /// Windows Runtime names are probed only as .winmd; all other names try .dll first, so .dll
        /// wins when both files exist.
        /// </summary>
        private static string CheckPath(string curDir, AssemblyName name)
        {
            string nameString = name.Name;

            // the debugger doesn't resolve windows assemblies as .exes or .dlls because
            // they are not valid PE images.  Therefore we must first exclude the possibility
            // that a windows .winmd file is being used.
            if (name.ContentType == Microsoft.VisualStudio.Debugger.Metadata.AssemblyContentType.WindowsRuntime)
            {
                return CheckPath(curDir, nameString + ".winmd");
            }

            return CheckPath(curDir, nameString + ".dll") ?? CheckPath(curDir, nameString + ".exe");
        }

        /// <summary>
        /// Returns the combined path only if the file exists at that moment, and null otherwise.
        /// </summary>
        private static string CheckPath(string curDir, string fileName)
        {
            string path = System.IO.Path.Combine(curDir, fileName);
            if (System.IO.File.Exists(path))
            {
                return path;
            }

            return null;
        }
    }
}
