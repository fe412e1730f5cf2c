/*
 * Treats a bidirectional graph of boolean vertices as a tree rooted at the first vertex, and
 * offers depth, parent, child and sibling lookups for layout. Each lookup scans all vertices or
 * edges, so it costs time proportional to the graph size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuickGraph;
using QuickGraph.Algorithms;
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Visualizer.StatementsVisualization.BooleanGraph
{
    public class SimplifyTree : BidirectionalGraph<BooleanVertex, BooleanGraphEdge>
    {
        public SimplifyTree(bool allowParallelEdges)
               : base(allowParallelEdges)
        { }

        /// <summary>
        /// The root is simply the first vertex enumerated, and an empty graph makes First throw.
        /// </summary>
        public BooleanVertex GetRoot()
        {
            return Vertices.First();
        }

        /// <summary>
        /// Runs a unit-weight Dijkstra search from the root and counts the path edges whose source
        /// shows a simplify box. For example, on root→A→B where root and A show boxes, B has depth
        /// 2. An unreachable vertex gets 0.
        /// </summary>
        public int GetDisplayDepth(BooleanVertex booleanVertex)
        {
            IEnumerable<BooleanGraphEdge> edges;
            this.ShortestPathsDijkstra(e => 1, GetRoot()).Invoke(booleanVertex, out edges);
            if (edges != null)
            {
                return edges.Count(e => e.Source.ShouldShowSimplifyBox());
            }
            return 0;
        }

        /// <summary>
        /// Children come back in the graph's vertex order, and a self-loop is excluded.
        /// </summary>
        public IEnumerable<BooleanVertex> GetChildren(BooleanVertex vertex)
        {
            return Vertices.Where(vx => (ContainsEdge(vertex, vx) && vx != vertex));
        }

        public IEnumerable<BooleanVertex> GetAncestors(BooleanVertex vertex)
        {
            return vertex.Generate(GetParent);
        }

        /// <summary>
        /// Returns null for the root. A vertex with two incoming edges makes SingleOrDefault throw.
        /// </summary>
        public BooleanVertex GetParent(BooleanVertex vertex)
        {
            return Vertices.SingleOrDefault(vx => ContainsEdge(vx, vertex));
        }

        /// <summary>
        /// Returns the next child of the same parent. After the last child, it climbs and uses the
        /// parent's next sibling. For example, with root→{A,B} and B→{C,D}, D climbs to B and then
        /// to root, so it returns root itself.
        /// </summary>
        public BooleanVertex GetNextSibling(BooleanVertex vertex)
        {
            var vertexParent = GetParent(vertex);
            if (vertexParent == null)
            {
                return vertex;
            }
            var myChildren = GetChildren(vertexParent).ToList();
            if (vertex != myChildren.Last())
            {
                return myChildren[myChildren.IndexOf(vertex) + 1];
            }
            return GetNextSibling(vertexParent);
        }

        /// <summary>
        /// This mirrors GetNextSibling. Before the first child it climbs to the parent's previous
        /// sibling, ending at the root.
        /// </summary>
        public BooleanVertex GetPreviousSibling(BooleanVertex vertex)
        {
            var vertexParent = GetParent(vertex);
            if (vertexParent == null)
            {
                return vertex;
            }
            var myChildren = GetChildren(vertexParent).ToList();
            if (vertex != myChildren.First())
            {
                return myChildren[myChildren.IndexOf(vertex) - 1];
            }
            return GetPreviousSibling(vertexParent);
        }
    }
}
