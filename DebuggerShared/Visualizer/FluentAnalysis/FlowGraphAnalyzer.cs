/*
 * Indexes the real nodes of a flow graph so callers can name a node by operator, lambda and
 * position, and can walk between the items one operator consumes and the items it produces. Each
 * constructor groups real vertices by operator, then by lambda, then orders them by node index to
 * assign dense positions, and keeps a two-way map between nodes and these identifiers. Query
 * methods resolve the consumed, produced or lambda slot through the proxy and then check it
 * against that map. Edge groups per operator come either from the operator's declared connection
 * type or from a connected-component search, and are cached. The extension classes chain these
 * lookups across lambdas and operators to map indexes and trace default edge paths.
 */
namespace DebuggerShared.Visualizer.FluentAnalysis
{
    using DebuggerShared.Extension_Methods;
    using JetBrains.Annotations;
    using Microsoft.CodeAnalysis;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class FlowGraphAnalyzer
    {
        /// <summary>
        /// Slot-to-node map filled once by the constructors; an identifier is valid for this
        /// analyzer only if it is a key here.
        /// </summary>
        private readonly Dictionary<NodeIdentifier, FlowNode> _mapOperatorAndIndexToNode = new Dictionary<NodeIdentifier, FlowNode>();
        /// <summary>
        /// Inverse of the slot map, so each real node yields its own identifier; indexer lookups
        /// into it throw if a node was never mapped.
        /// </summary>
        private readonly Dictionary<FlowNode, NodeIdentifier> _mapNodeToOperatorAndIndex = new Dictionary<FlowNode, NodeIdentifier>();
        /// <summary>
        /// Groups cached per (consumed lambda, produced lambda) pair; the tuple key matches only
        /// when both identifiers compare equal.
        /// </summary>
        private readonly Dictionary <Tuple<LambdaIdentifier, LambdaIdentifier>, List<FlowGraphGroup>> _calculatedGroupsCache = new Dictionary<Tuple<LambdaIdentifier, LambdaIdentifier>, List<FlowGraphGroup>>();
        /// <summary>
        /// Groups cached per operation index, on top of the pair cache, so a repeated call skips
        /// resolving the lambdas through the proxy.
        /// </summary>
        private readonly Dictionary<int, List<FlowGraphGroup>> _groupByOperationIndexCache = new Dictionary<int, List<FlowGraphGroup>>();

        /// <summary>
        /// Shared analyzer over an empty proxy; it has no mapped slots, so every lookup on it
        /// yields null or empty results.
        /// </summary>
        public static readonly FlowGraphAnalyzer EmptyGraph;
        private readonly FlowGraphProxy _flowGraph;

        static FlowGraphAnalyzer()
        {
            EmptyGraph = new FlowGraphAnalyzer(new FlowGraphProxy());
        }

        internal FlowGraphAnalyzer(FlowGraph flowGraph)
        {
            _flowGraph = new FlowGraphProxy(flowGraph);

            // Only nodes flagged as real get slots; grouping by operator then lambda makes each
            // (operator, lambda, position) triple unique, so the Add calls below cannot hit a
            // duplicate key from this path.
            _flowGraph.Vertices
                .Where(n => n.RealNode)
                .GroupBy(v => v.OperatorIndex)
                .OrderBy(g => g.Key).ForEach(group =>
                    {
                        MapByOperationIndex(@group.Key, group);
                    }
                );
        }

        public FlowGraphAnalyzer(FlowGraphProxy flowGraphProxy)
        {
            _flowGraph = flowGraphProxy;

            // Same mapping as the internal constructor, run over a proxy supplied by the caller.
            _flowGraph.Vertices
                .Where(n => n.RealNode)
                .GroupBy(v => v.OperatorIndex)
                .OrderBy(g => g.Key).ForEach(group =>
                    {
                        MapByOperationIndex(@group.Key, group);
                    }
                );
        }

        public bool IsEmpty
        {
            // Counts all vertices, not only real ones, so a graph with only non-real vertices is
            // not reported as empty.
            get { return !_flowGraph.Vertices.Any(); }
        }

        [NotNull]

        public FlowGraphProxy Graph
        {
            get { return _flowGraph; }
        }

        #region LINQ Operator Analyzer

        /// <summary>
        /// Splits one operator's real nodes by lambda index and maps each lambda in ascending
        /// order.
        /// </summary>
        private void MapByOperationIndex(int operationIndex, IEnumerable<FlowNode> nodesByOperationIndex)
        {
            nodesByOperationIndex
                .GroupBy(v => v.LambdaIndex)
                .OrderBy(g => g.Key).ForEach(group =>
                    {
                        MapByOperationIndexAndLambda(operationIndex, @group.Key, group);
                    }
                );
        }

        private void MapByOperationIndexAndLambda(int operationIndex, int lambdaIndex, IEnumerable<FlowNode> nodesByOperationIndexAndLambda)
        {
            // Position is assigned by order of node Index, not the raw Index itself: nodes with
            // Index 4, 9 and 12 in one lambda become positions 0, 1 and 2.
            foreach (var indexAndNode in nodesByOperationIndexAndLambda.OrderBy(n => n.Index).Select((n, index) => new { Node = n, InOperationIndex = index}))
            {
                var nodeIdentifier = CreateSlot(operationIndex, lambdaIndex, indexAndNode.InOperationIndex);
                _mapOperatorAndIndexToNode.Add(nodeIdentifier, indexAndNode.Node);
                _mapNodeToOperatorAndIndex.Add(indexAndNode.Node, nodeIdentifier);
            }            
        }

        /// <summary>
        /// Picks the real vertex with the lowest Index in the lambda this operation consumes and
        /// returns its mapped identifier, or null if that lambda has no real vertex.
        /// </summary>
        public NodeIdentifier GetFirstConsumedNodeIdentifier(int operationIndex)
        {
            var consumedIdentifier = Graph.GetConsumedIdentifier(operationIndex);
            var firstNode = Graph.RealVertices
                .Where(v => v.OperatorIndex == consumedIdentifier.OperationIndex && v.LambdaIndex == consumedIdentifier.LambdaIndex)
                .OrderBy(v => v.Index)
                .FirstOrDefault();
            if (firstNode == null)
            {
                return null;
            }
            // TryGetValue leaves the identifier null when the found vertex is missing from the
            // map, so a null can come from here as well as from the early return.
            _mapNodeToOperatorAndIndex.TryGetValue(firstNode, out var nodeIdentifier);
            return nodeIdentifier;
        }

        public NodeIdentifier GetFirstProducedNodeIdentifier(int operationIndex)
        {
            var producedIdentifier = Graph.GetProducedIdentifier(operationIndex);
            var firstNode = Graph.RealVertices
                .Where(v => v.OperatorIndex == producedIdentifier.OperationIndex && v.LambdaIndex == producedIdentifier.LambdaIndex)
                .OrderBy(v => v.Index)
                .FirstOrDefault();
            if (firstNode == null)
            {
                return null;
            }
            _mapNodeToOperatorAndIndex.TryGetValue(firstNode, out var nodeIdentifier);
            return nodeIdentifier;
        }

        /// <summary>
        /// Returns null rather than throwing when the identifier is not a mapped slot.
        /// </summary>
        public FlowNode GetFlowNodeByNodeIdentifier(NodeIdentifier nodeIdentifier)
        {
            if (_mapOperatorAndIndexToNode.TryGetValue(nodeIdentifier, out var node))
            {
                return node;
            }
            return null;
        }

        /// <summary>
        /// Builds a candidate slot in the consumed lambda and returns it only when a node is mapped
        /// there, so an out-of-range position gives null.
        /// </summary>
        public NodeIdentifier GetConsumedNodeIdentifier(int operationIndex, int consumedNodeIndex)
        {
            var consumedIdentifier = _flowGraph.GetConsumedIdentifier(operationIndex);
            var nodeIdentifier = new NodeIdentifier(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, consumedNodeIndex);
            if (_mapOperatorAndIndexToNode.ContainsKey(nodeIdentifier))
            {
                return nodeIdentifier;
            }
            return null;
        }

        /// <summary>
        /// Same check as the consumed and produced variants, but for an explicit lambda of the
        /// operation as resolved by the proxy.
        /// </summary>
        public NodeIdentifier GetLambdaNodeIdentifier(int operationIndex, int lambdaIndex, int lambdaNodeIndex)
        {
            var lambdaIdentifier = _flowGraph.GetLambdaIdentifier(operationIndex, lambdaIndex);
            var nodeIdentifier = new NodeIdentifier(lambdaIdentifier.OperationIndex, lambdaIdentifier.LambdaIndex, lambdaNodeIndex);
            return _mapOperatorAndIndexToNode.ContainsKey(nodeIdentifier) ? nodeIdentifier : null;
        }

        public NodeIdentifier GetProducedNodeIdentifier(int operationIndex, int producedNodeIndex)
        {
            var producedIdentifier = _flowGraph.GetProducedIdentifier(operationIndex);
            var nodeIdentifier = new NodeIdentifier(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex, producedNodeIndex);
            if (_mapOperatorAndIndexToNode.ContainsKey(nodeIdentifier))
            {
                return nodeIdentifier;
            }
            return null;
        }

        /// <summary>
        /// Maps each real parent to its position within its own lambda; a null or unmapped
        /// identifier yields an empty array, while a parent absent from the map would make the
        /// indexer throw.
        /// </summary>
        public int[] GetSourceIndexes(NodeIdentifier nodeIdentifier)
        {
            // The out node is not used; the TryGetValue only gates the lookup below.
            if (nodeIdentifier != null && _mapOperatorAndIndexToNode.TryGetValue(nodeIdentifier, out var node))
            {
                return GetRealSourceFlowNodes(nodeIdentifier).Select(n => _mapNodeToOperatorAndIndex[n].IndexInOperatorLambda).ToArray();
            }
            return new int[0];
        }

        /// <summary>
        /// Resolves the node and asks the proxy for its real parents; an identifier with no mapped
        /// node gives an empty sequence.
        /// </summary>
        public IEnumerable<FlowNode> GetRealSourceFlowNodes(NodeIdentifier nodeIdentifier)
        {
            if (_mapOperatorAndIndexToNode.TryGetValue(nodeIdentifier, out var node))
            {
                return Graph.GetRealParents(node);
            }

            return Enumerable.Empty<FlowNode>();
        }

        /// <summary>
        /// Positions carry no operator or lambda, so callers read them as slots of whichever lambda
        /// they expect the children to sit in.
        /// </summary>
        public int[] GetTargetsIndexes(NodeIdentifier nodeIdentifier)
        {
            return GetRealTargetFlowNodes(nodeIdentifier).Select(n => _mapNodeToOperatorAndIndex[n].IndexInOperatorLambda).ToArray();
        }

        public IEnumerable<FlowNode> GetRealTargetFlowNodes(NodeIdentifier nodeIdentifier)
        {
            // Guards both null and unmapped identifiers, which lets chained index lookups pass a
            // null slot and get no targets back.
            if (nodeIdentifier != null && _mapOperatorAndIndexToNode.TryGetValue(nodeIdentifier, out var node))
            {
                return Graph.GetRealChildren(node);
            }

            return Enumerable.Empty<FlowNode>();
        }

        public OperationBehavior GetOperatorRepresentation(int operationIndex)
        {
            return _flowGraph.GetOperatorBehavior(operationIndex);
        }

        private NodeIdentifier CreateSlot(int operatorIndex, int lambdaIndex, int index)
        {
            return new NodeIdentifier(operatorIndex, lambdaIndex, index);
        }
        #endregion

        #region Group item index

        /// <summary>
        /// Resolves this operation's consumed and produced lambdas and delegates to the pair cache;
        /// the result is also stored under the operation index.
        /// </summary>
        public IEnumerable<FlowGraphGroup> GetAllGroups(int operationIndex)
        {
            List<FlowGraphGroup> groups;
            if (!_groupByOperationIndexCache.TryGetValue(operationIndex, out groups))
            {
                var consumedIdentifier = Graph.GetConsumedIdentifier(operationIndex);
                var producedIdentifier = Graph.GetProducedIdentifier(operationIndex);
                groups = GetAllGroupsFromConsumedToProduced(consumedIdentifier, producedIdentifier);
                // Add throws on a duplicate key, which cannot happen here because the TryGetValue
                // above missed.
                _groupByOperationIndexCache.Add(operationIndex, groups);
            }
            return groups;
        }

        /// <summary>
        /// Tries the connection-type rules first and falls back to the component search only when
        /// they return null.
        /// </summary>
        private List<FlowGraphGroup> GetAllGroupsFromConsumedToProduced(LambdaIdentifier consumedIdentifier, LambdaIdentifier producedIdentifier)
        {
            var key = Tuple.Create(consumedIdentifier, producedIdentifier);
            List<FlowGraphGroup> groups;
            if (!_calculatedGroupsCache.TryGetValue(key, out groups))
            {
                groups = CalculateFlowGraphGroupUsingOperationRelationType(consumedIdentifier, producedIdentifier);
                if (groups == null)
                {
                    groups = CalculateFlowGraphGroupUsingAllGroupsFinder(consumedIdentifier, producedIdentifier);
                }
                // A null result is not cached, so it would be recomputed on the next call.
                if (groups != null)
                {
                    _calculatedGroupsCache.Add(key, groups);
                }
            }
            return groups;
        }

        private List<FlowGraphGroup> CalculateFlowGraphGroupUsingOperationRelationType(LambdaIdentifier consumedIdentifier, LambdaIdentifier producedIdentifier)
        {
            // The operator is taken from the produced side; only edges whose target lies in that
            // operator are grouped.
            var operationIndex = producedIdentifier.OperationIndex;
            switch (Graph.GetOperatorBehavior(operationIndex).OperationConnection)
            {
                case OperationConnectionType.ConsumeNothing:
                    // An empty list, not null, so the fallback search is skipped and the empty
                    // result is cached.
                    return new List<FlowGraphGroup> {};
                case OperationConnectionType.ProduceFromConsumeEachUsingCount:
                case OperationConnectionType.ProduceFromConsumeOrderedByCount:
                // One group per incoming edge: three edges into the operator give three
                // single-edge groups.
                case OperationConnectionType.ProduceFromConsumeCacheAll:
                {
                    return Graph.RealEdges
                        .Where(e => e.Target.OperatorIndex == operationIndex)
                        .Select(e =>
                    {
                        var sourceIndex = _mapNodeToOperatorAndIndex[e.Source];
                        var targetIndex = _mapNodeToOperatorAndIndex[e.Target];
                        return new FlowGraphGroup()
                            {
                                {sourceIndex, targetIndex, e}
                            };
                    }).ToList();
                }
                // Edges are grouped by target node, so one produced item with its several consumed
                // sources forms one group; three edges into one target give one group of three.
                case OperationConnectionType.ProduceOnceFromMultipleConsume:
                {
                    return Graph.RealEdges
                        .Where(e => e.Target.OperatorIndex == operationIndex)
                        .GroupBy(e => e.Target)
                        .Select(g =>
                    {
                        var group = new FlowGraphGroup();
                        foreach (var e in g)
                        {
                            var sourceIndex = _mapNodeToOperatorAndIndex[e.Source];
                            var targetIndex = _mapNodeToOperatorAndIndex[e.Target];
                            group.Add(sourceIndex, targetIndex, e);
                        }
                        return group;
                    }).ToList();                    
                }
                // Edges are grouped by source node, so one consumed item with every item it
                // produced forms one group; one source feeding two targets gives one group of two.
                case OperationConnectionType.ProduceMultipleItemFromConsumeOnce:
                {
                    return Graph.RealEdges
                        .Where(e => e.Target.OperatorIndex == operationIndex)
                        .GroupBy(e => e.Source)
                        .Select(g =>
                    {
                        var group = new FlowGraphGroup();
                        foreach (var e in g)
                        {
                            NodeIdentifier sourceIndex = _mapNodeToOperatorAndIndex[e.Source];
                            NodeIdentifier targetIndex = _mapNodeToOperatorAndIndex[e.Target];
                            group.Add(sourceIndex, targetIndex, e);
                        }
                        return group;
                    }).ToList();                                        
                }
                // Other connection types return null, which sends the caller to the component
                // search.
                default:
                    return null;
            }
        }

        private List<FlowGraphGroup> CalculateFlowGraphGroupUsingAllGroupsFinder(LambdaIdentifier consumedIdentifier, LambdaIdentifier producedIdentifier)
        {
            var allGroupsFinder = new AllGroupsFinder(consumedIdentifier, producedIdentifier, Graph, _mapNodeToOperatorAndIndex);
            return allGroupsFinder.GetAllGroups();
        }

        /// <summary>
        /// Finds every consumed position feeding the given produced slot and returns the smallest
        /// as an identifier in this operation's consumed lambda, or null when there is none.
        /// </summary>
        public NodeIdentifier GetOperationFirstSourceIdentifier(NodeIdentifier producedNodeIdentifier)
        {
            var consumedIdentifier = Graph.GetConsumedIdentifier(producedNodeIdentifier.OperatorIndex);
            var consumeIndexes = this.GetConsumedIndexes(producedNodeIdentifier.OperatorIndex, producedNodeIdentifier.IndexInOperatorLambda);
            if (consumeIndexes.Length == 0)
            {
                return null;
            }
            // On a non-empty array this ordering picks the minimum, e.g. positions 5, 2 and 7 give
            // 2.
            var firstItemIndex = consumeIndexes.OrderBy(i => i).FirstOrDefault();
            return new NodeIdentifier(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex, firstItemIndex);
        }

        /// <summary>
        /// The produced lambda is looked up for the next operation, because the consumed node's
        /// outputs land in the operator after it.
        /// </summary>
        public NodeIdentifier GetOperationFirstDestinationIdentifier(NodeIdentifier consumedNodeIdentifier)
        {
            var producedIdentifier = Graph.GetProducedIdentifier(consumedNodeIdentifier.OperatorIndex + 1);
            var producedIndexes = this.GetProducedIndexes(consumedNodeIdentifier.OperatorIndex, consumedNodeIdentifier.IndexInOperatorLambda);
            if (producedIndexes.Length == 0)
            {
                return null;
            }
            // Smallest produced position wins, mirroring the source variant above.
            var firstItemIndex = producedIndexes.OrderBy(i => i).FirstOrDefault();
            return new NodeIdentifier(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex, firstItemIndex);
        }

        /// <summary>
        /// Splits the real edges between two lambdas into groups of edges linked through shared
        /// nodes, each edge ending in exactly one group.
        /// </summary>
        private class AllGroupsFinder
        {
            private readonly List<FlowEdge> _realEdgesCollection;
            private readonly List<FlowGraphGroup> _groupCollections;
            private readonly Dictionary<FlowNode, NodeIdentifier> _realEdgeMapNodeToOperatorAndIndex = new Dictionary<FlowNode, NodeIdentifier>();
            private readonly Dictionary<FlowNode, HashSet<FlowEdge>> _realSourceNodeToEdge = new Dictionary<FlowNode, HashSet<FlowEdge>>();
            private readonly Dictionary<FlowNode, HashSet<FlowEdge>> _realTargetNodeToEdge = new Dictionary<FlowNode, HashSet<FlowEdge>>();

            /// <summary>
            /// Keeps an edge only if its source is at or after the from lambda and its target at or
            /// before the to lambda, comparing operator first and lambda second: with from (2,1), a
            /// source in (2,0) is dropped while (2,1) and (3,0) are kept.
            /// </summary>
            public AllGroupsFinder(LambdaIdentifier fromIdentifier, LambdaIdentifier toIdentifier, FlowGraphProxy flowGraph, Dictionary<FlowNode, NodeIdentifier> mapNodeToOperatorAndIndex)
            {
                _groupCollections = new List<FlowGraphGroup>();
                _realEdgesCollection = 
                    flowGraph.RealEdges.Where(e =>
                    {
                        // The indexer throws if an edge endpoint was never mapped as a real node.
                        var sourceIdentifier = mapNodeToOperatorAndIndex[e.Source];
                        if (sourceIdentifier.OperatorIndex < fromIdentifier.OperationIndex)
                        {
                            return false;
                        }
                        if (sourceIdentifier.OperatorIndex == fromIdentifier.OperationIndex && sourceIdentifier.LambdaIndex < fromIdentifier.LambdaIndex)
                        {
                            return false;
                        }
                        var targetIdentifier = mapNodeToOperatorAndIndex[e.Target];
                        if (targetIdentifier.OperatorIndex > toIdentifier.OperationIndex)
                        {
                            return false;
                        }
                        if (targetIdentifier.OperatorIndex == toIdentifier.OperationIndex && targetIdentifier.LambdaIndex > toIdentifier.LambdaIndex)
                        {
                            return false;
                        }
                        // The per-node edge sets are filled as a side effect of the filter; ToList
                        // forces it immediately, so they are complete before GetAllGroups runs.
                        this.InitializedCollection(e, sourceIdentifier, targetIdentifier);
                        return true;
                    }).ToList();
            }

            /// <summary>
            /// Records each endpoint's identifier once and adds the edge to the outgoing set of its
            /// source and the incoming set of its target.
            /// </summary>
            private void InitializedCollection(FlowEdge flowEdge, NodeIdentifier sourceNodeIdentifier, NodeIdentifier targetNodeIdentifier)
            {
                if (!_realEdgeMapNodeToOperatorAndIndex.ContainsKey(flowEdge.Source))
                {
                    _realEdgeMapNodeToOperatorAndIndex.Add(flowEdge.Source, sourceNodeIdentifier);
                }
                if (!_realEdgeMapNodeToOperatorAndIndex.ContainsKey(flowEdge.Target))
                {
                    _realEdgeMapNodeToOperatorAndIndex.Add(flowEdge.Target, targetNodeIdentifier);
                }
                
                HashSet<FlowEdge> sourceEdgeSet = null;
                if (!_realSourceNodeToEdge.TryGetValue(flowEdge.Source, out sourceEdgeSet))
                {
                    sourceEdgeSet = new HashSet<FlowEdge>();
                    _realSourceNodeToEdge.Add(flowEdge.Source, sourceEdgeSet);
                }
                sourceEdgeSet.Add(flowEdge);

                HashSet<FlowEdge> targetEdgeSet = null;
                if (!_realTargetNodeToEdge.TryGetValue(flowEdge.Target, out targetEdgeSet))
                {
                    targetEdgeSet = new HashSet<FlowEdge>();
                    _realTargetNodeToEdge.Add(flowEdge.Target, targetEdgeSet);
                }
                targetEdgeSet.Add(flowEdge);
            }
            
            /// <summary>
            /// Seeds each group with the first remaining edge's source and removes every edge
            /// reachable from it in either direction; the loop ends once all edges are consumed,
            /// each pass removing at least the seed edge.
            /// </summary>
            public List<FlowGraphGroup> GetAllGroups()
            {
                while (0 < _realEdgesCollection.Count)
                {                    
                    var edgesInGroup = new HashSet<FlowEdge>();
                    var nodesInGroup = new Stack<FlowNode>();
                    var edgeWithoutGroup = _realEdgesCollection[0];
                    nodesInGroup.Push(edgeWithoutGroup.Source);

                    this.AddConnectedEdges(edgesInGroup, nodesInGroup);
                    var group = new FlowGraphGroup();
                    foreach (var flowEdge in edgesInGroup)
                    {
                        // Identifiers come from the finder's own map, which holds every endpoint
                        // of a kept edge.
                        group.Add(_realEdgeMapNodeToOperatorAndIndex[flowEdge.Source], _realEdgeMapNodeToOperatorAndIndex[flowEdge.Target], flowEdge);
                    }
                    _groupCollections.Add(group);
                }

                // The finder's own list is returned; since its edges are consumed, a second call
                // on the same finder would add no groups.
                return _groupCollections;
            }

            /// <summary>
            /// Depth-first walk from the node on top of the stack, following outgoing edges and
            /// then incoming ones; each recursive call pops the node it pushed, so the stack
            /// returns to its prior depth.
            /// </summary>
            private void AddConnectedEdges(HashSet<FlowEdge> edgesInGroup, Stack<FlowNode> nodesInGroup)
            {
                if (nodesInGroup.Count == 0)
                {
                    return;
                }
                var node = nodesInGroup.Peek();
                FlowEdge edge;
                while ((edge = GetNextEdgeByTargetNode(node)) != null)
                {
                    // Removing an edge before recursing stops cycles and shared nodes from walking
                    // the same edge twice.
                    this.RemoveEdge(edge);
                    edgesInGroup.Add(edge);
                    nodesInGroup.Push(edge.Target);
                    this.AddConnectedEdges(edgesInGroup, nodesInGroup);
                }
                // Incoming edges are followed too, so nodes that share only a target still join
                // the same group.
                while ((edge = GetPreviousEdgeByTargetNode(node)) != null)
                {
                    this.RemoveEdge(edge);
                    edgesInGroup.Add(edge);
                    nodesInGroup.Push(edge.Source);
                    this.AddConnectedEdges(edgesInGroup, nodesInGroup);
                }
                nodesInGroup.Pop();
            }

            /// <summary>
            /// Keeps the edge list and both per-node sets in step, dropping a set once it empties
            /// so lookups return null for that node.
            /// </summary>
            private void RemoveEdge(FlowEdge edge)
            {
                _realEdgesCollection.Remove(edge);
                HashSet<FlowEdge> edgeSet;
                if (_realSourceNodeToEdge.TryGetValue(edge.Source, out edgeSet))
                {
                    edgeSet.Remove(edge);
                    if (edgeSet.Count == 0)
                    {
                        _realSourceNodeToEdge.Remove(edge.Source);
                    }
                }
                if (_realTargetNodeToEdge.TryGetValue(edge.Target, out edgeSet))
                {
                    edgeSet.Remove(edge);
                    if (edgeSet.Count == 0)
                    {
                        _realTargetNodeToEdge.Remove(edge.Target);
                    }
                }
            }

            /// <summary>
            /// Returns any remaining edge leaving the node; HashSet order is unspecified, so the
            /// traversal order of edges can vary though the resulting groups do not.
            /// </summary>
            private FlowEdge GetNextEdgeByTargetNode(FlowNode sourceNode)
            {
                HashSet<FlowEdge> edgeSet;
                if (_realSourceNodeToEdge.TryGetValue(sourceNode, out edgeSet))
                {
                    var edge = edgeSet.FirstOrDefault();
                    if (edge != null)
                    {
                        return edge;
                    }
                    _realSourceNodeToEdge.Remove(sourceNode);
                }
                return null;
            }
            
            /// <summary>
            /// Returns any remaining edge entering the node.
            /// </summary>
            private FlowEdge GetPreviousEdgeByTargetNode(FlowNode targetNode)
            {
                HashSet<FlowEdge> edgeSet;
                if (_realTargetNodeToEdge.TryGetValue(targetNode, out edgeSet))
                {
                    var edge = edgeSet.FirstOrDefault();
                    if (edge != null)
                    {
                        return edge;
                    }
                    _realSourceNodeToEdge.Remove(targetNode);
                }
                return null;
            }
        }
        #endregion
    }

    public static class FlowGraphAnalyzerSearchExtensions
    {
        /// <summary>
        /// Builds one default path through the node: walk upstream along the proxy's first incoming
        /// edge until none, then downstream along its first outgoing edge.
        /// </summary>
        public static IEnumerable<FlowEdge> GetDefaultEdgePathByNodeIdentifier(this FlowGraphAnalyzer graphAnalyzer, NodeIdentifier nodeIdentifier)
        {
            var reverseOrder = new Stack<FlowEdge>();
            var startingNode = graphAnalyzer.GetFlowNodeByNodeIdentifier(nodeIdentifier);
            for (var edge = GetFirstEdgeByTargetOrderedAndIndex(graphAnalyzer, startingNode); edge != null; edge = GetFirstEdgeByTargetOrderedAndIndex(graphAnalyzer, edge.Source))
            {
                // Pushing onto a stack means enumeration yields the furthest upstream edge first,
                // so the path reads from start to end.
                reverseOrder.Push(edge);
            }

            var edgeToCollect = new Queue<FlowEdge>();
            for (var edge = GetFirstEdgeBySourceOrderedAndIndex(graphAnalyzer, startingNode); edge != null; edge = GetFirstEdgeBySourceOrderedAndIndex(graphAnalyzer, edge.Target))
            {
                edgeToCollect.Enqueue(edge);
            }

            // Union appends the downstream edges after the upstream ones and drops any edge
            // already present; it is evaluated lazily over the filled stack and queue.
            return reverseOrder.Union(edgeToCollect);
        }

        static FlowEdge GetFirstEdgeBySourceOrderedAndIndex(this FlowGraphAnalyzer graphAnalyzer, FlowNode sourceNode)
        {
            return graphAnalyzer.Graph.GetFirstEdgeBySourceNode(sourceNode);
        }
        
        static FlowEdge GetFirstEdgeByTargetOrderedAndIndex(this FlowGraphAnalyzer graphAnalyzer, FlowNode targetNode)
        {
            return graphAnalyzer.Graph.GetFirstEdgeByTargetNode(targetNode);
        }
    }

    public static class FlowGraphAnalyzerIndexExtensions
    {
        public static int[] GetProducedIndexes(this FlowGraphAnalyzer flowGraphAnalyzer, int operationIndex, int consumedIndex)
        {
            var operatorRepresentation = flowGraphAnalyzer.Graph.GetOperatorBehavior(operationIndex);
            // Starts from the last lambda of the operation, index NumberOfLambdas - 1, or 0 for an
            // operator without lambdas.
            var firstLambdaIndex = 0 < operatorRepresentation.NumberOfLambdas ? operatorRepresentation.NumberOfLambdas - 1 : 0;
            var identifier = new NodeIdentifier(operationIndex, firstLambdaIndex, consumedIndex);
            var productionResults = flowGraphAnalyzer.GetTargetsIndexes(identifier);
            var consumingOperator = flowGraphAnalyzer.Graph.GetOperatorBehavior(operationIndex + 1);
            // A missing next operator or one with at most one lambda means the direct targets are
            // already the final produced positions.
            if (consumingOperator == null || consumingOperator.NumberOfLambdas <= 1)
            {
                return productionResults;
            }

            // Maps the positions through the next operator's lambdas 0 to N-2 in turn; with three
            // lambdas, steps 0 and 1 run, ending with positions in its last lambda.
            for (int lambdaStep = 0; lambdaStep < consumingOperator.NumberOfLambdas - 1; lambdaStep++)
            {
                productionResults = GetTargetResultsByLambdaIndex(flowGraphAnalyzer, operationIndex + 1, productionResults, lambdaStep);    
            }
            return productionResults;
        }

        private static int[] GetTargetResultsByLambdaIndex(FlowGraphAnalyzer flowGraphAnalyzer, int operationIndex, int[] previousStepSource, int lambdaIndex)
        {
            // Each position is resolved as a slot of the given lambda; an unmapped one gives a
            // null identifier and contributes no targets.
            return previousStepSource.SelectMany(index =>
            {
                var sourceIdentifier = flowGraphAnalyzer.GetLambdaNodeIdentifier(operationIndex, lambdaIndex, index);
                return flowGraphAnalyzer.GetTargetsIndexes(sourceIdentifier);
            }).ToArray();
        }

        public static int[] GetConsumedIndexes(this FlowGraphAnalyzer flowGraphAnalyzer, int operationIndex, int producedIndex)
        {
            // Operation 0 has no upstream operator here, so a produced position is treated as its
            // own source.
            if (operationIndex == 0)
            {
                return new[] { producedIndex };
            }
            var identifier = flowGraphAnalyzer.GetProducedNodeIdentifier(operationIndex, producedIndex);
            if (identifier == null)
            {
                return new int[0];
            }
            var sourceResults = flowGraphAnalyzer.GetSourceIndexes(identifier);
            // A produced slot in lambda 0 takes its parents directly as the consumed positions.
            if (identifier.LambdaIndex == 0)
            {
                return sourceResults;
            }
            // Walks back through the earlier lambdas of the same operation: for lambda index 2 the
            // steps are 1 then 0, each replacing positions with their parents' positions.
            for (int lambdaStep = identifier.LambdaIndex - 1; 0 <= lambdaStep; lambdaStep--)
            {
                sourceResults = GetSourceResultsByLambdaIndex(flowGraphAnalyzer, operationIndex, sourceResults, lambdaStep);
            }
            return sourceResults;
        }

        private static int[] GetSourceResultsByLambdaIndex(FlowGraphAnalyzer flowGraphAnalyzer, int operationIndex, int[] destinationIndexes, int lambdaIndex)
        {
            // Unmapped positions yield a null identifier, which GetSourceIndexes turns into an
            // empty array, so they drop out of the result.
            return destinationIndexes.SelectMany(index =>
            {
                var lambdaSourceIdentifier = flowGraphAnalyzer.GetLambdaNodeIdentifier(operationIndex, lambdaIndex, index);
                return flowGraphAnalyzer.GetSourceIndexes(lambdaSourceIdentifier);
            }).ToArray();
        }
    }
}
