/*
 * Holds node identifiers that selection requests carry to the state-specific selection setters.
 */
using System.Collections.Generic;
using DebuggerShared.Visualizer.WatchTree.Model;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    public class NavigationVisualizationInfo
    {
        internal IEnumerable<NodeUniqueIdentifier> ExpandedNodeIdentifiers { get; set; }
    }
}
