/*
 * At start-up, MEF exports this class as a shared IStartable, and it takes two DLL names in its
 * own assembly's folder and passes the full path of each one found on disk to
 * AccessControlUtils.SetFileAccessToEveryone.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Collections.Generic;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Services.AccessControl
{
    [Export(typeof(IStartable))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SetLiteAccessControlService : IStartable
    {
        public void Start()
        {
            FixAceessControlList();
        }

        private static void FixAceessControlList()
        {
            // Any exception from the lookup, logging or permission call ends the loop and is
            // discarded, so Start returns normally and later names are skipped.
            try
            {
                var assemblyFolder = Consts.GetAssemblyPathByType(typeof(SetLiteAccessControlService));
                Logger.SolvaVex.Debug("Start Setting correct permissions for DLLs in lite version");

                foreach (var dllName in new List<string> { "MemoryMessagePipe.dll", "SolvaVex.Infrastructure.Common.dll" })
                {
                    var fullName = Path.Combine(assemblyFolder, dllName);
                    // A missing file is skipped without logging.
                    if (File.Exists(fullName))
                    {
                        AccessControlUtils.SetFileAccessToEveryone(fullName);
                        Logger.SolvaVex.Debug($"Setting correct permissions for {fullName} succeed");
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        public bool CanWaitForIdle => true;
    }
}
