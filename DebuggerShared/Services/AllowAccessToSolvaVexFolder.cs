/*
 * Startup task that changes the access rights of SolvaVex's temporary folder through
 * AccessControlUtils, reporting CanWaitForIdle as true. Start wraps the call in a TraceStopWatch,
 * which is disposed when the call returns or throws.
 */
using System.ComponentModel.Composition;
using System.Diagnostics.CodeAnalysis;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AllowAccessToSolvaVexFolder: IStartable
    {
        public void Start()
        {
            using (new TraceStopWatch("Enable access to SolvaVex output folder"))
            {
                SolvaVex.Infrastructure.Common.AccessControlUtils.SetDirectoryAccessToEveryone(SolvaVex.Infrastructure.Common.Consts.TempFolder);
            }
        }

        public bool CanWaitForIdle => true;
    }
}
