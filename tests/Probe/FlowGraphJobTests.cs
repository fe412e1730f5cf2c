using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using GALTEZA;
using GALTEZA.Debugger.Probe;
using Xunit;

namespace Tests.Probe {
    /// <summary>
    /// The probe's job as the extension drives it in the debuggee: the rewritten query runs inside
    /// BuildGraph, then payloads are read back by node and edge index.
    /// </summary>
    [Collection(nameof(Probe))] // the probe builds one graph at a time (static state)
    public class FlowGraphJobTests {
        private static readonly int[] Items = { 5, 1, 4, 2, 3 };

        private static OperatorLambdaMetaData Op(int index, string name) => new OperatorLambdaMetaData(index, name);

        // Items.Where(x => x > 1).SelectMany(x => new[] { x * 10 }, (x, c) => c + 1).OrderBy(x => x)
        private static FlowGraph BuildQueryGraph(Func<int, bool> predicate) {
            return EnumerableWrapperExtensions.BuildGraph(() =>
                EnumerableWrapperExtensions.WrapSource(Items, Op(0, "Source"))
                    .WrapWhere(predicate, Op(1, "Where"))
                    .WrapSelectMany((x, i) => new[] { x * 10 }, (x, c) => c + 1, Op(2, "SelectMany"))
                    .WrapOrderBy(x => x, Op(3, "OrderBy")));
        }

        private static List<FlowNode> RealNodes(FlowGraph graph, int operation, int lambda = 0) =>
            graph.Nodes.Where(n => n.OperatorIndex == operation && n.LambdaIndex == lambda && n.RealNode).OrderBy(n => n.Index).ToList();

        private static FlowEdge EdgeFrom(FlowGraph graph, FlowNode source) => graph.Edges.Single(e => e.Source == source);

        [Fact]
        public void BuildGraphRecordsEveryItemAndTheEdgesItTook() {
            FlowGraph graph = BuildQueryGraph(x => x > 1);

            Assert.Equal(Items.Cast<object>(), RealNodes(graph, 0).Select(n => n.Payload));
            Assert.Equal(new object[] { 5, 4, 2, 3 }, RealNodes(graph, 1).Select(n => n.Payload));
            Assert.Equal(new object[] { 51, 41, 21, 31 }, RealNodes(graph, 2, 1).Select(n => n.Payload));
            Assert.Equal(new object[] { 21, 31, 41, 51 }, RealNodes(graph, 3).Select(n => n.Payload));

            // 1 fails the filter: a fake edge to a fake node, tagged false; 5 passes, tagged true.
            FlowEdge dropped = EdgeFrom(graph, RealNodes(graph, 0)[1]);
            Assert.False(dropped.RealEdge);
            Assert.False(dropped.Target.RealNode);
            Assert.Equal(false, dropped.Result);
            FlowEdge kept = EdgeFrom(graph, RealNodes(graph, 0)[0]);
            Assert.True(kept.RealEdge);
            Assert.Same(RealNodes(graph, 1)[0], kept.Target);
            Assert.Equal(true, kept.Result);

            // The sort's edges carry the key each item was ordered by.
            Assert.Equal(new object[] { 21, 31, 41, 51 },
                RealNodes(graph, 3).Select(n => graph.Edges.Single(e => e.Target == n).Result));
            Assert.Equal(ExtensionRepresentationType.ConsumedProducedWithOrder, graph.GetOperatorBehavior(3).Representation);
            Assert.Equal(2, graph.GetOperatorBehavior(2).NumberOfLambdas);
        }

        [Fact]
        public void PayloadsAreReadBackByNodeAndEdgeIndexUntilTheProbeCacheIsCleared() {
            FlowGraph built = BuildQueryGraph(x => x > 1);
            FlowGraph graph = EnumerableWrapperExtensions.GetExistingFlowGraph(built.Id);
            Assert.Same(built, graph);

            List<FlowNode> sorted = RealNodes(graph, 3);
            Assert.Equal(new object[] { 41, 21 }, graph.GetPayloadsResultsByNodeIndexes(sorted[2].Index, sorted[0].Index));

            FlowEdge where = EdgeFrom(graph, RealNodes(graph, 0)[0]);
            FlowEdge project = EdgeFrom(graph, RealNodes(graph, 2, 0)[0]);
            object[][] byEdge = graph.GetPayloadsResultsByEdgeIndexes(where.Index, project.Index);
            Assert.Equal(new object[] { true }, byEdge[0]);
            Assert.Equal(new object[] { 51 }, byEdge[1]);

            Misc.ClearProbeCache();
            Assert.Null(EnumerableWrapperExtensions.GetExistingFlowGraph(built.Id));
        }

        [Fact]
        public void ALambdaThatThrowsIsRecordedAsAnExceptionNotThrown() {
            FlowGraph graph = BuildQueryGraph(x => 12 / (x - 4) > 0);

            OperationBehavior where = graph.GetOperatorBehavior(1);
            Assert.True(where.ExceptionThrown);
            Assert.Equal(typeof(DivideByZeroException).FullName, where.ExceptionFullName);
            FlowNode exceptionNode = graph.Nodes.Single(n => n.Index == where.ExceptionNodeIndex);
            var recorded = Assert.IsType<ExceptionWrapper>(exceptionNode.Payload);
            Assert.Equal(typeof(DivideByZeroException).FullName, recorded.DisplayFullName);
            // The edge runs from the item the lambda failed on (4) to the exception.
            FlowEdge edge = graph.Edges.Single(e => e.Target == exceptionNode);
            Assert.Equal(4, edge.Source.Payload);
            Assert.Equal(where.ExceptionFullName, edge.Result);
            // Nothing got past the failed filter into the sort.
            Assert.Empty(RealNodes(graph, 3));
        }
    }
}
