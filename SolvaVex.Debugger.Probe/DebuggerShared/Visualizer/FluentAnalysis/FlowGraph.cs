/*
 * Records the data-flow graph of a chained query. It holds OperationBehavior entries keyed by
 * operator index, plus the FlowNode and FlowEdge lists filled through AddVertex and AddEdge. The
 * query methods pick the real nodes for one operation and lambda, then return their wrapped
 * payloads or their edges' results sorted by a node Index. SerializeToFile writes the ProtoMember
 * fields to a new protobuf file under the temp folder, and FlowGraphProxy.DeserializeFromFile
 * reads that file back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using ProtoBuf;
using GALTEZA;


namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// SkipConstructor makes protobuf-net bypass constructors and field initializers when loading.
    /// A loaded graph therefore has a null LinqResults, and a list saved empty comes back null,
    /// which is why FlowGraphProxy.Initialize replaces null Nodes and Edges.
    /// </summary>
    [ProtoContract(SkipConstructor = true, UseProtoMembersOnly = true)]
    public class FlowGraph
    {

        private const String ProductName = "SolvaVex";
        private const String GraphsName = "Graphs";
        private static readonly string TempFolder = Path.Combine(Path.GetTempPath(), ProductName);
        private static readonly string GraphFolder = Path.Combine(TempFolder, GraphsName);

        [ProtoMember(1, DataFormat = DataFormat.FixedSize, IsRequired = true)]
        private readonly Guid _id;

        public FlowGraph()
            : this(Guid.NewGuid())
        {
        }
        [ProtoMember(2)]
        private readonly Dictionary<int, OperationBehavior> _operationBehaviors = new Dictionary<int, OperationBehavior>(10);
        /// <summary>
        /// AsReference writes each node instance once with a reference key, so repeated occurrences
        /// of the same instance load back as one object.
        /// </summary>
        [ProtoMember(3, AsReference = true)]
        private List<FlowNode> _nodes = new List<FlowNode>(20000);
        [ProtoMember(4, AsReference = true)]
        private List<FlowEdge> _edges = new List<FlowEdge>(10000);

        internal FlowGraph(Guid guid)
        {
            _id = guid;
            // Only constructors set LinqResults, so graphs loaded by protobuf-net leave it null.
            LinqResults = new List<IWrapper>();
        }

        internal Guid Id
        {
            get { return _id; }
        }
        internal Dictionary<int, OperationBehavior> OperationBehaviors
        {
            get { return _operationBehaviors; }
        }
        internal List<FlowNode> Nodes
        {
            get { return _nodes; }
            // The setters let FlowGraphProxy.Initialize swap in empty lists where loading left
            // null.
            set { _nodes = value; }
        }
        internal List<FlowEdge> Edges
        {
            get { return _edges; }
            set { _edges = value; }
        }
        internal List<IWrapper> LinqResults { get; set;}

        public OperationBehavior AddOperatorRepresentation(int operatorIndex, ExtensionRepresentationType extensionRepresentationType, int numberOfLambdas)
        {
            // numberOfResults defaults to numberOfLambdas, so 3 lambdas also records 3 results.
            return AddOperatorRepresentation(operatorIndex, extensionRepresentationType, numberOfLambdas, numberOfLambdas);
        }
        public OperationBehavior GetOperatorBehavior(int operationIndex)
        {
            OperationBehavior operationBehavior;
            if (_operationBehaviors.TryGetValue(operationIndex, out operationBehavior))
                return operationBehavior;
            return null;
        }
        public OperationBehavior AddOperatorRepresentation(int operatorIndex, ExtensionRepresentationType extensionRepresentationType, int numberOfLambdas, int numberOfResults)
        {
            var v = new OperationBehavior(operatorIndex, extensionRepresentationType, numberOfLambdas, numberOfResults);
            // Add throws ArgumentException when operatorIndex is already registered, so each
            // operation can be represented only once.
            _operationBehaviors.Add(operatorIndex, v);
            return v;
        }

        public void AddVertex(FlowNode newNode)
        {
            _nodes.Add(newNode);
        }

        public void AddEdge(FlowEdge edge)
        {
            _edges.Add(edge);
        }

        public IEnumerable<FlowEdge> GetTargetEdgesForSourceNode(FlowNode sourceNode)
        {
            // This is a deferred linear scan, so edges added before enumeration are included.
            return _edges.Where(e => e.Source == sourceNode);
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        public object[] GetPayloadsByOperationAndLambdaIndex(int operationIndex, int lambdaIndex)
        {
            // A selected node with a null Wrapper throws NullReferenceException while the array is
            // built.
            return GetNodesByOperationAndLambdaOrderedByIndex(operationIndex, lambdaIndex)
                .Select(v => v.Wrapper).Select(w => w.Payload).ToArray();
        }

        IEnumerable<FlowNode> GetNodesByOperationAndLambdaOrderedByIndex(int operationIndex, int lambdaIndex)
        {
            return GetNodesByOperationAndLambda(operationIndex, lambdaIndex).OrderBy(v => v.Index);
        }

        IEnumerable<FlowNode> GetNodesByOperationAndLambda(int operationIndex, int lambdaIndex)
        {
            // Nodes whose RealNode is false never reach any payload query.
            return _nodes.Where(v => v.OperatorIndex == operationIndex && v.LambdaIndex == lambdaIndex && v.RealNode);
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        public object[] GetPayloadsResultsByNodeIndexes(params int[] nodeIndexes)
        {
            var results = new object[nodeIndexes.Length];
            for (var i = 0; i < nodeIndexes.Length; i++)
            {
                var nodeIndex = nodeIndexes[i];
                // First throws InvalidOperationException for an index with no node. Results keep
                // the caller's order, e.g. indexes {5, 2} give node 5's payload and then node 2's.
                results[i] = _nodes.First(n => n.Index == nodeIndex).Wrapper.Payload;
            }

            return results;
        }

            [MethodImpl(MethodImplOptions.NoOptimization)]
        public object[][] GetPayloadsResultsByEdgeIndexes(params int[] edgeIndexes)
        {
            var results = new object[edgeIndexes.Length][];
            for (var i = 0; i < edgeIndexes.Length; i++)
            {
                var edgeIndex = edgeIndexes[i];
                var edge = Edges.First(n => n.Index == edgeIndex);
                // Each inner array starts with the edge's Result, followed by its annotations in
                // the order they were added; one annotation gives two elements.
                results[i] = edge.GetAnnotationData().ToArray();
            }

            return results;
        }

        [MethodImpl(MethodImplOptions.NoOptimization)]
        public object[] GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex(int operationIndex, int lambdaIndex)
        {
            return GetEdgesByOperationAndLambdaOrderedBySourceNodeIndex(operationIndex, lambdaIndex).Select(e => e.Result).ToArray();
        }

        IEnumerable<FlowEdge> GetEdgesByOperationAndLambdaOrderedBySourceNodeIndex(int operationIndex, int lambdaIndex)
        {
            // Selection looks only at the source node, which must be real and match this operation
            // and lambda; RealEdge is not checked.
            return Edges.Where(e => e.Source.OperatorIndex == operationIndex && e.Source.LambdaIndex == lambdaIndex && e.Source.RealNode).OrderBy(e => e.Source.Index);
        }
        [MethodImpl(MethodImplOptions.NoOptimization)]
        public object[] GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex(int operationIndex, int lambdaIndex)
        {
            return GetEdgesByOperationAndLambdaOrderedByTargetNodeIndex(operationIndex, lambdaIndex).Select(e => e.Result).ToArray();
        }
        IEnumerable<FlowEdge> GetEdgesByOperationAndLambdaOrderedByTargetNodeIndex(int operationIndex, int lambdaIndex)
        {
            // Uses the same source-based selection as the method above; only the sort key differs,
            // the target node's Index.
            return Edges.Where(e => e.Source.OperatorIndex == operationIndex && e.Source.LambdaIndex == lambdaIndex && e.Source.RealNode).OrderBy(e => e.Target.Index);
        }

        public string SerializeToFile()
        {
            // Ticks plus the graph id give each call its own name, so saving the same graph twice
            // makes two files.
            var fileName = Path.Combine(GraphFolder, string.Format("Graph_{0}_{1}.dat", DateTime.Now.Ticks, _id));
            var folder = Path.GetDirectoryName(fileName);

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // If the file exists an ApplicationException is thrown. FileMode.CreateNew below also
            // throws IOException if the file appears after this check.
            if (File.Exists(fileName))
                throw new ApplicationException(string.Format("File {0} already exist, that case should never hppend.", fileName));

            using (var serializeFileStream = new FileStream(fileName, FileMode.CreateNew))
            {
                  // Only ProtoMember fields are written: LinqResults is left out, and so are
                  // FlowEdge results.
                  Serializer.Serialize(serializeFileStream, this);
            }

            return fileName;
        }

    }
}
