using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Visualizer.StatementsVisualization.Model
{
    public partial class CompleteExpressionViewModel
    {
        /// <summary>
        /// One vertex per part of the statement that has a value, in evaluation order (the parts
        /// of a?.b after a), each joined to its nearest valued ancestor; when several parts have no
        /// valued ancestor a vertex for the whole statement becomes their root.
        /// </summary>
        private SimplifyTree CreateGraph(SyntaxNode root)
        {
            var graph = new SimplifyTree(false);
            var vertices = root.VisitProperly().Select(n => CreateVertex(graph, n)).WhereNotNull().ToList();
            UnifyRoots(graph, root, vertices);
            graph.AddVertexRange(vertices);
            var edgeNumber = 0;
            foreach (var vertex in vertices)
            {
                var parent = FindParent(vertex, vertices);
                if (parent != null)
                {
                    graph.AddEdge(new BooleanGraphEdge((edgeNumber++).ToString(), parent, vertex));
                }
            }
            return graph;
        }
    }
}
