using System.Linq;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using Lucene.Net.Documents;
using Lucene.Net.Store;
using Xunit;

namespace Tests.WatchTree
{
    /// <summary>
    /// Search in values: the serialised values are indexed with Lucene (one document per value: "name -|- value"
    /// and where it is in the tree, as JsonDebugPropertyDocumentProvider makes them) and searched by what the user types.
    /// The document provider itself reads JsonDebugProperty, whose WPF glyph mono can't load.
    /// </summary>
    public class ValueSearchTests
    {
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
    }
}
