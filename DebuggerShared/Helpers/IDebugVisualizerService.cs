/*
 * Returns the visualizations available for a given data value; the result may hold several.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using DebuggerShared.Services.DebugVisualizers;
using ProfilingServerShared;

namespace DebuggerShared.Helpers
{
    public interface IDebugVisualizerService
    {
        IEnumerable<DebuggerVisualization> GetVisualizers(IDataValue value);
    }
}
