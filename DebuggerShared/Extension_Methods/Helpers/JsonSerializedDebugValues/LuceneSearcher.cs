/*
 * Runs prefix searches over the Lucene index filled by its LuceneIndexer and turns the hits into
 * grouped search suggestions. The constructor creates the indexer with the same analyzer the query
 * parser uses, so indexed and queried text are tokenized alike. It also opens a SearcherManager on
 * the indexer's writer, so searches see documents that have not been committed yet. Search
 * rewrites user input into an AND of escaped prefix terms, then refreshes and acquires a searcher
 * under a lock shared with Close.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DebuggerShared.Search;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.TokenAttributes;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Support;
using Lucene.Net.Util;
using SolvaVex.Infrastructure.Common.Extensions;

namespace DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues
{
    public class LuceneSearcher
    {
        private static readonly List<string> _searchableFields = new List<string> { "Content" };
        private static readonly Analyzer _analyzer = CreateAnalyzer();
        /// <summary>
        /// Upper bound on the hits collected for one query.
        /// </summary>
        private const int hitsLimit = 100000;

        public EventHandler OnFinishSearching;
        private SearcherManager _searcherManager;
        private QueryParser _queryParser;
        private Directory _directory;

        public LuceneIndexer Indexer { get; }

        private static Analyzer CreateAnalyzer()
        {

            // Splits on whitespace, splits tokens further at word delimiters using every
            // WordDelimiterFilter flag except English possessive stemming and no protected words,
            // then lowercases.
            var analyzer = Analyzer.NewAnonymous((fieldName, reader) =>
            {
                var tokenizer = new WhitespaceTokenizer(LuceneVersion.LUCENE_48, reader);

                var wordTokenFilter = new WordDelimiterFilter(LuceneVersion.LUCENE_48, tokenizer,
                    ~WordDelimiterFlags.STEM_ENGLISH_POSSESSIVE, CharArraySet.EMPTY_SET);

                TokenStream sw = wordTokenFilter;
                sw = new LowerCaseFilter(LuceneVersion.LUCENE_48, sw);
                return new TokenStreamComponents(tokenizer, sw);
            });

            return analyzer;
        }

        public LuceneSearcher(Directory directory)
        {
            _directory = directory;
            _queryParser = new QueryParser(LuceneVersion.LUCENE_48, "Content", _analyzer);
            Indexer = new LuceneIndexer(_directory, _analyzer);
            var firstTimeIndexWriter = GetIndexWriter();
            // The second argument applies pending deletes on each refresh, so documents removed by
            // Reset stop matching.
            _searcherManager = new SearcherManager(firstTimeIndexWriter, true, null);
        }

        private object _searchLock = new object();

        private IndexWriter GetIndexWriter()
        {
            return Indexer.GetWriter();
        }

        private IEnumerable<Document> SearchInternal(IndexSearcher searcher, string searchQuery)
        {
            // A query made only of * and ? wildcards returns nothing without reaching the parser.
            if (string.IsNullOrEmpty(searchQuery.Replace("*", "").Replace("?", "")))
            {
                return new List<Document>();
            }
            
            var query = _queryParser.Parse(searchQuery);

            var hitsPerPage = hitsLimit;
            var hits = searcher.Search(query, hitsPerPage);
            // Distinct removes repeated score entries; the projection to stored documents is lazy
            // and is materialized by Search.
            var enumerable = hits.ScoreDocs.Distinct();
            return enumerable.Select(x => searcher.Doc(x.Doc));
        }

        public List<Document> Search(string input)
        {
            if (string.IsNullOrEmpty(input)) return new List<Document>();
            var queryStr = PrepareQuery(input);
            if (Indexer.IsClosed)
                return new List<Document>();

            lock (_searchLock)
            {
                // Checked again inside the lock because Close takes the same lock and may have
                // finished while this call waited.
                if (Indexer.IsClosed)
                    return new List<Document>();
                using (GetIndexWriter().GetReader(true))
                {
                    // Refreshing before acquiring makes documents added since the last search
                    // visible.
                    _searcherManager.MaybeRefreshBlocking();
                    var searcher = _searcherManager.Acquire();
                    try
                    {
                        // ToList inside the try loads every stored document before the searcher is
                        // released.
                        return SearchInternal(searcher, queryStr).ToList();
                            
                    }
                    finally
                    {
                        _searcherManager.Release(searcher);
                    }
                }
            }
        }

        private string PrepareQuery(string queryStr)
        {
            // Example: foo.Bar baz splits into foo, Bar and baz and becomes foo* AND Bar* AND
            // baz*; a term that is wrapped in escaped quotes after escaping gets no trailing
            // wildcard.
            queryStr = RemoveFirstProblematicChar(queryStr);
            queryStr = EscapeSpecialCharacters(queryStr);

            var queryParts = queryStr.Split(new[] {' ', '.'}, StringSplitOptions.RemoveEmptyEntries);
            queryParts = queryParts.Select(
                term => term.StartsWith("\\\"") && term.EndsWith("\\\"")
                    ? term
                    : term + "*"
            ).ToArray();

            return String.Join(" AND ", queryParts);
        }

        private string RemoveFirstProblematicChar(string queryStr)
        {
            // Only one leading * or ~ is removed; Search has already returned for empty input, so
            // index 0 exists.
            char firstChar = queryStr[0];
            // Puttinga * as prefix, will crash the search.
            return (firstChar == '*' || firstChar == '~') ? queryStr.Substring(1) : queryStr;
        }

        private string EscapeSpecialCharacters(string queryStr)
        {
            // Backslash is escaped first, so the backslashes added for later characters are not
            // doubled.
            return queryStr
                .Replace(@"\", @"\\")
                .Replace(@"[", @"\[")
                .Replace(@"]", @"\]")
                .Replace(@"(", @"\(")
                .Replace(@")", @"\)")
                .Replace(@"?", @"\?")
                .Replace(@"""", @"\""")
                .Replace(@"!", @"\!")
                .Replace(@"~", @"\~")
                .Replace(@"*", @"\*")
                .Replace(@":", @"\:")
                .Replace(@"^", @"\^")
                .Replace(@"-", @"\-")
                .Replace(@"{", @"\{")
                .Replace(@"}", @"\}")
                .Replace(@"/", @"\/")
                .Replace(@"+", @"\+")
            ;
        }

        public IEnumerable<SearchSuggestion> GetSuggestions(string query)
        {
            var docs = Search(query);
            return GetSuggestionsAfterSearch(query, docs);
        }

        public IEnumerable<SearchSuggestion> GetSuggestionsAfterSearch(string query, IEnumerable<Document> docs)
        {
            // Each document's Content field is split on " -|- ", and the first segment containing
            // the query becomes the candidate. Documents without such a segment are dropped, equal
            // trimmed segments are grouped and counted, and surrounding quotes are stripped from
            // the shown text.
            return docs
                .Select(doc => doc.GetField(_searchableFields[0]).GetStringValue().
                    Split(new[] {" -|- "}, StringSplitOptions.RemoveEmptyEntries).
                    FirstOrDefault(match => match.Contains(query, false)))
                .Where(res => res != null)
                .GroupBy(k => k.Trim())
                .Select(g => new SearchSuggestion(g.Key.Trim('\"'), g.Count(), query));
        }

        public void Close()
        {
            // Takes the search lock, so no search is using the manager while it and the indexer
            // are closed.
            lock (_searchLock)
            {
                _searcherManager?.Dispose();
                Indexer.Close();
            }
        }

    }
}
