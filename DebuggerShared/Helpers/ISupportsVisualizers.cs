/*
 * Exposes the debugger visualizations that apply to an implementer.
 */
using System.Collections.Generic;
using DebuggerShared.Services.DebugVisualizers;

namespace DebuggerShared.Helpers
{
    public interface ISupportsVisualizers
    {
        IEnumerable<DebuggerVisualization> GetVisualizerInfos();
    }
}
