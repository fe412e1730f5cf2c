/*
 * Runs small queries through the probe's wrapped operators inside BuildGraph and checks the
 * FlowGraph that comes back: its nodes, its real and fake edges, and each operator's behavior
 * record. Source always wraps the items as operator 0, and each later operator gets the index that
 * the assertions filter on through OperatorIndex or GetOperatorBehavior. Each test pins one rule:
 * how Single fails, how a failing sort key stops a sort, one stage per ThenBy key, edges for
 * filters and Distinct, a source that throws partway, SkipWhile read twice, and
 * DefaultIfEmptyPart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Visualizer.FluentAnalysis;
using GALTEZA;
using GALTEZA.Debugger.Probe;
using Xunit;

namespace Tests.Probe {
    /// <summary>
    /// The rules the recorded graph rests on: which failures become which exception nodes and
    /// edges, and how filters, sorts and the source mark what went on and what stopped.
    /// </summary>
    [Collection(nameof(Probe))] // the probe builds one graph at a time (static state)
    public class OperatorRulesTests {
        /// <summary>
        /// The index given here is the one that nodes carry as OperatorIndex and that
        /// GetOperatorBehavior takes.
        /// </summary>
        private static OperatorLambdaMetaData Op(int index, string name) => new OperatorLambdaMetaData(index, name);

        /// <summary>
        /// Wrapping as operator 0 lets the tests pick out source items with OperatorIndex == 0.
        /// </summary>
        private static IEnumerable<IWrapperWithPart<int>> Source(IEnumerable<int> items) =>
            EnumerableWrapperExtensions.WrapSource(items, Op(0, "Source"));

        /// <summary>
        /// Fails the test if the operator recorded no exception. Single then throws unless exactly
        /// one node has the recorded ExceptionNodeIndex.
        /// </summary>
        private static FlowNode ExceptionNode(FlowGraph graph, int operation) {
            OperationBehavior behavior = graph.GetOperatorBehavior(operation);
            Assert.True(behavior.ExceptionThrown);
            return graph.Nodes.Single(n => n.Index == behavior.ExceptionNodeIndex);
        }

        /// <summary>
        /// Traced cases: {1,2} with divisor 0 uses the parameterless Single, and the exception edge
        /// comes from 2. {1,3} with divisor 2 matches nothing, so no edge reaches the exception
        /// node. {2,3,4} with divisor 2 matches 2 and 4, and the edge comes from 4, the second
        /// match.
        /// </summary>
        [Theory]
        [InlineData(new[] { 1, 2 }, 0, "Sequence contains more than one element", 2)]
        [InlineData(new[] { 1, 3 }, 2, "Sequence contains no matching element", null)]
        [InlineData(new[] { 2, 3, 4 }, 2, "Sequence contains more than one matching element", 4)]
        public void SingleFailuresBecomeAnExceptionNodeWithLinqsMessage(int[] items, int divisor, string message, int? drawnFrom) {
            // A divisor of 0 selects the overload without a predicate, so x % 0 is never
            // evaluated.
            FlowGraph graph = EnumerableWrapperExtensions.BuildGraph(() => divisor == 0
                ? Source(items).WrapSingle(Op(1, "Single"))
                : Source(items).WrapSingle(x => x % divisor == 0, Op(1, "Single")));

            FlowNode exceptionNode = ExceptionNode(graph, 1);
            var recorded = Assert.IsType<ExceptionWrapper>(exceptionNode.Payload);
            Assert.Equal(typeof(InvalidOperationException).FullName, recorded.DisplayFullName);
            Assert.Equal(message, recorded.Message);
            // SingleOrDefault is used because the no-match case has no edge into the exception
            // node. The null-conditional then yields null, which matches the null drawnFrom.
            FlowEdge edge = graph.Edges.SingleOrDefault(e => e.Target == exceptionNode);
            Assert.Equal(drawnFrom, (int?)edge?.Source.Payload);
        }

        [Fact]
        public void AFailingSortKeyTagsTheItemsBeforeItAndStopsTheSort() {
            // Keys are 6/3 = 2 and 6/1 = 6, then 6/0 throws, so item 2 never gets a key or an
            // edge.
            FlowGraph graph = EnumerableWrapperExtensions.BuildGraph(() =>
                Source(new[] { 3, 1, 0, 2 }).WrapOrderBy(x => 6 / x, Op(1, "OrderBy")));

            // Source node indexes follow input order, so the edges line up with 3, 1, 0.
            List<FlowEdge> fromSource = graph.Edges.Where(e => e.Source.OperatorIndex == 0).OrderBy(e => e.Source.Index).ToList();
            Assert.Equal(new object[] { 2, 6, typeof(DivideByZeroException).FullName }, fromSource.Select(e => e.Result));
            Assert.Equal(new[] { false, false, true }, fromSource.Select(e => e.RealEdge));
            Assert.Same(ExceptionNode(graph, 1), fromSource[2].Target);
            // Only the exception node may be real under operator 1: the sort emits nothing once a
            // key fails.
            Assert.DoesNotContain(graph.Nodes, n => n.OperatorIndex == 1 && n.RealNode && !(n.Payload is ExceptionWrapper));
        }

        [Fact]
        public void ThenByRecordsOneStageOfEdgesPerKeyAndKeepsTiesInInputOrder() {
            FlowGraph graph = EnumerableWrapperExtensions.BuildGraph(() =>
                Source(new[] { 21, 12, 11, 22 }).WrapOrderByDescending(x => x / 10, Op(1, "OrderByDescending")).WrapThenBy(x => x % 10, Op(2, "ThenBy")));

            // The first stage orders by tens only, so 21 and 22 keep their input order there.
            Assert.Equal(new object[] { 21, 22, 12, 11 }, graph.Nodes.Where(n => n.OperatorIndex == 1).OrderBy(n => n.Index).Select(n => n.Payload));
            // ThenBy orders by units within each tens group and keeps the first stage's group
            // order: 21 (1) before 22 (2), then 11 (1) before 12 (2).
            Assert.Equal(new object[] { 21, 22, 11, 12 }, graph.Nodes.Where(n => n.OperatorIndex == 2).OrderBy(n => n.Index).Select(n => n.Payload));
        }

        [Fact]
        public void FiltersDrawRealEdgesForWhatGoesOnAndFakeEdgesForWhatStops() {
            // Only even positions pass: 7 at index 0 and 9 at index 2 get real edges.
            FlowGraph indexed = EnumerableWrapperExtensions.BuildGraph(() =>
                Source(new[] { 7, 8, 9, 10 }).WrapWhere((x, i) => i % 2 == 0, Op(1, "Where")));
            // First occurrences of 1, 2 and 3 get real edges. The repeated 1 and 2 get fake ones.
            FlowGraph distinct = EnumerableWrapperExtensions.BuildGraph(() =>
                Source(new[] { 1, 2, 1, 3, 2 }).Distinct_WrapperWithPart(null, Op(1, "Distinct")));

            Assert.Equal(new[] { true, false, true, false }, indexed.Edges.OrderBy(e => e.Source.Index).Select(e => e.RealEdge));
            Assert.Equal(new[] { true, true, false, true, false }, distinct.Edges.OrderBy(e => e.Source.Index).Select(e => e.RealEdge));
            Assert.Equal(new object[] { 1, 2, 3 }, distinct.Nodes.Where(n => n.OperatorIndex == 1 && n.RealNode).Select(n => n.Payload));
        }

        /// <summary>
        /// The exception surfaces on the third MoveNext, after two items have already been handed
        /// on.
        /// </summary>
        private static IEnumerable<int> FailsAfterTwo() {
            yield return 1;
            yield return 2;
            throw new InvalidCastException();
        }

        [Fact]
        public void ASourceThatFailsWhileEnumeratedEndsWithAnExceptionNodeAndTheQueryGoesOn() {
            // Ordering by -x puts 2 (key -2) before 1 (key -1). The two items read before the
            // failure still reach the sort.
            FlowGraph graph = EnumerableWrapperExtensions.BuildGraph(() => Source(FailsAfterTwo()).WrapOrderBy(x => -x, Op(1, "OrderBy")));

            Assert.Equal(new object[] { 2, 1 }, graph.Nodes.Where(n => n.OperatorIndex == 1).Select(n => n.Payload));
            var recorded = Assert.IsType<ExceptionWrapper>(ExceptionNode(graph, 0).Payload);
            Assert.Equal(typeof(InvalidCastException).FullName, recorded.DisplayFullName);
        }

        [Fact]
        public void SingleWithMoreThanOneMatchDrawsFakeEdgesToTheItemsThemselves() {
            // Both 2 and 4 match. The assertion expects the fake edges, in edge-index order, to
            // point at 3 and then 2.
            FlowGraph graph = EnumerableWrapperExtensions.BuildGraph(() => Source(new[] { 2, 3, 4 }).WrapSingle(x => x % 2 == 0, Op(1, "Single")));

            Assert.Equal(new object[] { 3, 2 }, graph.Edges.Where(e => !e.RealEdge).OrderBy(e => e.Index).Select(e => e.Target.Payload));
        }

        [Fact]
        public void AFailingSortKeyLeavesTheItemsBeforeItAsTheFakeTargets() {
            // Same query as the earlier sort-key test. Here the fake edges are checked by target:
            // 3 and 1, the items whose keys were computed before 0 failed.
            FlowGraph graph = EnumerableWrapperExtensions.BuildGraph(() =>
                Source(new[] { 3, 1, 0, 2 }).WrapOrderBy(x => 6 / x, Op(1, "OrderBy")));

            Assert.Equal(new object[] { 3, 1 }, graph.Edges.Where(e => !e.RealEdge).OrderBy(e => e.Index).Select(e => e.Target.Payload));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SkipWhileSkipsTheLeadingItemsEachTimeItIsEnumerated(bool indexed) {
            // Collects the items from each separate enumeration of the skip-while result.
            var passes = new List<int[]>();
            EnumerableWrapperExtensions.BuildGraph(() => {
                // The source is read once, as the probe's source can be; the skip-while result is read twice.
                List<IWrapperWithPart<int>> items = Source(new[] { 1, 3, 1 }).ToList();
                // Both overloads use x < 2 and ignore the index. Only the leading 1 is skipped,
                // and the trailing 1 stays because skipping stops at 3.
                IEnumerable<IWrapperWithPart<int>> skipped = indexed
                    ? items.WrapSkipWhile((x, i) => x < 2, Op(1, "SkipWhile"))
                    : items.WrapSkipWhile(x => x < 2, Op(1, "SkipWhile"));
                // Reading twice shows the skip restarts from the start of the list each time,
                // rather than carrying on from where the first pass stopped.
                passes.Add(skipped.Select(w => w.Part).ToArray());
                passes.Add(skipped.Select(w => w.Part).ToArray());
                return skipped;
            });

            Assert.Equal(new[] { new[] { 3, 1 }, new[] { 3, 1 } }, passes);
        }

        [Fact]
        public void DefaultIfEmptyPartPassesItsOwnNodesOnAndGivesTheDefaultOne() {
            // With items present, the default 0 is never produced, and both Where inputs come from
            // operator 1's nodes.
            FlowGraph items = EnumerableWrapperExtensions.BuildGraph(() =>
                Source(new[] { 1, 2 }).DefaultIfEmptyPart(0, Op(1, "DefaultIfEmpty")).WrapWhere(x => x > 1, Op(2, "Where")));
            FlowGraph empty = EnumerableWrapperExtensions.BuildGraph(() =>
                Source(new int[0]).DefaultIfEmptyPart(7, Op(1, "DefaultIfEmpty")).WrapWhere(x => x > 1, Op(2, "Where")));

            Assert.Equal(new[] { 1, 1 }, items.Edges.Where(e => e.Target.OperatorIndex == 2).Select(e => e.Source.OperatorIndex));
            // On an empty source, exactly one item reaches Where: the default node, whose payload
            // is 7.
            FlowEdge fromDefault = empty.Edges.Single(e => e.Target.OperatorIndex == 2);
            Assert.Equal(7, fromDefault.Source.Payload);
        }
    }
}
