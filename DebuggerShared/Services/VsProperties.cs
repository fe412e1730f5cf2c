/*
 * Reports facts about the running editor instance and is exported through MEF as one shared
 * instance. The constructor reads the edition and version from the DTE object, then derives the
 * instance suffix from the name of the user settings registry key. SupportsIntelliTrace combines
 * the version, the edition check and a shell query for the matching package.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Win32;
using EnvDTE80;
using Microsoft.VisualStudio.Shell.Interop;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using IServiceProvider = System.IServiceProvider;

namespace DebuggerShared.Services
{
    [Export(typeof (IVsProperties))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class VsProperties : IVsProperties
    {
        private readonly IServiceProvider _serviceProvider;
        private readonly string _rootSuffix;
        private readonly string _edition;
        private readonly Version _version;
        private IVsShell _shell;

        public VsProperties()
        {
            _serviceProvider = VisualStudioServices.Package;
            _shell = VisualStudioServices.GetService<SVsShell, IVsShell>();

            var dte2 = VisualStudioServices.GetService<SDTE, DTE2>();
            _edition = dte2.Edition;
            // Must be set before GetVsRootSuffix runs, because that method reads Version. An
            // unparseable version string makes the constructor throw.
            _version = new Version(dte2.Version);
            _rootSuffix = GetVsRootSuffix();
        }

        public Version Version
        {
            get { return _version; }
        }

        public string RootSuffix
        {
            get { return _rootSuffix; }
        }

        public RegistryKey UserSettingsRoot
        {
            get { return Microsoft.VisualStudio.Shell.VSRegistry.RegistryRoot(_serviceProvider, __VsLocalRegistryType.RegType_UserSettings, true); }
        }

        public bool IsUltimateEdition
        {
            get { return _edition.Equals("Ultimate", StringComparison.OrdinalIgnoreCase); }
        }

        public RegistryKey ConfigRoot
        {
            get { return Microsoft.VisualStudio.Shell.VSRegistry.RegistryRoot(_serviceProvider, __VsLocalRegistryType.RegType_Configuration, false); }
        }

        public bool SupportsIntelliTrace()
        {
            // The checks short-circuit, so the shell is queried for the package only when the
            // major version is 10 or later and the edition is Ultimate.
            return Version.Major >= 10 && IsUltimateEdition && IsIntelliTracePackageInstalled(Version.Major);
        }

        private bool IsIntelliTracePackageInstalled(int version)
        {
            var packageGuid = version == 10 ? Guids.guidV10IntelliTracePackage : Guids.guidIntelliTracePackage;
            int installed;
            // Counts as installed only if the call succeeds and returns a nonzero flag. A failed
            // HRESULT counts as not installed.
            var installedInShell = HResult.Succeeded(_shell.IsPackageInstalled(ref packageGuid, out installed)) && Convert.ToBoolean(installed);
            if (!installedInShell)
            {
                Logger.SolvaVex.Warn(string.Format("vs{0} Ultimate edition detected, but IntelliTrace package with Guid {1} is not installed.", version, packageGuid));
            }
            return installedInShell;
        }

        private string GetVsRootSuffix()
        {
            var hiveName = GetHiveName();
            // Keeps the major and minor parts, e.g. "11.0". A hive named "11.0Exp" then yields the
            // suffix "Exp", and a hive of exactly "11.0" yields an empty suffix.
            var startingName = Version.ToString(2);
            if (hiveName.StartsWith(startingName))
            {
                return hiveName.Substring(startingName.Length);
            }

            throw new InvalidOperationException("Unable to find the root suffix");
        }

        private string GetHiveName()
        {
            string path;
            using (var userSettingsRoot = UserSettingsRoot)
            {
                path = userSettingsRoot.Name;
            }
            // Takes the last path segment of the key name. If there is no backslash, LastIndexOf
            // returns -1 and the whole name is used.
            return path.Substring(path.LastIndexOf(@"\") + 1);
        }
    }
}
