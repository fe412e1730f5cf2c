/*
 * Returns the visualizers that a debugged value offers. A value that does not implement
 * ISupportsVisualizers yields an empty sequence rather than null.
 */
using DebuggerShared.Helpers;
using DebuggerShared.Services.DebugVisualizers;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Visualizer2010.Misc
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDebugVisualizerService))]
    public class DebugVisualizerService : IDebugVisualizerService
    {
        public IEnumerable<DebuggerVisualization> GetVisualizers(ProfilingServerShared.IDataValue value)
        {
            var supportsVisualizers = value as ISupportsVisualizers;
            if (supportsVisualizers == null)
                return Enumerable.Empty<DebuggerVisualization>();

            return supportsVisualizers.GetVisualizerInfos();
        }
    }
}
