/*
 * Wraps a recorded data-flow graph of chained query operations so a viewer can query it quickly.
 * FlowEdge is the serialized edge type: it links two FlowNodes, carries a result object and
 * collects annotations. FlowGraphProxy either starts empty or takes a FlowGraph, loaded from a
 * protobuf file or passed in, and indexes its edges by source and by target. It also picks out the
 * real nodes and edges and maps operation indexes to OperationBehavior entries. Per-operation
 * result counts are worked out from those behaviors and cached on first use.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GALTEZA;
using ProtoBuf;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// SkipConstructor means protobuf-net builds edges without running the constructor, so
    /// _annotations starts null. UseProtoMembersOnly means only the four ProtoMember fields
    /// round-trip; _result has no ProtoMember, so edges loaded from a file report a null Result.
    /// </summary>
    [ProtoContract(SkipConstructor = true,UseProtoMembersOnly = true,AsReferenceDefault = true)]
    public class FlowEdge
    {
        [ProtoMember(1, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly int _index;
        [ProtoMember(2, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly FlowNode _source;
        [ProtoMember(3, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly FlowNode _target;
        [ProtoMember(4, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly bool _realEdge;

        /// <summary>
        /// Created lazily by AddAnnotation, so most edges never allocate a list; readers must allow
        /// null.
        /// </summary>
        private List<object> _annotations;
        private readonly object _result;


        public FlowEdge(int index, FlowNode source, FlowNode target, object result, bool realEdge)
        {
            _index = index;
            _source = source;
            _target = target;
            _result = result;
            _realEdge = realEdge;
            _annotations = null;
        }
        public int Index { get { return _index; } }

        public FlowNode Source { get { return _source; } }

        public FlowNode Target { get { return _target; } }
        public object Result { get { return _result; } }
        public bool RealEdge { get { return _realEdge; } }
        public override string ToString()
        {
            // The newline puts the result under the "source -> target" line when the edge is shown
            // as text.
            return string.Format("{0} -> {1} \n{2}", Source, Target, Result);
        }

        internal void AddAnnotation(object annotationData)
        {
            if (_annotations == null)
            {
                _annotations = new List<object>();
            }

            _annotations.Add(annotationData);
        }


        /// <summary>
        /// Lazy iterator that yields the result first, even when it is null, and then each
        /// annotation in the order it was added.
        /// </summary>
        internal IEnumerable<object> GetAnnotationData()
        {
            yield return _result;
            if (_annotations != null)
            {
                foreach (object annotation in _annotations)
                {
                    yield return annotation;
                }
            }
        }
    }

    /// <summary>
    /// Read-side view over a FlowGraph; every lookup goes through the source/target indexes or the
    /// real-node and real-edge lists built in Initialize.
    /// </summary>
    public class FlowGraphProxy
    {
        private readonly Guid _id;

        /// <summary>
        /// Operation index to behavior; drives the identifier helpers and GetResultsCount, which
        /// use TryGetValue on it.
        /// </summary>
        private Dictionary<int, OperationBehavior> _operatorIndexToRepresentation;
        private Dictionary<FlowNode, List<FlowEdge>> _sourceNodeToEdges;
        private Dictionary<FlowNode, List<FlowEdge>> _targetNodeToEdges;
        private List<FlowNode> _nodes;
        private List<FlowEdge> _edges;
        private List<FlowNode> _realNodes;
        private List<FlowEdge> _realEdges;
        /// <summary>
        /// Created on the first GetResultsCount call; only non-null counts are stored, so
        /// operations with no count are worked out again on every call.
        /// </summary>
        private Dictionary<int, int> _operationResultCache;



        public FlowGraphProxy()
        {
            _id = Guid.NewGuid();
            InitializeEmpty();
        }
        private void InitializeEmpty()
        {
            _operatorIndexToRepresentation = new Dictionary<int, OperationBehavior>();
            _sourceNodeToEdges = new Dictionary<FlowNode, List<FlowEdge>>();
            _targetNodeToEdges = new Dictionary<FlowNode, List<FlowEdge>>();
            _nodes = new List<FlowNode>();
            _edges = new List<FlowEdge>();
            _realEdges = new List<FlowEdge>();
            _realNodes = new List<FlowNode>();
        }

        public FlowGraphProxy(FlowGraph flowGraph)
        {
            _id = flowGraph.Id;
            Initialize(flowGraph);
        }


        /// <summary>
        /// _nodes and _edges take the FlowGraph's own list references rather than copies, so later
        /// changes to those lists show through Vertices and Edges. Null Nodes or Edges are replaced
        /// on the FlowGraph itself before being shared.
        /// </summary>
        private void Initialize(FlowGraph flowGraph)
        {
            if (flowGraph.OperationBehaviors == null)
            {
                InitializeEmpty();
                return;
            }
            _operatorIndexToRepresentation = flowGraph.OperationBehaviors;
            if (flowGraph.Nodes == null)
            {
                flowGraph.Nodes = new List<FlowNode>();
            }
            if (flowGraph.Edges == null)
            {
                flowGraph.Edges = new List<FlowEdge>();
            }
            int edgeCount = flowGraph.Edges.Count;
            // Capacity hint only, e.g. 10 edges gives 16 initial slots for each index and for
            // _realNodes; wrong estimates just cost a resize.
            int capacity = (int)(edgeCount * 1.6);
            _sourceNodeToEdges = new Dictionary<FlowNode, List<FlowEdge>>(capacity);
            _targetNodeToEdges = new Dictionary<FlowNode, List<FlowEdge>>(capacity);
            _nodes = flowGraph.Nodes;
            _edges = flowGraph.Edges;
            _realEdges = new List<FlowEdge>(edgeCount);
            _realNodes = new List<FlowNode>(capacity);
            // AddEdge and AddVertex only index and filter; they do not append to _edges or _nodes,
            // which already hold these items through the shared lists.
            foreach (FlowEdge edge in flowGraph.Edges)
            {
                AddEdge(edge);
            }
            foreach (FlowNode node in flowGraph.Nodes)
            {
                AddVertex(node);
            }
        }


        /// <summary>
        /// Appends the edge to both the source and target buckets, with dictionary keys compared by
        /// FlowNode's own equality. An edge added twice appears twice in each bucket and in
        /// RealEdges. Always returns true.
        /// </summary>
        public bool AddEdge(FlowEdge edge)
        {
            List<FlowEdge> sourceEdges;
            if (!_sourceNodeToEdges.TryGetValue(edge.Source, out sourceEdges))
            {
                sourceEdges = new List<FlowEdge>();
                _sourceNodeToEdges.Add(edge.Source, sourceEdges);
            }
            sourceEdges.Add(edge);
            List<FlowEdge> targetEdges;
            if (!_targetNodeToEdges.TryGetValue(edge.Target, out targetEdges))
            {
                targetEdges = new List<FlowEdge>();
                _targetNodeToEdges.Add(edge.Target, targetEdges);
            }
            targetEdges.Add(edge);
            if (edge.RealEdge)
            {
                _realEdges.Add(edge);
            }
            return true;
        }

        /// <summary>
        /// Only filters: a node that is not real is not stored anywhere by this call, and a real
        /// node added twice is counted twice in RealVertexCount.
        /// </summary>
        public bool AddVertex(FlowNode newNode)
        {
            if (newNode.RealNode)
            {
                _realNodes.Add(newNode);
            }
            return true;
        }
        public Guid Id { get { return _id; } }
        public int RealVertexCount
        {
            get { return _realNodes.Count; }
        }
        public IEnumerable<FlowNode> Vertices
        {
            get { return _nodes; }
        }
        public IEnumerable<FlowNode> RealVertices
        {
            get { return _realNodes; }
        }


        public int RealEdgesCount
        {
            get { return _realEdges.Count; }
        }

        public IEnumerable<FlowEdge> Edges
        {
            get { return _edges; }
        }
        public IEnumerable<FlowEdge> RealEdges
        {
            get
            {
                return _realEdges;
            }
        }

        public int VertexCount
        {
            get
            {
                return _nodes.Count;
            }
        }

        public int EdgeCount
        {
            get
            {
                return _edges.Count;
            }
        }


        /// <summary>
        /// Returns a deferred query over the live bucket, in edge insertion order. A target reached
        /// by several edges is yielded once per edge, and nodes with no outgoing edges give an
        /// empty sequence.
        /// </summary>
        public IEnumerable<FlowNode> GetRealChildren(FlowNode node)
        {
            List<FlowEdge> source;
            _sourceNodeToEdges.TryGetValue(node, out source);
            if (source == null)
            {
                return Enumerable.Empty<FlowNode>();
            }
            return source.Where((FlowEdge e) => e.Target.RealNode).Select((FlowEdge e) => e.Target);
        }


        /// <summary>
        /// Mirror of GetRealChildren using the target index: yields the real source of each
        /// incoming edge, with the same duplicate and ordering behavior.
        /// </summary>
        public IEnumerable<FlowNode> GetRealParents(FlowNode node)
        {
            List<FlowEdge> list;
            if (_targetNodeToEdges.TryGetValue(node, out list))
            {
                return list.Where((FlowEdge e) => e.Source.RealNode).Select((FlowEdge e) => e.Source);
            }
            return Enumerable.Empty<FlowNode>();
        }

        public OperationBehavior GetOperatorBehavior(int operationIndex)
        {
            OperationBehavior result;
            if (_operatorIndexToRepresentation.TryGetValue(operationIndex, out result))
            {
                return result;
            }
            return null;
        }


        /// <summary>
        /// A bucket exists only after AddEdge has put an edge in it, so when the key is found the
        /// lowest-Index edge is always returned. Null means the node has no outgoing edges.
        /// </summary>
        public FlowEdge GetFirstEdgeBySourceNode(FlowNode sourceNode)
        {
            List<FlowEdge> list;
            if (_sourceNodeToEdges.TryGetValue(sourceNode, out list))
            {
                return list.OrderBy((FlowEdge e) => e.Index).FirstOrDefault();
            }
            return null;
        }
        public FlowEdge GetFirstEdgeByTargetNode(FlowNode targetNode)
        {
            List<FlowEdge> list;
            if (_targetNodeToEdges.TryGetValue(targetNode, out list))
            {
                return list.OrderBy((FlowEdge e) => e.Index).FirstOrDefault();
            }
            return null;
        }

        public LambdaIdentifier GetConsumedIdentifier(int operationIndex)
        {
            // Steps back to the previous operation, clamped at zero, e.g. 3 gives 2 and 0 stays 0.
            int operationIndex2 = operationIndex == 0 ? 0 : operationIndex - 1;
            OperationBehavior operationBehavior;
            if (_operatorIndexToRepresentation.TryGetValue(operationIndex2, out operationBehavior))
            {
                // Takes the last lambda of that operation, e.g. NumberOfLambdas 3 gives index 2,
                // and 0 lambdas gives 0.
                int lambdaIndex = (0 < operationBehavior.NumberOfLambdas) ? (operationBehavior.NumberOfLambdas - 1) : 0;
                return new LambdaIdentifier
                {
                    OperationIndex = operationIndex2,
                    LambdaIndex = lambdaIndex
                };
            }
            return null;
        }

        /// <summary>
        /// The behavior is only used to check that the operation exists; lambdaIndex is passed
        /// through without being checked against NumberOfLambdas.
        /// </summary>
        public LambdaIdentifier GetLambdaIdentifier(int operationIndex, int lambdaIndex)
        {
            OperationBehavior operationBehavior;
            if (_operatorIndexToRepresentation.TryGetValue(operationIndex, out operationBehavior))
            {
                return new LambdaIdentifier
                {
                    OperationIndex = operationIndex,
                    LambdaIndex = lambdaIndex
                };
            }
            return null;
        }

        /// <summary>
        /// Same last-lambda rule as GetConsumedIdentifier, but for the operation itself instead of
        /// its predecessor.
        /// </summary>
        public LambdaIdentifier GetProducedIdentifier(int operationIndex)
        {
            OperationBehavior operationBehavior;
            if (_operatorIndexToRepresentation.TryGetValue(operationIndex, out operationBehavior))
            {
                int lambdaIndex = (0 < operationBehavior.NumberOfLambdas) ? (operationBehavior.NumberOfLambdas - 1) : 0;
                return new LambdaIdentifier
                {
                    OperationIndex = operationIndex,
                    LambdaIndex = lambdaIndex
                };
            }
            return null;
        }


        /// <summary>
        /// Counts real nodes at one lambda position chosen by the operation's representation.
        /// Consumed counts at the previous operation's last lambda; for example, operation 4 after
        /// an operation with 2 lambdas counts real nodes with OperatorIndex 3 and LambdaIndex 1.
        /// The produced-style kinds count at this operation's own last lambda. Any other
        /// representation, or an unknown operation (NotSet), yields null.
        /// </summary>
        public int? GetResultsCount(int operationIndex)
        {
            // On the very first call the cache is new and empty, so the lookup is skipped.
            if (_operationResultCache == null)
            {
                _operationResultCache = new Dictionary<int, int>();
            }
            else
            {
                int value = 0;
                if (_operationResultCache.TryGetValue(operationIndex, out value))
                {
                    return value;
                }
            }
            LambdaIdentifier consumedIdentifier = GetConsumedIdentifier(operationIndex);
            ExtensionRepresentationType extensionRepresentationType = GetOperatorBehavior(operationIndex)?.Representation ?? ExtensionRepresentationType.NotSet;
            if (extensionRepresentationType == ExtensionRepresentationType.Consumed)
            {
                int resultsCount = CountByOperationAndLambdaIndex(consumedIdentifier.OperationIndex, consumedIdentifier.LambdaIndex);
                _operationResultCache.Add(operationIndex, resultsCount);
                return resultsCount;
            }
            LambdaIdentifier producedIdentifier = GetProducedIdentifier(operationIndex);
            if (extensionRepresentationType == ExtensionRepresentationType.ConsumedProduced)
            {
                int resultsCount = CountByOperationAndLambdaIndex(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex);
                _operationResultCache.Add(operationIndex, resultsCount);
                return resultsCount;
            }
            if (extensionRepresentationType == ExtensionRepresentationType.ConsumedWithResultsProduced)
            {
                int resultsCount = CountByOperationAndLambdaIndex(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex);
                _operationResultCache.Add(operationIndex, resultsCount);
                return resultsCount;
            }
            if (extensionRepresentationType == ExtensionRepresentationType.ConsumedProducedWithOrder)
            {
                int resultsCount = CountByOperationAndLambdaIndex(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex);
                _operationResultCache.Add(operationIndex, resultsCount);
                return resultsCount;
            }
            GetLambdaIdentifier(operationIndex, 0);
            if (extensionRepresentationType == ExtensionRepresentationType.ConsumedProjectionProduced)
            {
                int resultsCount = CountByOperationAndLambdaIndex(producedIdentifier.OperationIndex, producedIdentifier.LambdaIndex);
                _operationResultCache.Add(operationIndex, resultsCount);
                return resultsCount;
            }
            return null;
        }
        /// <summary>
        /// Scans every vertex each time, linear in VertexCount, which is why GetResultsCount caches
        /// its answers.
        /// </summary>
        private int CountByOperationAndLambdaIndex(int operationIndex, int lambdaIndex)
        {
            return GetNodesByOperationAndLambda(operationIndex, lambdaIndex).Count();
        }
        private IEnumerable<FlowNode> GetNodesByOperationAndLambda(int operationIndex, int lambdaIndex)
        {
            return Vertices.Where((FlowNode v) => v.OperatorIndex == operationIndex && v.LambdaIndex == lambdaIndex && v.RealNode);
        }


        /// <summary>
        /// FileMode.Open throws if the file does not exist. The stream is disposed before the proxy
        /// is built, which works because the proxy copies everything it needs into its indexes
        /// inside its constructor.
        /// </summary>
        public static FlowGraphProxy DeserializeFromFile(string path)
        {
            FlowGraph flowGraph = null;
            using (var fileStream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
            {
                flowGraph = Serializer.Deserialize<FlowGraph>(fileStream);
            }
            return new FlowGraphProxy(flowGraph);
        }
    }
}
