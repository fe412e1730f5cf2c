/*
 * Contract for searching a watch tree. It covers plain text search, search that serializes values
 * down to a given depth, conditional search, filter mode, stepping between hits, a Lucene searcher
 * and a set of status flags.
 */
using System;
using System.Collections.Generic;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Visualizer.WatchTree.Model;
using Lucene.Net.Documents;
using SolvaVex.DebuggerShared.Pro.Search;

namespace DebuggerShared.Search
{
  public interface ISearchOrchestrator
  {
    bool IsSearchCompleted { get; set; }
    bool IsIndexed { get; set; }
    bool IsIndexedForLameSuggestions { get; set; }
    int SearchAndUpdateWatchTree(string text, bool expand = true);
    Document[] Search(string text);
    void ExpandHighlightAndUpdateTotalResultsInWatchTree(bool expand, int docs);
    bool SearchWithSerialization(string searchText, int deepLevel, bool serializeOnlyFeildsAndProps, bool useCache);
    void IndexForLameSuggestions(int timeout, bool serializeOnlyFeildsAndProps);
    void UpdateSearchIndex(int newItem, int oldItem);
    void GoToPrevSearchItem(IntelliSearchBox searchBox);
    void GoToNextSearchItem(IntelliSearchBox searchBox);
    LuceneSearcher Searcher { get; }
    void ResetSearchIfInProgress();
    int SearchAndCountResults(string searchText);
    void QuitSearch(bool closeIndexer);
    /// <summary>
    /// OnSearchComplete and OnCancelSearch are settable handler properties rather than events, so
    /// assigning one replaces any earlier handler.
    /// </summary>
    EventHandler OnSearchComplete { get; set; }
    EventHandler OnCancelSearch { get; set; }
    /// <summary>
    /// The only real event on this contract, and its handlers take no arguments.
    /// </summary>
    event Action SearchingWithSerialization;
    bool IsSearchClosed { get; set; }
    bool IsInFilterMode { get; set; }
    void EnterFilterMode();
    void LeaveFilterMode(bool isNewSearch = false);
    bool DeferTreeRefresh { get; set; }
    void SetWatchTree(WatchTree watchTree);
    ConditionSearchResult DoConditionalSearch(string text);
    IList<bool> ConditionalSearchResults { get; }
  }
}
