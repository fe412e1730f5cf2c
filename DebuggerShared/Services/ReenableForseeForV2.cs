/*
 * Turns the for-each visualization setting back on once at startup, then records that in a
 * persisted flag so later starts leave the user's choice alone.
 */
using SolvaVex.Infrastructure.Common.Services;
using System.ComponentModel.Composition;

namespace DebuggerShared.Services
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ReenableForseeForV2: IStartable
    {
        public void Start()
        {
            if (!ElviRioSettings.Default.WasForeseeReenabledForV2)
            {
                ElviRioSettings.Default.IsForEachVisualizationEnabled = true;
                ElviRioSettings.Default.WasForeseeReenabledForV2 = true;
                ElviRioSettings.Default.Save();
            }
        }

        public bool CanWaitForIdle
        {
            get { return true; }
        }
    }
}
