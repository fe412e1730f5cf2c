/*
 * Declares a GraphSharp layout control fixed to boolean vertices, BooleanGraphEdge edges and the
 * SimplifyTree graph, so it can be used directly in XAML.
 */
using GraphSharp.Controls;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using QuickGraph.Serialization;
using QuickGraph.Algorithms;
using QuickGraph;

namespace DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph
{
    public class SimplifyGraphControl : GraphLayout<BooleanVertex, BooleanGraphEdge, SimplifyTree>
    {
        public SimplifyGraphControl() { }
    }
}
