/*
 * Drives text search over a watch tree. It builds a Lucene index in a RAM directory, runs queries,
 * sorts the hits by their comma-separated location path, and walks each path down the tree to
 * expand, highlight and select the match. A 1-based result position is resolved to a tree node
 * only when it is first selected, and the node is then cached in _indexToWatchTreeNodeMapping.
 * Filter mode reveals matches gradually on a DispatcherTimer, 15 documents per tick, and records
 * every node it opens so that leaving the mode can close them again. Initialize must run, through
 * IndexForLameSuggestions or serialization, before SearchAndUpdateWatchTree returns anything; in
 * conditional search mode, selection and filtering use the tree's boolean result list instead of
 * Lucene documents.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Aga.Controls.Tree;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.WatchTree.Model;
using Lucene.Net.Documents;
using Lucene.Net.Store;
using SolvaVex.DebuggerShared.Pro.Search;

namespace DebuggerShared.Search
{
    /// <summary>
    /// NonShared creation means each MEF import gets its own orchestrator, with its own searcher,
    /// index and watch tree.
    /// </summary>
    [Export(typeof(ISearchOrchestrator))]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class SearchOrchestrator : ObservableObject, ISearchOrchestrator
    {
        /// <summary>
        /// Location stored for the root itself; every other location is a comma-separated path
        /// whose first segment stands for the root and is skipped when walking the tree.
        /// </summary>
        private const string RootLocation = "0";

        /// <summary>
        /// Keys are the 1-based result positions used by the search box. Entries are added on
        /// demand by ExpandMemberAtLocation and are thrown away by ResetMapping on every new search
        /// or quit.
        /// </summary>
        private Dictionary<int, WatchTreeNode> _indexToWatchTreeNodeMapping;

        private WatchTree _watchTree;
        private string _lastSearchString;
        private bool _isInFilterMode;
        /// <summary>
        /// Every node opened and flagged during filter mode, root included. A false return from Add
        /// tells ShowFilteredItemsInBatch that this part of a path is already revealed.
        /// </summary>
        private HashSet<WatchTreeNode> _filteredNodes = new HashSet<WatchTreeNode>();
        private DispatcherTimer _filterTimer;
        /// <summary>
        /// Yields batches of 15 results, one batch per timer tick; setting it to null ends the
        /// batching.
        /// </summary>
        private IEnumerator<IEnumerable<Document>> _filterEnumerator;
        /// <summary>
        /// Results of the last Search, sorted by HierarchyComparer so that result order follows
        /// tree order.
        /// </summary>
        private Document[] _searchResults;
        private object searchLock = new object();

        private bool _isInitialized;
        private bool _isSearchCompleted;
        private WatchTreeNode _selectedNode;
        private int _selectedResultIndex;
        /// <summary>
        /// Kept so the directory behind the current Searcher can be disposed when Initialize builds
        /// a new index.
        /// </summary>
        private RAMDirectory _ramDirectory;
        public EventHandler OnSearchComplete { get; set; }
        public EventHandler OnCancelSearch { get; set; }

        public event Action SearchingWithSerialization;

        public bool IsIndexingFinished { get; set; }

        public bool IsIndexed { get; set; }

        public bool IsSearchClosed { get; set; }

        public bool IsIndexedForLameSuggestions { get; set; }

        public LuceneSearcher Searcher { get; set; }

        public bool IsInFilterMode
        {
            get { return _isInFilterMode; }
            set
            {
                _isInFilterMode = value;
                RaisePropertyChanged("IsInFilterMode");
            }
        }

        /// <summary>
        /// Reads straight from the watch tree, so SetWatchTree must have been called first.
        /// </summary>
        public IList<bool> ConditionalSearchResults { get { return _watchTree.ConditionalSearchResult; } }

        public bool IsSearchCompleted
        {
            get { return _isSearchCompleted; }
            set
            {
                _isSearchCompleted = value;
                RaisePropertyChanged("IsSearchCompleted");
            }
        }

        /// <summary>
        /// Set to true before bulk expands or collapses and back to false afterwards, so
        /// property-changed listeners see each batch of tree changes bracketed.
        /// </summary>
        private bool _deferTreeRefresh;
        public bool DeferTreeRefresh
        {
            get { return _deferTreeRefresh; }
            set
            {
                _deferTreeRefresh = value;
                RaisePropertyChanged("DeferTreeRefresh");
            }
        }

        
        /// <summary>
        /// Runs the last search again with expansion and restores filter mode if it was on. The
        /// flag is captured first because PreSearch, inside the search, leaves filter mode.
        /// </summary>
        public void ResetSearchIfInProgress()
        {
            if (IsIndexed)
            {
                var isInFilterMode = IsInFilterMode;
                SearchAndUpdateWatchTree(_lastSearchString, true);
                if (isInFilterMode)
                {
                    EnterFilterMode();
                }
            }
        }

        /// <summary>
        /// newIndex is 1-based, and 0 means that no result is selected. Outside conditional mode,
        /// an already mapped result is only reselected; otherwise its path is expanded first.
        /// </summary>
        public void UpdateSearchIndex(int newIndex, int oldIndex)
        {
            if (newIndex == 0)
            {
                return;
            }
            if (_watchTree.IsInConditionalSearchMode)
            {
                var resultIndex = newIndex - 1;
                // Finds the position of the resultIndex-th true entry. For example, results
                // [false, true, true] with newIndex 2 give resultIndex 1, which maps to position
                // 2, so Root.Children[2] is selected.
                var realIndex = _watchTree.ConditionalSearchResult.Select((el, index) => (el, index)).Where(tuple => tuple.el).ElementAt(resultIndex).Item2;
                var node = _watchTree.Root.Children[realIndex];
                _watchTree.SelectNodeAsSearchMatch(node);
            }
            else
            {
                _selectedResultIndex = newIndex;

                WatchTreeNode watchTreeNode;
                if (_indexToWatchTreeNodeMapping.TryGetValue(_selectedResultIndex, out watchTreeNode))
                {
                    _selectedNode = watchTreeNode;
                    _watchTree.SelectNodeAsSearchMatch(_selectedNode);
                    return;
                }

                ExpandAndHighlightSelectedSearchResult(_selectedResultIndex);
            }
        }

        public void GoToPrevSearchItem(IntelliSearchBox searchBox)
        {
            searchBox.DecreaseSearchIndex();
        }

        public void GoToNextSearchItem(IntelliSearchBox searchBox)
        {
            searchBox.IncreaseSearchIndex();
        }

        public void SetWatchTree(WatchTree watchTree)
        {
            _watchTree = watchTree;
        }

        /// <summary>
        /// Closes the old searcher and directory, then starts a fresh RAM-backed index and clears
        /// the search state. Old results and filtered nodes therefore never carry over into a new
        /// indexing pass.
        /// </summary>
        private void Initialize()
        {
            CloseSearcherAndDeleteOldIndexFile();

            Searcher = new LuceneSearcher(GetNewRamDirectory());

            Searcher.Indexer.Initialize();
            IsSearchClosed = false;
            _filteredNodes.Clear();
            IsIndexed = false;
            IsSearchCompleted = false;

            _isInitialized = true;
        }

        private void CloseSearcherAndDeleteOldIndexFile()
        {
            Searcher?.Close();
            DisposeOldDirectory(true);
        }

        private RAMDirectory GetNewRamDirectory()
        {
            _ramDirectory = new RAMDirectory();
            return _ramDirectory;
        }

        /// <summary>
        /// When async is true, disposal runs on a background task. The local dir pins the directory
        /// that exists now, even if _ramDirectory is replaced before the task runs, and exceptions
        /// are swallowed both here and in the task.
        /// </summary>
        public void DisposeOldDirectory(bool async)
        {
            try
            {
                if (_ramDirectory == null)
                {
                    return;

                }
                if (!async)
                {
                    _ramDirectory.Dispose();
                }

                var dir = _ramDirectory;
                Task.Run(() =>
                {
                    try
                    {
                        dir.Dispose();
                    }
                    catch
                    {
                        //ignore
                    }
                });
            }
            catch
            {
                //ignore
            }
        }

        /// <summary>
        /// Once closeIndexer has been true, later calls return immediately. Otherwise the call
        /// stops filtering, cancels indexing, clears the search, conditional and highlight state,
        /// and raises OnCancelSearch.
        /// </summary>
        public void QuitSearch(bool closeIndexer)
        {
            if (IsSearchClosed)
            {
                return;
            }

            _filterTimer?.Stop();
            _filterEnumerator = null;
            Searcher?.Indexer.Cancel();
            IsSearchCompleted = true;

            // Serialization mode is left only when the indexer stays open.
            if (!closeIndexer && _watchTree.IsInSerializationMode)
            {
                _watchTree.LeaveSerializationMode();
            }

            _watchTree.IsInSearchMode = false;
            _watchTree.LeaveConditionalSearchModeIfInIt();
            _watchTree.SelectNodeAsSearchMatch(null);
            ResetMapping();

            OnCancelSearch?.Invoke(this, EventArgs.Empty);
            if (closeIndexer)
            {
                IsSearchClosed = true;
                // The searcher is copied before the background close, so a Searcher created later
                // by Initialize is not the one that gets closed.
                var searcher = Searcher;
                Task.Factory.StartNew(() => { searcher?.Close(); });
            }
        }

        /// <summary>
        /// Counts hits without sorting them or storing them in _searchResults, but still leaves
        /// filter mode and clears the mapping through PreSearch.
        /// </summary>
        public int SearchAndCountResults(string searchText)
        {
            PreSearch(searchText);
            return Searcher.Search(searchText).Count;
        }

        private void ResetMapping()
        {
            // Clears the match flag on every node mapped by the previous search before the map is
            // replaced; the ?. covers the first call, when no map exists yet.
            _indexToWatchTreeNodeMapping?.Values.ForEach(wtn => wtn.IsSearchMatch = false);
            _indexToWatchTreeNodeMapping = new Dictionary<int, WatchTreeNode>();
        }

        /// <summary>
        /// Returns 0 without searching if Initialize has not run or the text is null or empty.
        /// Otherwise it records the total hits on the tree and, when expand is true, opens and
        /// selects result 1.
        /// </summary>
        public int SearchAndUpdateWatchTree(string searchText, bool expand = true)
        {
            if (!_isInitialized || string.IsNullOrEmpty(searchText))
            {
                return 0;
            }
            var searchResults = this.Search(searchText);
            ExpandHighlightAndUpdateTotalResultsInWatchTree(expand, searchResults.Length);
            return searchResults.Length;
        }

        public void ExpandHighlightAndUpdateTotalResultsInWatchTree(bool expand, int docsNum)
        {
            _watchTree.TotalSearchResults = docsNum;

            if (expand)
            {
                ExpandAndHighlightSelectedSearchResult(1);
    }
}

/// <summary>
/// Rebuilds the index from the tree within the given timeout, but does not put the tree into
/// serialization or search mode.
/// </summary>
public void IndexForLameSuggestions(int timeout, bool serializeOnlyFeildsAndProps)
{
Initialize();

_watchTree.FillIndexes(Searcher.Indexer, timeout, serializeOnlyFeildsAndProps);
IsIndexedForLameSuggestions = true;
}

/// <summary>
/// With useCache true, the existing index is reused and nothing is rebuilt. Otherwise the index is
/// rebuilt one level deeper than deepLevel and the tree enters search mode. A false result stops
/// SearchWithSerialization from searching.
/// </summary>
private bool EnterSerializationMode(int deepLevel, bool serializeOnlyFieldsAndProps, bool useCache)
{
    if (useCache)
    {
        return true;
    }

    Initialize();
    var fillIndexes = _watchTree.EnterSerializationMode(deepLevel + 1, Searcher.Indexer,
        serializeOnlyFieldsAndProps);
    _watchTree.EnterSearchMode();

    return fillIndexes;
}


        /// <summary>
        /// Look for documents that match a specified search text, when a given node is selected and new serialization should happen.
        /// </summary>
        public bool SearchWithSerialization(string searchText, int deepLevel, bool serializeOnlyFeildsAndProps, bool useCahce)
        {
            // Before any indexing, the conditional-search column is removed and
            // SearchingWithSerialization is raised.
            if (!_isInitialized || string.IsNullOrEmpty(searchText))
            {
                return false;
            }

            _watchTree.RemoveBooleanRedXGreenVConditionalSearchColumn();
            SearchingWithSerialization?.Invoke();

            if (EnterSerializationMode(deepLevel, serializeOnlyFeildsAndProps, useCahce))
            {
                // Set only when indexing succeeds; ResetSearchIfInProgress reruns searches only
                // while this is true.
                IsIndexed = true;
                SearchAndUpdateWatchTree(searchText);
                return true;
            }

            return false;
        }

        /// <summary>
        /// invoked when new search begins - any prev search is left filter-mode, then it is populated with mapping of indexes
        /// for each node that match the search, and statistic that for each node how many child nodes match the search
        /// </summary>
        /// <param name="searchText"></param>
        public void PreSearch(string searchText)
        {
            // Passing true resets the tree filter and skips reselecting the previously selected
            // node.
            LeaveFilterMode(true);
            _lastSearchString = searchText;
            ResetMapping();
        }

        public Document[] Search(string searchText)
        {
            PreSearch(searchText);
            var newResults = Searcher.Search(searchText);
            // Sorted by location so that result n is the n-th match in tree order.
            _searchResults = newResults.OrderBy(p => p.GetField("Location").GetStringValue(), new HierarchyComparer()).ToArray();
            return _searchResults;
        }

        /// <summary>
        /// Because searchIndex is 1-based, Skip(searchIndex - 1).Take(1) picks exactly that result;
        /// an index past the end yields nothing, and the tree stays as it is. UpdateTree runs in
        /// finally, so DeferTreeRefresh is reset even if walking a path throws.
        /// </summary>
        private void ExpandAndHighlightSelectedSearchResult(int searchIndex)
        {
            var searchResultsToBeExpanded = _searchResults.Skip(searchIndex - 1).Take(1);

            if (searchResultsToBeExpanded.Any())
            {
                _watchTree.Root.Expand();
            }

            DeferTreeRefresh = true;

            var locationsIndex = searchIndex;
            try
            {
                foreach (var document in searchResultsToBeExpanded)
                {
                    var location = document.GetField("Location").GetStringValue();
                    ExpandMemberAtLocation(location, locationsIndex++);
                }

                if (_indexToWatchTreeNodeMapping.Any())
                {
                    _selectedResultIndex = searchIndex;
                    // Uses the node that ExpandMemberAtLocation has just stored under searchIndex.
                    _selectedNode = _indexToWatchTreeNodeMapping[_selectedResultIndex];
                }
            }
            finally
            {
                UpdateTree(_indexToWatchTreeNodeMapping.Any());
            }
        }

        private void UpdateTree(bool shouldSelectItem)
        {
            DeferTreeRefresh = false;

            OnSearchComplete?.Invoke(null, EventArgs.Empty);

            if (shouldSelectItem)
            {
                _watchTree.SelectNodeAsSearchMatch(_selectedNode);
            }
        }

        /// <summary>
        /// For example, "0,3,1" skips the root segment, takes child 3 of the root and expands it,
        /// then stores child 1 of that node under selectedIndex without expanding it. Every segment
        /// except the last is expanded.
        /// </summary>
        private void ExpandMemberAtLocation(string location, int selectedIndex)
        {
            if (location == RootLocation)
            {
                _indexToWatchTreeNodeMapping[selectedIndex] = _watchTree.Root;
                return;
            }

            var splittedLocation = location.Split(',');
            WatchTreeNode parent = _watchTree.Root;

            foreach (var index in splittedLocation.Take(splittedLocation.Length - 1).Skip(1))
            {
                parent = FindMemberAtIndex(parent, int.Parse(index));
                parent.Expand();
            }

            var lastIndex = int.Parse(splittedLocation.Last());
            parent = FindMemberAtIndex(parent, lastIndex);
            _indexToWatchTreeNodeMapping[selectedIndex] = parent;
        }

        /// <summary>
        /// Location indexes do not count starred nodes, which sit at the front of Children, so the
        /// starred count is added as an offset. With two starred nodes, index 1 reads Children[3].
        /// </summary>
        private static ExpressionTreeNode FindMemberAtIndex(WatchTreeNode parent, int index)
        {
            var requestedNode = parent.Children[parent.GetStarredNodesCount() + index];
            if (requestedNode.NodeShouldBeInvisible)
            {
                //find the node it replaced - it will have the same star id, since it is a new ExpressionNode created from that object
                return parent.Children.First(n => n.PathToObject.GetStarID() == requestedNode.PathToObject.GetStarID());
            }
            return requestedNode;
        }

        /// <summary>
        /// In conditional mode the filter applies at once, based on the IsSearchMatch flags.
        /// Otherwise the results are revealed in batches of 15 by a timer on the current
        /// dispatcher. The root is opened, flagged and recorded first so that the filter predicate
        /// keeps it visible.
        /// </summary>
        public void EnterFilterMode()
        {
            IsInFilterMode = true;
            if (_watchTree.IsInConditionalSearchMode)
            {
                // A null node passes the predicate; any other node passes only if its
                // WatchTreeNode is flagged as a match.
                _watchTree.RaiseFilterChanged(node => node == null || ((WatchTreeNode)((TreeNode)node).Tag).IsSearchMatch);
            }
            else
            {
                var filteredDocuments = _searchResults.Batch(15);
                _filterEnumerator = filteredDocuments.GetEnumerator();
                _filterTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(0), DispatcherPriority.Normal, ShowFilteredItemsInBatch,
                    Dispatcher.CurrentDispatcher);

                DeferTreeRefresh = true;

                var root = _watchTree.Root;
                root.Expand();
                root.IsSearchMatch = true;
                _filteredNodes.Add(root);

                _filterTimer.Start();
                _filterTimer.Interval = TimeSpan.FromMilliseconds(900);
            }
        }

        /// <summary>
        /// Each tick handles the next batch. Filtering stops through FinishFiltering when the
        /// search is closed, filter mode is left or the batches run out. A caught exception is
        /// logged, and UpdateTree is skipped for that tick, but the timer keeps running, so the
        /// next tick goes on with the next batch.
        /// </summary>
        private void ShowFilteredItemsInBatch(object sender, EventArgs args)
        {
            var hasErrors = false;

            if (!IsSearchClosed && IsInFilterMode && _filterEnumerator.MoveNext())
            {
                try
                {
                    foreach (var document in _filterEnumerator.Current)
                    {
                        if (IsSearchClosed || !IsInFilterMode)
                        {
                            // Marked as an error only so that UpdateTree is skipped after
                            // filtering has stopped in the middle of a batch.
                            hasErrors = true;
                            FinishFiltering();
                            break;
                        }

                        var location = document.GetField("Location").GetStringValue();

                        if (location == RootLocation)
                        {
                            continue;
                        }

                        var splittedLocation = location.Split(',');
                        WatchTreeNode parent = _watchTree.Root;
                        var showItem = false;

                        // Starts at 1 to skip the root segment. Unlike ExpandMemberAtLocation, the
                        // leaf node is expanded and flagged too.
                        for (int i = 1; i < splittedLocation.Length; i++)
                        {
                            parent = FindMemberAtIndex(parent, int.Parse(splittedLocation[i]));

                            if (_filteredNodes.Add(parent))
                            {
                                parent.Expand();
                                parent.IsSearchMatch = true;
                                showItem = true;
                            }
                        }

                        // The filter is raised again only when this document revealed at least one
                        // new node.
                        if (showItem)
                        {
                            _watchTree.RaiseFilterChanged(node => node == null || ((WatchTreeNode)((TreeNode)node).Tag).IsSearchMatch);
                        }
                    }
                }
                catch (Exception e)
                {
                    hasErrors = true;
                    DeferTreeRefresh = false;
                    ErrorNotificationLogger.LogException(e);
                }
                finally
                {
                    DeferTreeRefresh = false;

                    if (!hasErrors)
                    {
                        UpdateTree(false);
                    }
                }
            }
            else
            {
                DeferTreeRefresh = false;
                FinishFiltering();
            }
        }

        /// <summary>
        /// Stops the timer and releases the enumerator. The selected node is reselected only while
        /// filter mode is still on, so a call from LeaveFilterMode, which clears the flag first,
        /// selects nothing.
        /// </summary>
        private void FinishFiltering()
        {
            _filterTimer?.Stop();
            _filterEnumerator = null;

            if (IsInFilterMode)
            {
                _watchTree.RaiseShouldBeSelected(_selectedNode, false);
            }
        }

        /// <summary>
        /// Does nothing outside filter mode. In conditional mode, clearing the filter is enough.
        /// Otherwise, every filtered node except the root is unflagged and collapsed inside a
        /// DeferTreeRefresh bracket, and, unless a new search follows, the first selected node is
        /// reselected.
        /// </summary>
        public void LeaveFilterMode(bool isNewSearch = false)
        {
            if (!IsInFilterMode)
            {
                return;
            }

            if (isNewSearch || _watchTree.IsInConditionalSearchMode)
            {
                _watchTree.RaiseFilterChanged(null);
            }

            IsInFilterMode = false;

            if (_watchTree.IsInConditionalSearchMode)
            {
                return;
            }

            FinishFiltering();

            DeferTreeRefresh = true;
            //because collapsed won't occur before set IsSearchMatch to false
            _filteredNodes.ForEach(n =>
            {
                if (n.Equals(_watchTree.Root)) return;
                n.IsSearchMatch = false;
                n.Collapsed();
            });
            DeferTreeRefresh = false;

            _filteredNodes.Clear();
            if (!isNewSearch)
            {
                var firstSelectedNode = _watchTree.SelectedTreeNodes.FirstOrDefault();
                if (firstSelectedNode != null)
                {
                    _watchTree.RaiseShouldBeSelected(firstSelectedNode, false);
                }
            }
        }

        /// <summary>
        /// Compares locations segment by segment as integers, so "0,10" sorts after "0,9", which
        /// plain string order would get wrong. A parent sorts before its descendants because a
        /// shorter prefix compares lower: "0,2" comes before "0,2,0". Any segment that is not an
        /// integer makes int.Parse throw.
        /// </summary>
        private class HierarchyComparer : Comparer<string>
        {
            public override int Compare(string x, string y)
            {
                var splittedX = x.Split(',').Select(int.Parse).ToArray();
                var splittedY = y.Split(',').Select(int.Parse).ToArray();

                var minForLoop = Math.Min(splittedX.Length, splittedY.Length);
                for (int i = 0; i < minForLoop; i++)
                {
                    if (splittedX[i] != splittedY[i])
                    {
                        return splittedX[i] - splittedY[i];
                    }
                }

                return splittedX.Length - splittedY.Length;
            }
        }

        public ConditionSearchResult DoConditionalSearch(string text)
        {
            return _watchTree.DoConditionalSearch(text);
        }

    }
}
