extern alias shim;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using DebuggerShared;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers.Wpf;
using DebuggerShared.Package;
using DebuggerShared.Search;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.WatchTree.Model;
using Lucene.Net.Documents;
using Lucene.Net.Store;
using Microsoft.CodeAnalysis.CSharp;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.Controller;
using Tests.Shim;
using Xunit;
using ShimSerializer = shim::DebuggerShim.SerializeIntoJson.Serializer;
using WatchTreeModel = DebuggerShared.Visualizer.WatchTree.Model.WatchTree;

namespace Tests.WatchTree
{
    /// <summary>
    /// Search in values: the serialised values are indexed with Lucene (one document per value: "name -|- value"
    /// and where it is in the tree, as JsonDebugPropertyDocumentProvider makes them) and searched by what the user types.
    /// </summary>
    public class ValueSearchTests
    {
        private class Shop
        {
            public bool Open = true;
            public Owner Owner = new Owner();
        }

        private class Owner
        {
            public string Name = "Ada";
        }

        private static LuceneSearcher IndexCustomer()
        {
            var searcher = new LuceneSearcher(new RAMDirectory());
            searcher.Indexer.Initialize();
            var writer = searcher.Indexer.GetWriter();
            writer.AddDocument(Value("customer" + JsonDebugPropertyDocumentProvider.Separator + "{Shop.Customer}", "0"));
            writer.AddDocument(Value("Name" + JsonDebugPropertyDocumentProvider.Separator + "Ada Lovelace", "0,0"));
            writer.AddDocument(Value("City" + JsonDebugPropertyDocumentProvider.Separator + "London", "0,1"));
            writer.AddDocument(Value("1815", "0,2,0"));
            return searcher;
        }

        private static Document Value(string content, string location)
        {
            return new Document
            {
                new TextField("Content", content, Field.Store.YES),
                new TextField("Location", location, Field.Store.YES)
            };
        }

        [Fact]
        public void FindsTheValueThatMatchesTheBeginningOfEveryWordTypedAndTellsWhereItIs()
        {
            var searcher = IndexCustomer();

            Assert.Equal("0,0", Assert.Single(searcher.Search("ada lovel")).GetField("Location").GetStringValue());
            Assert.Empty(searcher.Search("ada london"));
            searcher.Close();
        }

        [Fact]
        public void QuerySyntaxTypedByTheUserIsSearchedAsText()
        {
            var searcher = IndexCustomer();

            Assert.Single(searcher.Search("{Shop"));
            Assert.Single(searcher.Search("*1815"));
            Assert.Empty(searcher.Search("*"));
            Assert.Empty(searcher.Search(""));
            searcher.Close();
        }

        [Fact]
        public void SuggestionsAreThePartsThatMatchCountedOnce()
        {
            var searcher = IndexCustomer();

            var suggestion = Assert.Single(searcher.GetSuggestions("lond").ToList());

            Assert.Equal("London", suggestion.Suggestion);
            Assert.Equal(1, suggestion.HitCount);
            searcher.Close();
        }

        [Fact]
        public void AClosedSearcherFindsNothing()
        {
            var searcher = IndexCustomer();
            searcher.Close();

            Assert.Empty(searcher.Search("ada"));
        }

        /// <summary>
        /// A shop the debuggee serialised (DebuggerShim, depth levels deep), read back through JsonSerializationEngine
        /// into the search orchestrator's index. The semantic model stands for the debugger's at the break (`shop` in
        /// scope), from which the converter types the members; the orchestrator is handed its searcher as its
        /// Initialize would make it (reached only through a WatchTree serialising in the debuggee).
        /// </summary>
        private static SearchOrchestrator SerialisedShop(int depth, out JsonDebugProperty shop, out StubTypeFinder types)
        {
            var path = Path.GetTempFileName();
            using (var operation = new SerializeObjectGraphOperation("shop", path, depth, false, 30000, false, true))
            {
                Assert.Null(ShimSerializer.SerializeToJsonFile(path, new Shop(), depth, ShimSerializerTests.Name(operation, "_cancellationSignalName"),
                    ShimSerializerTests.Name(operation, "_pipeName"), null, 30000, false, false, true));
            }
            const string code = "class Shop { bool Open; Owner Owner; } class Owner { string Name; } class C { void M(Shop shop) { } }";
            var tree = CSharpSyntaxTree.ParseText(code);
            var model = CSharpCompilation.Create("T", new[] { tree }, new[] { Microsoft.CodeAnalysis.MetadataReference.CreateFromFile(typeof(object).Assembly.Location) }).GetSemanticModel(tree);
            var orchestrator = new SearchOrchestrator { Searcher = new LuceneSearcher(new RAMDirectory()) };
            orchestrator.Searcher.Indexer.Initialize();

            shop = new JsonSerializationEngine(new SemanticPosition(model, code.IndexOf("{ }") + 1)).ToDebugProperty("shop", null, path, indexer: orchestrator.Searcher.Indexer);
            Assert.True(SpinWait.SpinUntil(() => !orchestrator.Searcher.Indexer.IsInIndexingProgress, 5000));
            types = new StubTypeFinder(model, code.IndexOf("{ }") + 1);
            File.Delete(path);
            return orchestrator;
        }

        /// <summary>
        /// Searching the serialised shop, one level deep, so the owner is cut and written with only its
        /// "$HasMembers": true marker.
        /// </summary>
        [Fact]
        public void SearchingTrueFindsTheTrueValueButNotTheObjectCutAtTheSearchDepth()
        {
            var orchestrator = SerialisedShop(1, out _, out _);

            var hit = Assert.Single(orchestrator.Search("true"));
            Assert.Equal("Open" + JsonDebugPropertyDocumentProvider.Separator + "True", hit.GetField("Content").GetStringValue());
            orchestrator.Searcher.Close();
        }

        /// <summary>
        /// Filter after a search (SearchOrchestrator.EnterFilterMode and its timer's batch) keeps a row while it is a
        /// search match: both its filter and the filter toggle's ask IsSearchMatch. The search's tree shows the shop
        /// (two levels), with what the package sets at start for it: the debugger's names of its special rows, the type
        /// finder at the break, the debug controller (no break state). The tree is made without its MEF constructor,
        /// which names WPF's CommandManager (mono has no PresentationCore), and given the collections that makes.
        /// </summary>
        [Fact]
        public void FilterAfterASearchKeepsOnlyTheMatchesAndTheRowsThatLeadToThem()
        {
            var orchestrator = SerialisedShop(2, out var shop, out var types);
            var tree = ShopTree(orchestrator, shop, types);

            orchestrator.Search("ada");
            orchestrator.EnterFilterMode();
            typeof(SearchOrchestrator).GetMethod("ShowFilteredItemsInBatch", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(orchestrator, new object[] { null, EventArgs.Empty });

            var kept = new List<string>();
            tree.Root.ForEachLoadedNode(row => { if (row.IsSearchMatch) kept.Add(row.NodeDisplayText); });
            Assert.Equal(new[] { "shop", "Owner", "Name" }, kept);
            orchestrator.Searcher.Close();
        }

        [Fact]
        public void AWordInQuotesIsFoundWholeAndASlashOrAPlusIsSearchedAsText()
        {
            var searcher = IndexCustomer();
            searcher.Indexer.GetWriter().AddDocument(Value("Path" + JsonDebugPropertyDocumentProvider.Separator + "C:/1 +1", "0,3"));

            Assert.Equal("0,0", Assert.Single(searcher.Search("\"Ada\"")).GetField("Location").GetStringValue());
            Assert.Empty(searcher.Search("\"Lovel\""));
            Assert.Single(searcher.Search("c:/1"));
            Assert.Single(searcher.Search("+ path"));
            searcher.Close();
        }

        /// <summary>
        /// The search's tree over the serialised shop, made as FilterAfterASearchKeepsOnlyTheMatchesAndTheRowsThatLeadToThem tells.
        /// </summary>
        private static WatchTreeModel ShopTree(SearchOrchestrator orchestrator, JsonDebugProperty shop, StubTypeFinder types)
        {
            SpecialRowNames.SetAsThePackageDoes();
            VisualizerShared.TypeFinder = types;
            typeof(VisualizerShared).GetProperty(nameof(VisualizerShared.DebugController)).SetValue(null, FormatterServices.GetUninitializedObject(typeof(DebugController)));
            var tree = (WatchTreeModel)FormatterServices.GetUninitializedObject(typeof(WatchTreeModel));
            var values = new ObservableRangeCollection<IDataValue>();
            foreach (var field in new (string name, object value)[] { ("_itemsBeingCompared", values), ("_itemsBeingComparedReadOnly", new ReadOnlyObservableCollection<IDataValue>(values)),
                                                                      ("_root", new RootTreeNode(tree, null)), ("_expandedNodes", new List<NodeUniqueIdentifier>()) })
                typeof(WatchTreeModel).GetField(field.name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(tree, field.value);
            orchestrator.SetWatchTree(tree);
            tree.SetVariablesBeingPresented(new DebugValue(shop, true));
            return tree;
        }

        /// <summary>
        /// Filter chosen while a condition filters the rows (no batch timer is made then), the search quit (the
        /// condition is left, the filter flag kept), then a new text search: it leaves the filter and searches.
        /// </summary>
        [Fact]
        public void ANewSearchAfterQuittingAFilteredConditionalSearchFindsTheValue()
        {
            var orchestrator = SerialisedShop(2, out var shop, out var types);
            var tree = ShopTree(orchestrator, shop, types);
            // As WatchTree.DoConditionalSearch leaves it once the debugger has evaluated the condition.
            tree.IsInConditionalSearchMode = true;
            orchestrator.EnterFilterMode();
            orchestrator.QuitSearch(false);

            var hit = Assert.Single(orchestrator.Search("ada"));
            Assert.Equal("Name" + JsonDebugPropertyDocumentProvider.Separator + "Ada", hit.GetField("Content").GetStringValue());
            Assert.False(orchestrator.IsInFilterMode);
            orchestrator.Searcher.Close();
        }

        /// <summary>
        /// The search is quit with its indexer closed (as when the search box unloads) and a new search gets its
        /// searcher before the background close has run: the close is the quit search's, the new one still finds.
        /// </summary>
        [Fact]
        public void QuittingASearchClosesItsOwnSearcherNotTheOneOfTheSearchStartedRightAfter()
        {
            var orchestrator = SerialisedShop(1, out var shop, out var types);
            ShopTree(orchestrator, shop, types);
            var quitSearcher = orchestrator.Searcher;
            // The close that QuitSearch starts runs on this scheduler, so only after the new searcher is set.
            var scheduler = new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler;
            Task.Factory.StartNew(() =>
            {
                orchestrator.QuitSearch(true);
                // As Initialize makes it for the next search.
                orchestrator.Searcher = IndexCustomer();
            }, CancellationToken.None, TaskCreationOptions.None, scheduler).Wait();
            Task.Factory.StartNew(() => { }, CancellationToken.None, TaskCreationOptions.None, scheduler).Wait();

            Assert.Empty(quitSearcher.Search("true"));
            Assert.Single(orchestrator.Searcher.Search("ada lovel"));
            orchestrator.Searcher.Close();
        }
    }
}
