/*
 * Drives the host side of the LINQ analysis without a debugger. Each probe test puts a query into
 * a small user source and rewrites its method chain with FlowGraphSyntaxRewriter into a BuildGraph
 * call. That call is compiled as type "<>x" with method "<>m0", woven with the StaticProxy weaver
 * and run through InterceptionHelper. The returned FlowGraph is serialized, read back through
 * FlowGraphProxy and wrapped in a FlowGraphAnalyzer, and the probe's kept graph, found by the same
 * id, gives each operation's items. Tracer tests compile FlowTracerSyntaxRewriter's output in
 * place of the query and parse the text it returns; the rest cover query-syntax and IQueryable
 * rewriting, module flattening, grouping and the static-method rewriter.
 */
using System;
using System.IO;
using System.Linq;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Visualizer.FluentAnalysis;
using GALTEZA;
using GALTEZA.Debugger.Probe.Interception;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Mono.Cecil;
using SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters;
using Xunit;

namespace Tests.FluentAnalysis
{
    /// <summary>
    /// The host side of the LINQ analysis up to the debuggee: a query under the caret is rewritten to method syntax and
    /// then to the probe's graph-building form, compiled against the probe, woven, run through the probe's
    /// InterceptionHelper as the debuggee runs it, and its flow graph read back with the analyzer.
    /// </summary>
    [Collection("Probe")]
    public class FluentQueryPipelineTests
    {
        /// <summary>
        /// The let clause forces the rewriter to carry n and square together in an anonymous type,
        /// and the clauses after it reach that pair through a range variable.
        /// </summary>
        const string UserCode = @"
using System.Linq;
static class Numbers
{
    static object Query(int[] numbers)
    {
        return from n in numbers
               where n > 1
               let square = n * n
               orderby square descending
               select square + 1;
    }
}";

        /// <summary>
        /// The user's own operators over a sequence, beside each query.
        /// </summary>
        const string Sequences = @"
static class Sequences
{
    public static IEnumerable<T> EveryOther<T>(this IEnumerable<T> items) => items.Where((item, i) => i % 2 == 0);
    public static int CountTwice<T>(this IEnumerable<T> items) => items.Count() * 2;
    public static string JoinAll<T>(this IEnumerable<T> items) => string.Join(""+"", items);
    public static void VisitAll<T>(this IEnumerable<T> items, System.Action<T> visit) { foreach (var item in items) visit(item); }
}";

        /// <summary>
        /// The core library and System.Linq's assembly, shared by every compilation here. The
        /// probe's assembly is added only where the graph-building call is compiled.
        /// </summary>
        static readonly MetadataReference[] FrameworkReferences =
        {
            MetadataReference.CreateFromFile(typeof(object).Assembly.Location),
            MetadataReference.CreateFromFile(typeof(Enumerable).Assembly.Location),
        };

        [Fact]
        public void QueryIsRewrittenWovenRunThroughTheProbeAndItsFlowGraphReadBack()
        {
            // Compiled only for its semantic model, which the rewriters bind against; nothing is
            // emitted from this compilation.
            var compilation = CSharpCompilation.Create("User", new[] { CSharpSyntaxTree.ParseText(UserCode) }, FrameworkReferences, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            // Query syntax to method syntax, keeping the way back to the clauses.
            var model = compilation.GetSemanticModel(compilation.SyntaxTrees[0]);
            // Single() fails the test unless the source holds exactly one query expression.
            var query = model.SyntaxTree.GetRoot().DescendantNodes().OfType<QueryExpressionSyntax>().Single();

            var comprehensionRewriter = new QueryComprehensionToFluentRewriter(model, new LambdaAnnotations());
            var fluent = comprehensionRewriter.Visit(query);
            // Replace swaps the query for its method form and returns a model over the new
            // compilation, so later steps bind against the rewritten code. The error check proves
            // that code still compiles.
            model = Replace(ref compilation, query, fluent);
            Assert.Empty(compilation.GetDiagnostics().Where(d => d.Severity == DiagnosticSeverity.Error));

            var invocation = model.SyntaxTree.GetRoot().DescendantNodes().OfType<ReturnStatementSyntax>().Single().Expression as InvocationExpressionSyntax;
            // Whitespace is stripped, so only the chain's shape is compared: the let becomes a
            // Select into new{n, square}, and later lambdas read it through __SolvaVexRange.
            Assert.Equal("numbers.Where(n=>n>1).Select(n=>new{n=n,square=n*n}).OrderByDescending(__SolvaVexRange=>__SolvaVexRange.square).Select(__SolvaVexRange=>__SolvaVexRange.square+1)",
                         string.Concat(invocation.ToString().Where(c => !char.IsWhiteSpace(c))));
            // Each part of the chain maps back to the clause it came from, so the keywords come
            // out in clause order, from included: five, one per part.
            var keywords = comprehensionRewriter.FluentToComprehensionMap.Values.Select(i => i.Keyword?.ValueText).ToArray();
            Assert.Equal(new[] { "from", "where", "let", "orderby", "select" }, keywords);

            // The flow graph form of the chain, one operation per part.
            var graphRewriter = new FlowGraphSyntaxRewriter(invocation, model);
            // Visit fills ExtensionsByIndex and BuildGraphNode; both are read only after this
            // call.
            graphRewriter.Visit(invocation);
            Assert.Equal(5, graphRewriter.ExtensionsByIndex.Count());
            Assert.Equal(2, graphRewriter.GetOperationIndex(graphRewriter.ExtensionsByIndex.ElementAt(2)));
            Assert.StartsWith("GALTEZA.EnumerableWrapperExtensions.BuildGraph(", graphRewriter.BuildGraphNode.ToString());

            // The path returned is that of the woven copy, not of the compiled assembly.
            string woven = Weave(CompileQueryAssembly(graphRewriter.BuildGraphNode));

            var graph = (FlowGraph)InterceptionHelper.CallInspectionQueryMethod(woven, new object[] { new[] { 3, 1, 2 } }, new Type[0], new Type[0]);
            // The analyzer works on the graph as read back from its serialized file, not on the
            // live object the probe returned.
            var analyzer = new FlowGraphAnalyzer(FlowGraphProxy.DeserializeFromFile(graph.SerializeToFile()));

            // Operations count from the source: 0 is the source {3, 1, 2}, 1 is Where (keeps 3 and
            // 2), 2 is the let's Select, 3 is OrderByDescending and 4 is the last Select. Squares
            // 9 and 4, sorted descending, plus one give 10 and 5.
            Assert.Equal(3, analyzer.Graph.GetResultsCount(0));
            Assert.Equal(2, analyzer.Graph.GetResultsCount(1));
            Assert.Equal(2, analyzer.Graph.GetResultsCount(4));

            // The items that passed each operator, read from the graph the probe keeps, as the host asks for them.
            var kept = EnumerableWrapperExtensions.GetExistingFlowGraph(analyzer.Graph.Id);
            // GetExistingFlowGraph finds, by the analyzer graph's id, the graph the probe still
            // holds, which carries the item values.
            Assert.Equal(new object[] { 3, 1, 2 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 0)));
            Assert.Equal(new object[] { 3, 2 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 1)));
            Assert.Equal(new object[] { 10, 5 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 4)));

            // Where lets 3 and 2 through: the first and third source items lead to its two results, and back.
            Assert.Equal(new[] { 0 }, analyzer.GetSourceIndexes(analyzer.GetProducedNodeIdentifier(1, 0)));
            Assert.Equal(new[] { 1 }, analyzer.GetProducedIndexes(0, 2));
            Assert.Equal(new[] { 2 }, analyzer.GetConsumedIndexes(1, 1));
            // The second source item, 1, fails n > 1, so nothing is produced from it.
            Assert.Empty(analyzer.GetProducedIndexes(0, 1));
        }

        [Fact]
        public void DistinctRecordsTheItemsItKeepsAndEnumeratesItsSourceOnce()
        {
            var analyzer = RunThroughProbe("numbers.Select((x, i) => x * i).Where(y => y % 2 == 0).Distinct().OrderBy(y => -y).Take(3)", 4, 1, 3, 2, 2, 5, 0);
            var kept = EnumerableWrapperExtensions.GetExistingFlowGraph(analyzer.Graph.Id);

            // Traced over 4, 1, 3, 2, 2, 5, 0: Select(x * i) gives 0, 1, 6, 6, 8, 25, 0 (operation
            // 1). Where keeps the evens 0, 6, 6, 8, 0 (operation 2), Distinct keeps 0, 6, 8
            // (operation 3), OrderBy(-y) gives 8, 6, 0 (operation 4), and Take(3) keeps all three
            // (operation 5).
            Assert.Equal(new object[] { 0, 6, 6, 8, 0 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 2)));
            Assert.Equal(new object[] { 0, 6, 8 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 3)));
            Assert.Equal(new object[] { 8, 6, 0 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 4)));
            Assert.Equal(new object[] { 8, 6, 0 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 5)));
            // The first 6 is kept, the second leads nowhere.
            Assert.Equal(new[] { 1 }, analyzer.GetProducedIndexes(2, 1));
            Assert.Empty(analyzer.GetProducedIndexes(2, 2));
        }

        [Fact]
        public void ExceptAndUnionRecordTheItemsTheyKeep()
        {
            var analyzer = RunThroughProbe("numbers.Except(new[] { 2 }).Union(new[] { 5, 3, 7 })", 3, 1, 3, 2, 1);
            var kept = EnumerableWrapperExtensions.GetExistingFlowGraph(analyzer.Graph.Id);

            // Except works as a set: over 3, 1, 3, 2, 1 without 2 it yields 3 and 1 once each.
            // Union then appends 5 and 7 but not the 3 it has already seen.
            Assert.Equal(new object[] { 3, 1 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 1)));
            Assert.Equal(new object[] { 3, 1, 5, 7 }, kept.GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, 2)));
            // Source item 1, the first 1, becomes Except's second result. Source item 2, the
            // second 3, is a duplicate and leads nowhere.
            Assert.Equal(new[] { 1 }, analyzer.GetProducedIndexes(0, 1));
            Assert.Empty(analyzer.GetProducedIndexes(0, 2));
        }

        [Fact]
        public void SelectManyWithoutAnIndexRecordsTheItemsItMakes()
        {
            // Over 2, 1: Repeat(2, 2) gives 2, 2 and Repeat(1, 1) gives 1. With the result
            // selector, n * m over {n, -n} gives 4, -4 for 2 and 1, -1 for 1.
            Assert.Equal(new object[] { 2, 2, 1 }, Items(RunThroughProbe("numbers.SelectMany(n => Enumerable.Repeat(n, n))", 2, 1), 1));
            Assert.Equal(new object[] { 4, -4, 1, -1 }, Items(RunThroughProbe("numbers.SelectMany(n => new[] { n, -n }, (n, m) => n * m)", 2, 1), 1));
        }

        [Fact]
        public void OfTypeAndCastTestAndCastTheItems()
        {
            var items = new object[] { 1, "a", 2.5, "b", 3, null };
            // OfType<string> keeps only "a" and "b", skipping the int, the double and the null.
            // After Cast<object> (operation 1), Where at operation 2 keeps the ints 1 and 3; 2.5
            // is a double.
            Assert.Equal(new object[] { "a", "b" }, Items(RunThroughProbe("numbers.OfType<string>()", "object[]", items), 1));
            Assert.Equal(new object[] { 1, 3 }, Items(RunThroughProbe("numbers.Cast<object>().Where(o => o is int)", "object[]", items), 2));
        }

        [Fact]
        public void DefaultIfEmptyOverItemsGivesThemAndReadsItsSourceOnce()
        {
            // Only 8 is greater than 6 (6 itself fails), so DefaultIfEmpty passes 8 on rather than
            // -1.
            var analyzer = RunThroughProbe("numbers.Where(x => x > 6).DefaultIfEmpty(-1)", 5, 2, 8, 3, 6, 1);
            Assert.Equal(new object[] { 8 }, Items(analyzer, 2));
            // Operation 1 is the Where; its recorded behavior shows no exception thrown.
            Assert.False(analyzer.Graph.GetOperatorBehavior(1).ExceptionThrown);
        }

        [Fact]
        public void AggregateOverAnEmptySourceProjectsItsSeed()
        {
            // No numbers are passed, so the source is an empty int[]: the seed 100 goes straight
            // to the result selector, giving 200.
            Assert.Equal(new object[] { 200 }, Items(RunThroughProbe("numbers.Aggregate(100, (a, x) => a + x, a => a * 2)"), 1));
        }

        [Fact]
        public void MinOverAnEmptySourceGivesNull()
        {
            // Over an empty sequence of a reference type, Min gives null instead of throwing.
            Assert.Equal(new object[] { null }, Items(RunThroughProbe("numbers.Min()", "List<string>", new System.Collections.Generic.List<string>()), 1));
        }

        [Fact]
        public void UserExtensionMethodsOverASequenceAreOperationsOfTheChain()
        {
            // Where(x > 1) over 5, 1, 4, 2, 3 keeps 5, 4, 2, 3. EveryOther keeps indices 0 and 2
            // (5 and 2), and Select gives 50 and 20. In the second query, Where(x > 2) keeps 5, 4,
            // 3, so CountTwice, operation 2, yields 6.
            var analyzer = RunThroughProbe("numbers.Where(x => x > 1).EveryOther().Select(x => x * 10)", 5, 1, 4, 2, 3);
            Assert.Equal(new object[] { 5, 4, 2, 3 }, Items(analyzer, 1));
            Assert.Equal(new object[] { 5, 2 }, Items(analyzer, 2));
            Assert.Equal(new object[] { 50, 20 }, Items(analyzer, 3));
            Assert.Equal(new object[] { 6 }, Items(RunThroughProbe("numbers.Where(x => x > 2).CountTwice()", 5, 1, 4, 2, 3), 2));
            // The tracer counts the same operations.
            Assert.Equal(new[] { 5, 4, 2, 2 }, Trace("numbers.Where(x => x > 1).EveryOther().Select(x => x * 10)", 5, 1, 4, 2, 3).OrderBy(t => t.Key).Select(t => t.Value.NumberOfItems));
        }

        [Fact]
        public void AUserMethodReturningAStringGivesTheString()
        {
            // Where keeps 5, 4 and 2, and JoinAll's single string result is recorded as operation
            // 2's one item.
            Assert.Equal(new object[] { "5+4+2" }, Items(RunThroughProbe("numbers.Where(x => x > 1).JoinAll()", 5, 1, 4, 2), 2));
        }

        [Fact]
        public void AVoidUserMethodRunsOverTheItemsOfItsSource()
        {
            // VisitAll returns nothing, so its operation records no items. Its source is still
            // walked: source item 2 (value 4) is Where's result 1, and the tracer counts 4, 3, 0.
            var analyzer = RunThroughProbe("numbers.Where(x => x > 1).VisitAll(x => x.ToString())", 5, 1, 4, 2);
            Assert.Equal(new object[] { 5, 4, 2 }, Items(analyzer, 1));
            Assert.Equal(new[] { 1 }, analyzer.GetProducedIndexes(0, 2));
            Assert.Empty(Items(analyzer, 2));
            Assert.Equal(new[] { 4, 3, 0 }, Trace("numbers.Where(x => x > 1).VisitAll(x => x.ToString())", 5, 1, 4, 2).OrderBy(t => t.Key).Select(t => t.Value.NumberOfItems));
        }

        [Fact]
        public void IndexedSelectManyWithoutAResultSelectorRecordsTheItemsItMakes()
        {
            // Over 5, 1, 4 with index i: Repeat(5, 0) gives nothing, Repeat(1, 1) gives 1 and
            // Repeat(4, 2) gives 4, 4. So source item 2 produces results 1 and 2.
            var analyzer = RunThroughProbe("numbers.SelectMany((n, i) => Enumerable.Repeat(n, i))", 5, 1, 4);
            Assert.Equal(new object[] { 1, 4, 4 }, Items(analyzer, 1));
            Assert.Equal(new[] { 1, 2 }, analyzer.GetProducedIndexes(0, 2));
        }

        [Fact]
        public void MaxWithASelectorOverAnEmptySourceGivesNull()
        {
            // As with Min, a selector over an empty sequence of strings gives null.
            Assert.Equal(new object[] { null }, Items(RunThroughProbe("numbers.Max(w => w)", "List<string>", new System.Collections.Generic.List<string>()), 1));
        }

        [Fact]
        public void OfTypeAndCastOverANonGenericSourceTestAndCastItsItems()
        {
            // The list holds 5, 1, "a", null; OfType<string> keeps only "a", which comes from
            // source item 2 and is result 0. The tracer counts 4 in and 1 out.
            const string list = "new System.Collections.ArrayList(numbers) { \"a\", null }";
            var analyzer = RunThroughProbe(list + ".OfType<string>()", 5, 1);
            Assert.Equal(new object[] { "a" }, Items(analyzer, 1));
            Assert.Equal(new[] { 0 }, analyzer.GetProducedIndexes(0, 2));
            Assert.Equal(new object[] { 5, 1 }, Items(RunThroughProbe("new System.Collections.ArrayList(numbers).Cast<int>()", 5, 1), 1));
            Assert.Equal(new[] { 4, 1 }, Trace(list + ".OfType<string>()", 5, 1).OrderBy(t => t.Key).Select(t => t.Value.NumberOfItems));
        }

        [Fact]
        public void FlowTracerCountsEachOperationAndPutsAnExceptionOnTheOperationThatThrew()
        {
            // Over 3, 1, 2: Where keeps 3 and 2. Select gives 10 / 1 = 10 for 3, then divides by
            // zero for 2. So Select's count is 1 and Count's is 0, and the exception lands on key
            // 2, the Select.
            var traceInfos = Trace("numbers.Where(n => n > 1).Select(n => 10 / (n - 2)).Count()", 3, 1, 2);
            Assert.Equal(new[] { 3, 2, 1, 0 }, traceInfos.OrderBy(t => t.Key).Select(t => t.Value.NumberOfItems));
            Assert.Equal(new[] { 2 }, traceInfos.Where(t => t.Value.HasException).Select(t => t.Key));
            Assert.Equal(typeof(DivideByZeroException).FullName, traceInfos[2].ExceptionFullName);
            Assert.Equal(new DivideByZeroException().Message, traceInfos[2].ExceptionMessage);
        }

        [Fact]
        public void FlowTracerPutsTheExceptionOfATerminalOperatorOnAnExhaustedSequenceOnThatOperator()
        {
            // Nothing exceeds 10, so Select gets no items and First (key 3) throws on the empty
            // sequence.
            var traceInfos = Trace("numbers.Where(n => n > 10).Select(n => n * 2).First()", 1, 2);
            Assert.Equal(new[] { 3 }, traceInfos.Where(t => t.Value.HasException).Select(t => t.Key));
            Assert.Equal(typeof(InvalidOperationException).FullName, traceInfos[3].ExceptionFullName);
        }

        static System.Collections.Generic.Dictionary<int, TraceInfo> Trace(string query, params int[] numbers)
        {
            // Query is void, so any query, including one with no result, is a valid expression
            // body. Sequences follows the class, so its arrow-bodied members come after Query's.
            string code = @"
using System.Collections.Generic;
using System.Linq;
static class Numbers
{
    public static void Query(int[] numbers) => " + query + @";
}" + Sequences;
            var compilation = CSharpCompilation.Create("User", new[] { CSharpSyntaxTree.ParseText(code) }, FrameworkReferences, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var tree = compilation.SyntaxTrees[0];
            // First() relies on Query being the first arrow body in the source; the Sequences
            // methods come later.
            var invocation = tree.GetRoot().DescendantNodes().OfType<ArrowExpressionClauseSyntax>().First().Expression;

            var tracer = new FlowTracerSyntaxRewriter((InvocationExpressionSyntax)invocation, compilation.GetSemanticModel(tree), false).Visit(invocation);

            // The debuggee evaluates the tracer in place of the query (a statement in Query: a void one too) and gives back its text.
            var method = (MethodDeclarationSyntax)invocation.Parent.Parent;
            // The return type becomes object because the tracer expression evaluates to the text
            // that is read back below.
            var traced = tree.GetRoot().ReplaceNode(method, method.ReplaceNode(invocation, tracer).WithReturnType(SyntaxFactory.ParseTypeName("object ")));
            compilation = compilation.ReplaceSyntaxTree(tree, tree.WithRootAndOptions(traced, tree.Options));
            var assembly = System.Reflection.Assembly.Load(Emit(compilation));
            // ParseIndexes turns that text into a TraceInfo per operation index.
            return FlowTracer.ParseIndexes((string)assembly.GetType("Numbers").GetMethod("Query").Invoke(null, new object[] { numbers }));
        }

        /// <summary>
        /// A method-syntax query over numbers rewritten to the probe's form, compiled, woven and run as the first test does.
        /// </summary>
        static FlowGraphAnalyzer RunThroughProbe(string query, params int[] numbers) => RunThroughProbe(query, "int[]", numbers);

        /// <summary>
        /// The same over a source "numbers" of sourceType (the body of a void Query: a query of any type, a void one too).
        /// </summary>
        static FlowGraphAnalyzer RunThroughProbe(string query, string sourceType, object numbers)
        {
            string code = @"
using System.Collections.Generic;
using System.Linq;
static class Numbers
{
    static void Query(" + sourceType + " numbers) => " + query + @";
}" + Sequences;
            var compilation = CSharpCompilation.Create("User", new[] { CSharpSyntaxTree.ParseText(code) }, FrameworkReferences, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var tree = compilation.SyntaxTrees[0];
            // As in Trace, the first arrow body is Query's; the Sequences members appended after
            // it also use arrow bodies.
            var invocation = (InvocationExpressionSyntax)tree.GetRoot().DescendantNodes().OfType<ArrowExpressionClauseSyntax>().First().Expression;

            var graphRewriter = new FlowGraphSyntaxRewriter(invocation, compilation.GetSemanticModel(tree));
            graphRewriter.Visit(invocation);
            // The BuildGraph call is compiled for this sourceType, woven and invoked with the
            // source as the delegate's single argument.
            var graph = (FlowGraph)InterceptionHelper.CallInspectionQueryMethod(Weave(CompileQueryAssembly(graphRewriter.BuildGraphNode, sourceType)), new object[] { numbers }, new Type[0], new Type[0]);
            // Serialized and read back as in the first test, so each test's analyzer reads the
            // graph the same way.
            return new FlowGraphAnalyzer(FlowGraphProxy.DeserializeFromFile(graph.SerializeToFile()));
        }

        /// <summary>
        /// The weaving GraphBuilderModuleWeaver.Weave does, from the same parts: Weave itself can't run under mono, as it
        /// asks SolvaVex.Infrastructure.Common.Consts for the extension's folder and Consts holds WPF types.
        /// </summary>
        static string Weave(string assemblyPath)
        {
            // The woven copy is written beside the input, with "_Transformed" added before ".dll".
            string woven = assemblyPath.Replace(".dll", "_Transformed.dll");
            // The resolver is given the assembly's path and the folder of the assembly holding
            // FlowGraph, so references to the probe can be resolved while weaving.
            var resolver = new SolvaVexAssemblyResolver(assemblyPath, new[] { Path.GetDirectoryName(typeof(FlowGraph).Assembly.Location) });
            using (var assembly = AssemblyDefinition.ReadAssembly(assemblyPath, new ReaderParameters { AssemblyResolver = resolver }))
            {
                // The weaver changes the main module in memory; the write below saves the result
                // while the definition is still open.
                new StaticProxy.Fody.ModuleWeaver { ModuleDefinition = assembly.MainModule, AssemblyResolver = resolver }.Execute();
                assembly.Write(woven);
            }

            return woven;
        }

        [Fact]
        public void QueryableChainIsRewrittenToRunInMemoryAndKeepsItsWayBackToTheCode()
        {
            const string code = @"
using System.Linq;
static class Numbers
{
    static object Query(int[] numbers) => numbers.AsQueryable().Where(n => n > 1).Select(n => n * 2);
}";
            var compilation = CSharpCompilation.Create("User", new[] { CSharpSyntaxTree.ParseText(code) }, FrameworkReferences, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            var model = compilation.GetSemanticModel(compilation.SyntaxTrees[0]);
            var query = model.SyntaxTree.GetRoot().DescendantNodes().OfType<ArrowExpressionClauseSyntax>().Single().Expression;

            var rewriter = new IQueryableToIEnumerableRewriter(model);
            Assert.True(rewriter.IsRewriteRequired(query));
            // The rewritten expression replaces the original chain in the tree just below, so its
            // calls can be bound again.
            var rewritten = rewriter.Rewrite(query, null, null);

            model = Replace(ref compilation, query, rewritten);
            // Only calls bound as reduced extension methods remain, so the LINQ operators are what
            // gets compared.
            var operators = model.SyntaxTree.GetRoot().DescendantNodes().OfType<InvocationExpressionSyntax>()
                                 .Select(i => model.GetSymbolInfo(i).Symbol as IMethodSymbol).Where(m => m?.ReducedFrom != null).ToList();
            // DescendantNodes visits the outer call first, hence Select, Where, AsQueryable.
            // AsQueryable stays, but Where and Select now bind to Enumerable, so the chain runs in
            // memory.
            Assert.Equal(new[] { "System.Linq.Enumerable.Select", "System.Linq.Enumerable.Where", "System.Linq.Queryable.AsQueryable" },
                         operators.Select(m => m.ContainingType.ToDisplayString() + "." + m.Name));
            // A second rewriter over the rewritten chain finds nothing left to rewrite.
            Assert.False(new IQueryableToIEnumerableRewriter(model).IsRewriteRequired(model.SyntaxTree.GetRoot().DescendantNodes().OfType<ArrowExpressionClauseSyntax>().Single().Expression));

            // The source, both calls and both lambdas lead back to the code they were made from.
            Assert.Equal(new[] { "numbers.AsQueryable()", "numbers.AsQueryable().Where(n => n > 1)", "numbers.AsQueryable().Where(n => n > 1).Select(n => n * 2)" },
                         rewriter.FluentToComprehensionMap.Values.Select(i => i.Node.ToString()));
            // Only the two lambdas are mapped, each back to its original text.
            Assert.Equal(new[] { "n => n > 1", "n => n * 2" }, rewriter.FluentLambdaToComprehensionNodeMap.Values.Select(i => i.Node.ToString()));
        }

        /// <summary>
        /// Emits to memory; on failure the assertion message lists every diagnostic.
        /// </summary>
        static byte[] Emit(Compilation compilation)
        {
            using (var stream = new MemoryStream())
            {
                var emitted = compilation.Emit(stream);
                Assert.True(emitted.Success, string.Join(Environment.NewLine, emitted.Diagnostics));
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Every call gives a new annotation of the same kind; the comprehension rewriter takes it
        /// in its constructor.
        /// </summary>
        class LambdaAnnotations : ILambdaAnnotationGenerator
        {
            public SyntaxAnnotation GenerateLambdaAnnotation() => new SyntaxAnnotation("LambdaAnnontation");
        }

        /// <summary>
        /// The probe's kept graph, found by id, returns the payloads of that operation's nodes in
        /// node order.
        /// </summary>
        static object[] Items(FlowGraphAnalyzer analyzer, int operationIndex) =>
            EnumerableWrapperExtensions.GetExistingFlowGraph(analyzer.Graph.Id).GetPayloadsResultsByNodeIndexes(NodeIndexes(analyzer, operationIndex));

        /// <summary>
        /// GetProducedIdentifier gives the operator and lambda indexes under which the operation's
        /// results are recorded. The nodes matching both, and marked RealNode, are taken in index
        /// order, so payloads come back in the order they were made.
        /// </summary>
        static int[] NodeIndexes(FlowGraphAnalyzer analyzer, int operationIndex)
        {
            var produced = analyzer.Graph.GetProducedIdentifier(operationIndex);
            return analyzer.Graph.Vertices.Where(v => v.RealNode && v.OperatorIndex == produced.OperationIndex && v.LambdaIndex == produced.LambdaIndex)
                           .OrderBy(v => v.Index).Select(v => v.Index).ToArray();
        }

        /// <summary>
        /// The caller's compilation is replaced through ref. oldNode must belong to the tree being
        /// rewritten, since ReplaceNode looks for it in that tree's root.
        /// </summary>
        static SemanticModel Replace(ref CSharpCompilation compilation, SyntaxNode oldNode, SyntaxNode newNode)
        {
            var oldTree = oldNode.SyntaxTree;
            var newTree = oldTree.WithRootAndOptions(oldTree.GetRoot().ReplaceNode(oldNode, newNode), oldTree.Options);
            compilation = compilation.ReplaceSyntaxTree(oldTree, newTree);
            return compilation.GetSemanticModel(newTree);
        }

        /// <summary>
        /// What the debugger's expression compiler makes of the graph-building call: type "&lt;&gt;x" whose method
        /// "&lt;&gt;m0" returns the query as a delegate over the frame's values.
        /// </summary>
        static string CompileQueryAssembly(InvocationExpressionSyntax buildGraphNode, string sourceType = "int[]")
        {
            // The global:: prefix keeps the name from being resolved against the usings in scope.
            string flowGraph = "global::" + typeof(FlowGraph).FullName;
            // The doubled braces in the interpolated string stand for single braces in the
            // generated code.
            string code = $@"
using System.Collections.Generic;
using System.Linq;
static class QueryHolder
{{
    static global::System.Func<{sourceType}, {flowGraph}> Query()
    {{
        return new global::System.Func<{sourceType}, {flowGraph}>(({sourceType} numbers) => {{ return {buildGraphNode}; }});
    }}
}}" + Sequences;
            var references = FrameworkReferences.Concat(new[] { MetadataReference.CreateFromFile(typeof(FlowGraph).Assembly.Location) });
            // The assembly is named "SolvaVex.PE", the same as the file written below.
            var compilation = CSharpCompilation.Create("SolvaVex.PE", new[] { CSharpSyntaxTree.ParseText(code) }, references, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));

            // Each call gets a fresh folder, so the fixed names Query.dll and SolvaVex.PE.dll do
            // not clash between tests.
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            string compiled = Path.Combine(folder, "Query.dll");
            var emitted = compilation.Emit(compiled);
            Assert.True(emitted.Success, string.Join(Environment.NewLine, emitted.Diagnostics));

            string pe = Path.Combine(folder, "SolvaVex.PE.dll");
            using (var assembly = AssemblyDefinition.ReadAssembly(compiled))
            {
                var holder = assembly.MainModule.GetType("QueryHolder");
                // "<>x" and "<>m0" cannot be declared in C#, so the compiled type and method are
                // renamed with Cecil before writing.
                holder.Name = "<>x";
                holder.Methods.Single(m => m.Name == "Query").Name = "<>m0";
                assembly.Write(pe);
            }

            return pe;
        }

        /// <summary>
        /// GraphBuilderModuleWeaver's flattening of the module's types: each type but "&lt;&gt;x" is cloned with its members,
        /// each nested type of "&lt;&gt;x" becomes a top-level one, and the written module still runs.
        /// </summary>
        [Fact]
        public void FlatteningTheModulesTypesKeepsTheirMembersAndTheModuleRuns()
        {
            const string code = @"
public class Outer
{
    public int Value = 2;
    public int Twice() => X.Twice(Value);
}
public class X
{
    public static int Twice(int value) => new Closure().Twice(value);
    private class Closure { public int Twice(int value) => value * 2; }
}";
            var compilation = CSharpCompilation.Create("Flat", new[] { CSharpSyntaxTree.ParseText(code) }, FrameworkReferences, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary));
            // The weaver type and its flattening method are looked up by name through reflection,
            // the method among the non-public instance ones.
            var weaverType = typeof(FlowGraphAnalyzer).Assembly.GetType("DebuggerShared.Hud.Implementation.FluentAnalysis.GraphBuilderModuleWeaver");
            var flatten = weaverType.GetMethod("RemoveGenericTypeDefinitaionFromNestedTypes", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { typeof(ModuleDefinition) }, null);

            using (var assembly = AssemblyDefinition.ReadAssembly(new MemoryStream(Emit(compilation))))
            using (var written = new MemoryStream())
            {
                // Renaming X to "<>x" makes it the holder type the flattening treats specially, so
                // its nested Closure is lifted.
                assembly.MainModule.GetType("X").Name = "<>x";
                flatten.Invoke(Activator.CreateInstance(weaverType, true), new object[] { assembly.MainModule });
                // Closure now sits at top level, after "<>x".
                Assert.Equal(new[] { "<Module>", "Outer", "<>x", "Closure" }, assembly.MainModule.Types.Select(t => t.Name));
                // Outer keeps both of its methods: Twice and the constructor that sets Value.
                Assert.Equal(2, assembly.MainModule.GetType("Outer").Methods.Count);
                assembly.Write(written);

                var outer = System.Reflection.Assembly.Load(written.ToArray()).GetType("Outer");
                // Value 2 doubled gives 4, which proves Outer's call through "<>x" to the lifted
                // Closure still resolves in the written module.
                Assert.Equal(4, outer.GetMethod("Twice").Invoke(Activator.CreateInstance(outer), null));
            }
        }

        [Fact]
        public void TheEmptyGraphKnowsNoOperation()
        {
            // The empty graph has no operation 1, so it gives null rather than throwing.
            Assert.Null(FlowGraphAnalyzer.EmptyGraph.GetOperatorRepresentation(1));
        }

        [Fact]
        public void ProducedIndexesOfAnItemFollowTheLambdasOfTheOperationThatConsumesIt()
        {
            // The first SelectMany's second and third items lead through the second's first lambda to its items 2 and 3, and 4 and 5.
            var analyzer = RunThroughProbe("numbers.SelectMany(x => new[] { x }).SelectMany(x => new[] { x, x })", 1, 2, 3);
            Assert.Equal(new[] { 2, 3 }, analyzer.GetProducedIndexes(1, 1));
            Assert.Equal(new[] { 4, 5 }, analyzer.GetProducedIndexes(1, 2));
            // Result 5 of the second SelectMany came from item 2 of the first.
            Assert.Equal(new[] { 2 }, analyzer.GetConsumedIndexes(2, 5));
        }

        /// <summary>
        /// An operation that makes one item of many, or many of one: each group holds one made or one consumed item with all its edges.
        /// </summary>
        [Theory]
        [InlineData(OperationConnectionType.ProduceOnceFromMultipleConsume, "0>0 1>0 2>1", new[] { "0>0 1>0", "2>1" })]
        [InlineData(OperationConnectionType.ProduceMultipleItemFromConsumeOnce, "0>0 0>1 1>2", new[] { "0>0 0>1", "1>2" })]
        public void GroupsOfAnOperationThatJoinsOrSplitsItemsFollowTheJoinedOrSplitItem(OperationConnectionType connection, string edges, string[] groups)
        {
            // Each "a>b" becomes a pair: consumed index a, produced index b.
            var pairs = edges.Split(' ').Select(e => e.Split('>').Select(int.Parse).ToArray()).ToList();
            var graph = new FlowGraph();
            graph.AddOperatorRepresentation(0, ExtensionRepresentationType.ConsumedProduced, 0);
            graph.AddOperatorRepresentation(1, ExtensionRepresentationType.ConsumedWithResultsProduced, 0).OperationConnection = connection;
            // The source's nodes take vertex indexes 0..max; the operation's nodes continue after
            // them, each keeping its own index within its lambda.
            var consumed = Enumerable.Range(0, pairs.Max(p => p[0]) + 1).Select(i => new FlowNode(i, "Source", 0, 0, new ConcreteWrapper<int>(i), true)).ToList();
            var produced = Enumerable.Range(0, pairs.Max(p => p[1]) + 1).Select(i => new FlowNode(consumed.Count + i, "Operation", 1, 0, new ConcreteWrapper<int>(i), true)).ToList();
            consumed.Concat(produced).ToList().ForEach(graph.AddVertex);
            // Edge i links the consumed and produced nodes of pair i.
            pairs.Select((p, i) => new FlowEdge(i, consumed[p[0]], produced[p[1]], null, true)).ToList().ForEach(graph.AddEdge);

            var found = new FlowGraphAnalyzer(new FlowGraphProxy(graph)).GetAllGroups(1);

            // Each group is written as its edges' in-lambda indexes, so it compares directly with
            // the expected strings.
            Assert.Equal(groups, found.Select(g => string.Join(" ", g.Select(i => i.SourceNodeIdentifier.IndexInOperatorLambda + ">" + i.TargetNodeIdentifier.IndexInOperatorLambda))));
        }

        /// <summary>
        /// FluentAnalysisGraphInjector's MakeStaticSyntaxRewriter makes the extracted method static: an object made with
        /// an initializer reaches the frame's members through the added parameter, in its arguments and its values.
        /// </summary>
        [Fact]
        public void AnObjectMadeWithAnInitializerReachesTheMembersThroughTheStaticMethodsParameter()
        {
            // The field size is read both as the constructor argument and as the initializer's
            // value.
            var tree = CSharpSyntaxTree.ParseText("class C { int size; object M() { return new System.Collections.Generic.List<int>(size) { Capacity = size }; } }");
            var model = CSharpCompilation.Create("User", new[] { tree }, FrameworkReferences).GetSemanticModel(tree);
            // The rewriter is a nested type, named with "+", and is created with the semantic
            // model as its only argument.
            var rewriter = (CSharpSyntaxRewriter)Activator.CreateInstance(typeof(FlowGraphAnalyzer).Assembly.GetType("DebuggerShared.Hud.Implementation.FluentAnalysis.FluentAnalysisGraphInjector+MakeStaticSyntaxRewriter"), model);

            var made = rewriter.Visit(tree.GetRoot().DescendantNodes().OfType<MethodDeclarationSyntax>().Single()).ToFullString();

            // Both reads of size, the argument and the initializer value, are qualified through
            // this_SolvaVex.
            Assert.Contains("List<int>(this_SolvaVex.size) { Capacity = this_SolvaVex.size }", made);
        }
    }
}
