/*
 * At startup, through IStartable, grants everyone access to a fixed list of DLL files in the
 * folder of this assembly. The change itself is done by
 * AccessControlUtils.SetFileAccessToEveryone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Pipes;
using System.Security.AccessControl;
using System.Security.Principal;

using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Services.AccessControl
{
    [Export(typeof(IStartable))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SetAccessControlService : IStartable
    {
        public void Start()
        {
            FixAceessControlList();
        }

        private static void FixAceessControlList()
        {
            // A single try covers the whole loop, so an exception on one file stops the remaining
            // files from being processed and is only logged.
            try
            {
                string assemblyPath = Consts.GetAssemblyPathByType(typeof(SetAccessControlService));

                Logger.SolvaVex.Debug("Start Setting correct permissions for DLLs in full version");
                var assemblies = new List<string>
                {
                    "SolvaVex.Infrastructure.Common.dll",
                    "SolvaVex.Newtonsoft.Json35.dll",
                    "SolvaVex.Newtonsoft.Json40.dll",
                    "DebuggerShim.dll",
                    "DebuggerShim.CLR4.dll",
                    "protobuf-net.dll",
                    "SolvaVex.Debugger.Probe.dll"
                };

                foreach (string assembly in assemblies)
                {
                    string path = Path.Combine(assemblyPath, assembly);
                    // Files that are not present are skipped without any log entry; only files
                    // that succeed are logged.
                    if (File.Exists(path))
                    {
                        AccessControlUtils.SetFileAccessToEveryone(path);

                        Logger.SolvaVex.Debug($"Setting correct permissions for {path} succeed");
                    }
                }
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error", ex);
            }
        }

        /// <summary>
        /// Returns the constant true for every instance.
        /// </summary>
        public bool CanWaitForIdle
        {
            get { return true; }
        }
    }
}
