/*
 * Supplies the model behind a multi-column watch tree. Each presented debugger value is one
 * column, and a single RootTreeNode loads one value per column and grows child nodes beneath it.
 * The class implements ITreeModel for the tree control: it hands out children and tracks expansion
 * as a list of node identifiers, so expansion survives reloads. It raises events that the view
 * consumes for selection, expansion, filtering and has-children changes. It can swap the presented
 * values for a serialized object graph fetched by FastObjectFetcher while keeping the originals to
 * restore later. It can also evaluate a user predicate over the first collection column, add the
 * boolean result as an extra column and mark the matching root children as search matches.
 */
using SolvaVex.Infrastructure.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Extension_Methods.Helpers.JsonSerializedDebugValues;
using DebuggerShared.Helpers;
using DebuggerShared.Helpers.Wpf;
using DebuggerShared.Roslyn;
using DebuggerShared.Search;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.FluentAnalysis;
using DebuggerShared.Visualizer.Glyph;
using DebuggerShared.Visualizer.Pinned;
using DebuggerShared.Visualizer.WatchTree.UI;
using DataValueSharedInterfaces;
using EnvDTE90a;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using ProfilingServerShared;
using SafeDebuggerShared.Visualizer.Controller;
using Aga.Controls.Tree;
using DebuggerShared.Commands.Context;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Commands.Watch;
using ReflectionMagic;
using ConditionSearchResult = SolvaVex.DebuggerShared.Pro.Search.ConditionSearchResult;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class WatchTree : ObservableObject, ITreeModel, IWatchTree
    {
        /// <summary>
        /// Receives star and unstar requests from ChangeStarStatus.
        /// </summary>
        private readonly RevealManager _revealManager;
        private readonly RootTreeNode _root;
        /// <summary>
        /// Columns currently presented, in column order. ColumnNames and SpecializedDataValues are
        /// rebuilt from it by index in SetVariablesToPresentInternal.
        /// </summary>
        private readonly ObservableRangeCollection<IDataValue> _itemsBeingCompared;
        /// <summary>
        /// Read-only view over the same collection, exposed as ItemsBeingCompared, so callers see
        /// changes but cannot edit the list directly.
        /// </summary>
        private readonly ReadOnlyObservableCollection<IDataValue> _itemsBeingComparedReadOnly;
        private readonly FastObjectFetcher _fastObjectFetcher;
        /// <summary>
        /// Expansion state is kept as identifiers rather than node references; ReloadTree does not
        /// clear it, so expanded paths stay open after the data reloads.
        /// </summary>
        private readonly List<NodeUniqueIdentifier> _expandedNodes = new List<NodeUniqueIdentifier>();
        /// <summary>
        /// Null until SetVariablesToPresentInternal runs for the first time.
        /// </summary>
        private List<string> _columnNames;
        private List<SpecializedDataValue> _specializedDataValues;
        private ICollection<TreeNode>      _selectedTreeNodes;
        private bool _isInSearchMode;
        private bool _isInConditionalSearchMode;

        /// <summary>
        /// Values as they were before serialization mode replaced them; SetVariablesBeingPresented
        /// re-fetches from these and LeaveSerializationMode restores them.
        /// </summary>
        private List<IDataValue> _originalValues = new List<IDataValue>();
        /// <summary>
        /// Starts at the SearchDepth setting, is set to 3 by EnterCompareMode and to the caller's
        /// value by EnterSerializationMode.
        /// </summary>
        private int              _serializationDepth;
        private readonly IEnumerable<IStarsChangedObserver> _starsChangedObservers;
        private readonly SideEffectAnalyzer                 _sideEffectAnalyzer;

        private ISearchOrchestrator _searchOrchestrator;
        private int                 _searchIndex;
        private int                 _totalSearchResults;
        /// <summary>
        /// Set by RaiseShouldBeSelected; LeaveSerializationMode uses it to reselect the equivalent
        /// node after the values are swapped back.
        /// </summary>
        private WatchTreeNode       _lastSelectedNode;
        /// <summary>
        /// The node currently flagged IsSelectedSearchMatch, so SelectNodeAsSearchMatch can clear
        /// the flag before it moves to another node.
        /// </summary>
        private WatchTreeNode       _lastSelectedSearchMatch;

        /// <summary>
        /// Initialized with an empty handler, so RaiseCollectionFilteringChanged can invoke it
        /// without a null check.
        /// </summary>
        public event EventHandler CollectionFilteringChanged = (a, b) => { };


        //---------------------------------------------
        //  Ctor

        private const string OZ_LAMBDA_IDENTIFIER = "__obj";

        // Called by MEF. Don't remove.
        [ImportingConstructor()]
        internal WatchTree(RevealManager revealManager, [ImportMany] IEnumerable<IStarsChangedObserver> starsChangedObservers, IGlyphProvider debuggerGlyphsService,
                            PinnedVisualizationController pinnedVisualizationController, SideEffectAnalyzer sideEffectAnalyzer, AddToTracepointCurrentlyEditedBreakpointCommand addToTracepointCommand,
                            AddToCurrentlyEditedConditionalBreakpointCommand addToCurrentlyEditedConditionalBreakpointCommand, SetterBreakpointCompositeContextCommand setterBreakpointCompositeContextCommand,
                            BreakpointsMenuFactory breakpointsMenuFactory, SetterTracepointCompositeContextCommand setterTracepointCompositeContextCommand,
                            TracepointsMenuFactory tracepointsMenuFactory, PinOrUnpinWatchCommand pinOrUnpinCommand, OpenCompareWindowCommand openCompareWindowCommand, ShowExceptionTrailContextCommand showExceptionTrailContextCommand,
                            GoToTypeContextCommand goToTypeCommand, WatchControlMenuFactory watchControlMenuFactory, ForeseeMenuFactory foreseeMenuFactory, IThemingManager themingManager,
                            SelectForComparisonCommand selectForComparisonCommand, CompareWithCommand compareWithCommand, ComparisonOrchestrator comparisonOrchestrator, DebugController debugController,
                            ISearchOrchestrator searchOrchestrator)
        {
            // If any step throws, the error is logged without UI and construction returns
            // normally, so fields assigned after the failing step stay unset.
            try
            {
                // The null-conditional passes a null position to the fetcher when
                // GetUpdatedParseData returns null.
                _fastObjectFetcher = new FastObjectFetcher(debugController.GetUpdatedParseData()?.SemanticPosition);
                _starsChangedObservers = starsChangedObservers;
                _sideEffectAnalyzer = sideEffectAnalyzer;
                _searchOrchestrator = searchOrchestrator;

                ComparisonOrchestrator = comparisonOrchestrator;

                DebuggerGlyphsService = debuggerGlyphsService;
                PinnedVisualizationController = pinnedVisualizationController;
                AddToTracepointCommand = addToTracepointCommand;
                AddToCurrentlyEditedConditionalBreakpointCommand = addToCurrentlyEditedConditionalBreakpointCommand;

                SelectForComparisonCommand = selectForComparisonCommand;
                SetterBreakpointCompositeContextCommand = setterBreakpointCompositeContextCommand;
                BreakpointsMenuFactory = breakpointsMenuFactory;
                SetterTracepointCompositeContextCommand = setterTracepointCompositeContextCommand;
                TracepointsMenuFactory = tracepointsMenuFactory;
                PinOrUnpinCommand = pinOrUnpinCommand;
                OpenDiffCompareWindowCommand = openCompareWindowCommand;
                CompareWithCommand = compareWithCommand;
                ThemingManager = themingManager;
                ShowExceptionTrailContextCommand = showExceptionTrailContextCommand;
                GoToTypeCommand = goToTypeCommand;
                WatchControlMenuFactory = watchControlMenuFactory;
                ForeseeMenuFactory = foreseeMenuFactory;
                _revealManager = revealManager;
                // Default depth for serialization fetches until a mode entry method sets another
                // one.
                _serializationDepth = ElviRioSettings.Default.SearchDepth;

                _itemsBeingCompared         = new ObservableRangeCollection<IDataValue>();
                _itemsBeingComparedReadOnly = new ReadOnlyObservableCollection<IDataValue>(_itemsBeingCompared);

                // The root is given this tree, and its values are loaded later by ReloadTree.
                _root = new RootTreeNode(this, null);

                // Every change to the presented columns raises IsCompareMode, so bindings re-read
                // it.
                _itemsBeingCompared.CollectionChanged += ItemsBeingCompared_CollectionChanged;

                // Queued on the current dispatcher, so WPF re-queries command CanExecute states
                // after construction has finished.
                Dispatcher.CurrentDispatcher.BeginInvoke(new Action(CommandManager.InvalidateRequerySuggested));

                RefreshCustomExpressionCommand = new DebuggerShared.Extension_Methods.Helpers.DebugModeCommand(RefreshCustomExpression, a => true);

                // Registers this tree with the search orchestrator passed in; that same
                // orchestrator is later reset by ChangeStarStatus.
                searchOrchestrator.SetWatchTree(this);
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <summary>
        /// Moves the single search-match highlight: the previous match loses its flag, the new node
        /// gains it and is selected without async scrolling. Passing null only clears the
        /// highlight.
        /// </summary>
        internal void SelectNodeAsSearchMatch(WatchTreeNode nodeToSelect)
        {
            if(_lastSelectedSearchMatch !=null)
                _lastSelectedSearchMatch.IsSelectedSearchMatch = false;

            if(nodeToSelect != null)
            {
                nodeToSelect.IsSelectedSearchMatch = true;
                RaiseShouldBeSelected(nodeToSelect, false);
            }

            _lastSelectedSearchMatch = nodeToSelect;
        }

        //---------------------------------------------
        //  Properties


        public IThemingManager ThemingManager { get; set; }

        public IGlyphProvider DebuggerGlyphsService { get; set; }

        public PinnedVisualizationController PinnedVisualizationController { get; set; }

        public AddToTracepointCurrentlyEditedBreakpointCommand AddToTracepointCommand { get; set; }

        public SelectForComparisonCommand SelectForComparisonCommand { get; set; }

        public AddToCurrentlyEditedConditionalBreakpointCommand AddToCurrentlyEditedConditionalBreakpointCommand { get; set; }

        public ComparisonOrchestrator ComparisonOrchestrator { get; set; }

        public SetterBreakpointCompositeContextCommand SetterBreakpointCompositeContextCommand { get; set; }

        public BreakpointsMenuFactory BreakpointsMenuFactory { get; set; }

        public SetterTracepointCompositeContextCommand SetterTracepointCompositeContextCommand { get; set; }

        public TracepointsMenuFactory TracepointsMenuFactory { get; set; }

        public PinOrUnpinWatchCommand PinOrUnpinCommand { get; set; }

        public OpenCompareWindowCommand OpenDiffCompareWindowCommand { get; set; }

        public CompareWithCommand CompareWithCommand { get; set; }

        public ShowExceptionTrailContextCommand ShowExceptionTrailContextCommand { get; set; }

        public GoToTypeContextCommand GoToTypeCommand { get; set; }

        public WatchControlMenuFactory WatchControlMenuFactory { get; set; }

        public ForeseeMenuFactory ForeseeMenuFactory { get; set; }

        /// <summary>
        /// Drives several derived flags below, such as CanShowMagicWand, IsShowingCollectionAtRoot
        /// and IsCompareMode.
        /// </summary>
        public SolvaVexContext Context { get; set; }

        public bool IsInSerializationMode { get; private set; }

        public bool RootExpressionHasSideEffects { get; private set; }

        public RelayCommand RefreshCustomExpressionCommand { get; private set; }

        public ReadOnlyObservableCollection<IDataValue> ItemsBeingCompared
        {
            get
            {
                return _itemsBeingComparedReadOnly;
            }
        }

        public RootTreeNode Root { get { return _root; } }

        /// <summary>
        /// False in the QuickExpand, DataTip, Maximized and Compare contexts, and while a
        /// conditional search is shown. The IsInConditionalSearchMode setter raises a change for
        /// it.
        /// </summary>
        public bool CanShowMagicWand
        {
            get { return Context != SolvaVexContext.QuickExpand && Context != SolvaVexContext.DataTip && Context != SolvaVexContext.Maximized && Context != SolvaVexContext.Compare && !IsInConditionalSearchMode; }
        }

        /// <summary>
        /// True only in the QuickExpand and Maximized contexts.
        /// </summary>
        public bool IsShowingCollectionAtRoot { get { return Context == SolvaVexContext.QuickExpand || Context == SolvaVexContext.Maximized; } }

        [UsedImplicitly]
        public bool IsCompareMode
        {
            get { return Context == SolvaVexContext.Compare; }
        }

        public MemberReferenceObjectPath MemberToEmphasize { get; set; }

        /// <summary>
        /// Setting IsInSearchMode switches conditional search mode off through the setter, and the
        /// old boolean results are dropped.
        /// </summary>
        internal void EnterSearchMode()
        {
            IsInSearchMode = true;
            ConditionalSearchResult = null;
        }

        /// <summary>
        /// Does nothing outside conditional search. The order is: drop the results, remove the
        /// boolean column (this re-presents the columns and reloads the tree), expand the root
        /// again, then clear the flag.
        /// </summary>
        internal void LeaveConditionalSearchModeIfInIt()
        {
            if(IsInConditionalSearchMode)
            {
                ConditionalSearchResult = null;
                RemoveBooleanRedXGreenVConditionalSearchColumn();
                Root.Expand();
                IsInConditionalSearchMode = false;
            }
        }

        /// <summary>
        /// Text search and conditional search exclude each other. Turning one on sets the other to
        /// false. Setting false never touches the other flag, so the two setters do not recurse
        /// into each other.
        /// </summary>
        public bool IsInSearchMode
        {
            get { return _isInSearchMode; }
            set
            {
                _isInSearchMode = value;
                RaisePropertyChanged(GetString.Of(() => IsInSearchMode));

                if(_isInSearchMode)
                {
                    IsInConditionalSearchMode = false;
                }
            }
        }

        public bool IsInConditionalSearchMode
        {
            get { return _isInConditionalSearchMode; }
            set
            {
                _isInConditionalSearchMode = value;
                RaisePropertyChanged(GetString.Of(() => IsInConditionalSearchMode));
                RaisePropertyChanged(GetString.Of(() => CanShowMagicWand));

                if(_isInConditionalSearchMode)
                {
                    IsInSearchMode = false;
                }
            }
        }

        public IList<bool> _conditionalSearchResult;

        /// <summary>
        /// One bool per element of the first collection, in element order, as produced by
        /// DoConditionalSearch; UpdateSearchMatchesForConditionalSearch maps entry i to root child
        /// i.
        /// </summary>
        public IList<bool> ConditionalSearchResult
        {
            get { return _conditionalSearchResult; }
            set { Set(ref _conditionalSearchResult, value); }
        }

        /// <summary>
        /// Derived from the expansion list, and raised by SetIsExpanded whenever the root's
        /// expansion changes.
        /// </summary>
        public bool IsRootNodeCollapsed
        {
            get { return !GetIsExpanded(Root); }
            set { } // needed for binding at design time
        }

        /// <summary>
        /// Empty until SetSelectedNodes has been called. Otherwise the control's selected nodes are
        /// sorted by row Index and mapped to their WatchTreeNode Tag.
        /// </summary>
        public IEnumerable<WatchTreeNode> SelectedTreeNodes
        {
            get
            {
                // ReSharper disable once ConvertIfStatementToReturnStatement
                if(_selectedTreeNodes == null)
                    // ReSharper disable once RedundantCast
                    return Enumerable.Empty<WatchTreeNode>();

                return _selectedTreeNodes.OrderBy(treeNode => treeNode.Index).Select(treeNode => (WatchTreeNode) treeNode.Tag);
            }
        }

        public List<string> ColumnNames
        {
            get { return _columnNames; }
        }

        public List<SpecializedDataValue> SpecializedDataValues
        {
            get { return _specializedDataValues; }
        }

        /// <summary>
        /// The setter copies the given identifiers into the existing list, so later changes to the
        /// source collection do not affect this tree.
        /// </summary>
        internal IEnumerable<NodeUniqueIdentifier> ExpandedNodes
        {
            get { return _expandedNodes; }
            set
            {
                _expandedNodes.Clear();
                foreach (NodeUniqueIdentifier node in value)
                {
                    _expandedNodes.Add(node);
                }
            }
        }

        public FastObjectFetcher ObjectFetcher
        {
            get { return _fastObjectFetcher; }
        }

        public int TotalSearchResults
        {
            get
            {
                return _totalSearchResults;
            }
            set
            {
                _totalSearchResults = value;
                RaisePropertyChanged("TotalSearchResults");
            }
        }

        public ISearchOrchestrator SearchOrchestrator
        {
            get
            {
                return _searchOrchestrator;
            }
            set
            {
                _searchOrchestrator = value;
                RaisePropertyChanged("SearchOrchestrator");
            }
        }

        public bool IsInExpandingOperation { get; set; }

        // ITreeModel methods

        public IEnumerable GetChildren(object parent)
        {
            // Parent is always null by docs at http://www.codeproject.com/Articles/31311/An-advanced-TreeView-for-NET
            if (parent == null)
                return new[] { Root };

            // Any non-null parent is expected to be a WatchTreeNode; other objects fail the cast.
            return ((WatchTreeNode)parent).Children;
        }

        public bool HasChildren(object parent)
        {
            return ((WatchTreeNode) parent).HasChildren;
        }

        /// <summary>
        /// Linear scan using Matches against each stored identifier, so a node recreated by a
        /// reload still counts as expanded when its identifier matches.
        /// </summary>
        public bool GetIsExpanded(object nodeObj)
        {
            var node = (WatchTreeNode) nodeObj;
            for (var i = 0; i < _expandedNodes.Count; i++)
            {
                if(_expandedNodes[i].Matches(node))
                    return true;
            }
            
            return false;
        }

        /// <summary>
        /// Expanding adds an identifier without checking for an existing one, while collapsing
        /// removes every equal identifier, so duplicates left by repeated expansion disappear
        /// together.
        /// </summary>
        public void SetIsExpanded(object node, bool value)
        {
            var    watchTreeNode        = (WatchTreeNode) node;
            var uniqueIdentifier = NodeUniqueIdentifier.Create(watchTreeNode);

            if (value)
            {
                _expandedNodes.Add(uniqueIdentifier);
                RaiseShouldBeExpanded(watchTreeNode);
            }
            else
            {
                _expandedNodes.RemoveAll(u => u.Equals(uniqueIdentifier));
                RaiseShouldBeCollapsed(watchTreeNode);
            }

            // Only the root's expansion affects IsRootNodeCollapsed, so only then is its change
            // raised.
            if(node is RootTreeNode)
                RaisePropertyChanged(GetString.Of(() => IsRootNodeCollapsed));
        }

        public void SetSelectedNodes(ICollection<TreeNode> selectedTreeNodes)
        {
            _selectedTreeNodes = selectedTreeNodes;
        }

        public void RaiseShouldBeCollapsed(WatchTreeNode node)
        {
            NodeCollapsed?.Invoke(this, new NodeEventArgs(node));
        }

        /// <summary>
        /// With zero or one item there is nothing to batch, so nothing is loaded ahead. Otherwise
        /// the items are grouped by parent and each parent loads its indexed members in one call.
        /// </summary>
        public void PrepareToBePresented(List<object> items)
        {
            if (items.Count <= 1)
                return;

            CallParentBatchLoadDataMembers(FindParetnToChildrenIndexRelationship(items));
        }

        /// <summary>
        /// Only ExpressionTreeNode items are considered. A parent gets an entry even when none of
        /// its children are index-accessed; such empty sets are skipped by
        /// CallParentBatchLoadDataMembers.
        /// </summary>
        private static Dictionary<WatchTreeNode, HashSet<int>> FindParetnToChildrenIndexRelationship(List<object> items)
        {
            var parentToChildrenDic = new Dictionary<WatchTreeNode, HashSet<int>>();
            foreach (var child in items.OfType<ExpressionTreeNode>())
            {
                HashSet<int> childrenIndexesList;
                if (!parentToChildrenDic.TryGetValue(child.Parent, out childrenIndexesList))
                {
                    childrenIndexesList = new HashSet<int>();
                    parentToChildrenDic.Add(child.Parent, childrenIndexesList);
                }

                // Only children reached through an IndexedAccessObjectPath contribute an index;
                // duplicates collapse in the HashSet.
                int? memberIndex = (child.PathToObject as IndexedAccessObjectPath)?.MemberIndex;
                if (memberIndex != null)
                {
                    childrenIndexesList.Add(memberIndex.Value);
                }
            }
            return parentToChildrenDic;
        }

        /// <summary>
        /// For each parent the range starts at the smallest collected index and has the count of
        /// distinct indexes as its length. Example: children at indexes 5, 6 and 7 give startIndex
        /// 5 and length 3.
        /// </summary>
        private static void CallParentBatchLoadDataMembers(Dictionary<WatchTreeNode, HashSet<int>> parentToChildrenDic)
        {
            foreach (var keyValuePair in parentToChildrenDic)
            {
                int startIndex;
                int length = keyValuePair.Value.Count;
                if (length == 0)
                    continue;

                startIndex = keyValuePair.Value.Min();
                
                // Only values that are DebugValue instances among the parent's shown values are
                // asked to batch load; other kinds are ignored.
                keyValuePair.Key.GetValuesShownInNode().OfType<DebugValue>().ForEach(dv =>
                                        {
                                            dv.BatchLoadDataMembers(startIndex, length);
                                        });
            }
        }

        #region Events

        public event EventHandler ClearSelection;

        public event EventHandler<NodeEventArgs> NodeSelected;

        public event EventHandler<FilterEventArgs> FilterChanged;

        public event EventHandler<NodeEventArgs> NodeExpanded;

        public event EventHandler<NodeEventArgs> NodeCollapsed;

        public event EventHandler<NodeEventArgs> NodeHasChildrenChanged;

        #endregion Events

        private static bool ExpressionHasSideEffects(SideEffectAnalyzer sideEffectAnalyzer,IDataValue value)
        {
            return false;
        }

        /// <summary>
        /// The parameter must be a RefreshButtonDataValue. Its value is fetched again with the flag
        /// set to true, then the buttons of all loaded nodes are refreshed without forcing loads.
        /// </summary>
        private void RefreshCustomExpression(object obj)
        {
            ((RefreshButtonDataValue)obj).GetValue(true);
            UpdateCustomExpressionButtons(false);
        }

        private void ItemsBeingCompared_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(GetString.Of(() => IsCompareMode));
        }

        /// <summary>
        /// Convenience overload that presents a single value as the only column.
        /// </summary>
        internal bool SetVariablesBeingPresented(IDataValue variableToCompare)
        {
            return SetVariablesBeingPresented(new List<IDataValue>{variableToCompare});
        }

        /// <summary>
        /// Fetches the object graph of one value through serialization at depth 2 and returns
        /// whatever list the fetcher writes to its out parameter; the fetcher's own return value is
        /// not checked.
        /// </summary>
        public List<IDataValue> LoadChildrenLazy(IDataValue variableToCompare)
        {
            List<IDataValue> values;
            _fastObjectFetcher.FetchObjectGraphViaSerialization(new List<IDataValue> { variableToCompare }, 2, out values);
            return values;
        }

        /// <summary>
        /// Returns true only when serialized values were presented. In compare mode this may first
        /// enter serialization mode. When serialization mode is on and the fetch succeeds, the tree
        /// shows values fetched from _originalValues rather than the list passed in. In every other
        /// case the given list is shown as is.
        /// </summary>
        internal bool SetVariablesBeingPresented(List<IDataValue> variableToCompare,LuceneIndexer indexer=null, bool serializeOnlyFeildsAndProps = false)
        {
            if (IsCompareMode)
                EnterCompareMode(variableToCompare);

            List<IDataValue> tempCollectionToCompare;
            if(IsInSerializationMode && _fastObjectFetcher.FetchObjectGraphViaSerialization(_originalValues, _serializationDepth, out tempCollectionToCompare, indexer, serializeOnlyFeildsAndProps))
            {
                // Serialized values may carry different display names. Any original name found
                // among the specialized column names is put back on the value at the same index so
                // the column keeps its role.
                for (var i = 0; i < tempCollectionToCompare.Count; i++)
                {
                    var originalDisplayName = _originalValues[i].DisplayName;
                    if (SpecializedColumnsNames.AllSpecializedNames.Contains(originalDisplayName))
                        tempCollectionToCompare[i] = tempCollectionToCompare[i].ChangeDisplayName(originalDisplayName);
                }

                SetVariablesToPresentInternal(tempCollectionToCompare);
                return true;
            }
            
            SetVariablesToPresentInternal(variableToCompare);

            return false;
        }

        /// <summary>
        /// Evaluates the predicate once per element of the first column. The boolean result is
        /// added as an extra column, and the root's children are marked as matching or not. Errors
        /// come back as a failed result instead of changing the tree.
        /// </summary>
        internal ConditionSearchResult DoConditionalSearch(string predicate)
        {
            var itemsBeingCompared = ItemsBeingCompared;
            if(itemsBeingCompared == null || itemsBeingCompared.Count == 0)
                return new ConditionSearchResult(false,  "Error: No items in collection.");

            var expression = CreateExpressionToGetConditionalFiltering(predicate);
            // Evaluated through the debugger with the shared debugger timeout; failures come back
            // as data values and are inspected next.
            var res = new VsSDKExpressionEvaluator().EvaluateExpression(expression, timeoutMillisec: Consts.DEBUGGER_TIMEOUT_MILISEC);

            ConditionSearchResult result;
            if(CheckErrorsInConditionalSearchEvaluation(res, out result))
                return result;

            IsInConditionalSearchMode = true;
            // Each data member of the result is one element's predicate value, cast to bool in
            // element order.
            ConditionalSearchResult = res.DataMembers.Select(dm => (bool) dm.PrimitiveValue).ToList();
            // A blank header and the BooleanRedGreen specialization make the column show per-row
            // booleans.
            res = res.ChangeDisplayName(" ");
            res = res.ChangeSpecializedDataValue(SpecializedDataValue.BooleanRedGreen);
            // A previous condition column is recognized by the lambda identifier in its
            // InternalName. It is replaced by the new result, so repeated searches never stack
            // several boolean columns.
            var existingBoolCollection = ItemsBeingCompared.FirstOrDefault(col => col.InternalName.Contains(OZ_LAMBDA_IDENTIFIER));
            if(existingBoolCollection == null)
                SetVariablesToPresentInternal(ItemsBeingCompared.Concat(new[] {res}).ToList());
            else
            {
                var list = new List<IDataValue>(ItemsBeingCompared);
                list.Remove(existingBoolCollection);
                list.Add(res);
                SetVariablesToPresentInternal(list);
            }
            
            // The root is expanded before match flags are set, because
            // UpdateSearchMatchesForConditionalSearch indexes into Root.Children.
            Root.Expand();
            UpdateSearchMatchesForConditionalSearch();

            return new ConditionSearchResult(true, new RichText[0]);
        }

        /// <summary>
        /// Returns true and fills result when the evaluation cannot be used. This covers an
        /// InvalidDataValue, an exception object in place of the array, and any non-bool element
        /// type. An empty result has no first member and passes as valid.
        /// </summary>
        private bool CheckErrorsInConditionalSearchEvaluation(IDataValue res, out ConditionSearchResult result)
        {
            result = null;

            if(res is InvalidDataValue)
            {
                result = new ConditionSearchResult(false,
                                                                          new RichText(new[]
                                                                          {
                                                                              new RichTextFragment(res.ToString())
                                                                              {
                                                                                  TextWrapping = TextWrapping.Wrap
                                                                              }
                                                                          }));
                return true;
            }

            var firstDataMember = res.DataMembers.FirstOrDefault();
            if(firstDataMember != null && !firstDataMember.GetDeclaredType().Is(typeof(bool)))
            {
                // When the element type is not bool and the debugger type name contains Exception,
                // the message shows the exception's type in bold red and its Message member; any
                // other type gets the usage hint instead.
                if(((DebugValue)res).DebuggerTypeString.Contains("Exception"))
                {
                    var classname = res.ConcreteTypeReference;
                    var message = res.GetMemberForComparison("Message").ToString();
                    var part1 = new RichText(new[]
                    {
                        new RichTextFragment("The condition threw an exception for at least one member in the collection:") { TextWrapping = TextWrapping.Wrap },
                    });
                    var part2 = new RichText(new[]{
                        new RichTextFragment(classname, Brushes.Red, FontWeights.Bold),
                        new RichTextFragment(" " + message)
                    });
                    result = new ConditionSearchResult(false, new[] { part1, part2 });
                    return true;
                }
                else
                {
                    result = new ConditionSearchResult(false,
                                                                              new RichText(new[]
                                                                              {
                                                                                  new RichTextFragment(
                                                                                      "Please write a correct Predicate statement that returns bool. For example: [obj].ToString() == \"MyObject\"")
                                                                                  {
                                                                                      TextWrapping = TextWrapping.Wrap
                                                                                  }
                                                                              }));
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// The root itself is always marked as a match, so that filtering keeps it visible. Child i
        /// takes result i, which assumes the root's children follow the evaluated collection's
        /// element order.
        /// </summary>
        private void UpdateSearchMatchesForConditionalSearch()
        {
            Root.IsSearchMatch = true;

            var children = Root.Children;
            for(int i = 0; i < ConditionalSearchResult.Count; i++)
            {
                children[i].IsSearchMatch = ConditionalSearchResult[i];
            }
        }

        /// <summary>
        /// Every "[obj]" in the predicate becomes the lambda parameter. Example: predicate
        /// "[obj].Id &gt; 3" on a column with InternalName "items" and ConcreteTypeReference
        /// "List&lt;Foo&gt;" becomes
        /// global::System.Linq.Enumerable.ToArray(global::System.Linq.Enumerable.Select((List&lt;Foo&gt;)items,
        /// (__obj) =&gt; __obj.Id &gt; 3)).
        /// </summary>
        private string CreateExpressionToGetConditionalFiltering(string text)
        {
            //Filter one collection
            var firstCollection = ItemsBeingCompared.First();
            text = text.Replace("[obj]", OZ_LAMBDA_IDENTIFIER);
            var currentlyPresentedVariable = firstCollection.InternalName;
            var concreteTypeReference = firstCollection.ConcreteTypeReference;

            return string.Format("global::System.Linq.Enumerable.ToArray(global::System.Linq.Enumerable.Select(({0}){1}, ({2}) => {3}))",
                                 concreteTypeReference, currentlyPresentedVariable, OZ_LAMBDA_IDENTIFIER, text);
        }

        /// <summary>
        /// Nothing happens when no column's InternalName contains the lambda identifier. Otherwise
        /// the remaining columns are presented again through SetVariablesBeingPresented.
        /// </summary>
        internal void RemoveBooleanRedXGreenVConditionalSearchColumn()
        {
            var existingBoolCollection = ItemsBeingCompared.FirstOrDefault(col => col.InternalName.Contains(OZ_LAMBDA_IDENTIFIER));
            if(existingBoolCollection != null)
            {
                var list = new List<IDataValue>(ItemsBeingCompared);
                list.Remove(existingBoolCollection);
                SetVariablesBeingPresented(list);
            }
        }

        /// <summary>
        /// Replaces all columns and rebuilds the column name and specialization lists by index, so
        /// all three stay aligned, before reloading the tree.
        /// </summary>
        private void SetVariablesToPresentInternal(List<IDataValue> variableToCompare)
        {
            _itemsBeingCompared.Clear();
            _itemsBeingCompared.AddRange(variableToCompare);
            _columnNames = _itemsBeingCompared.Select(i => i.DisplayName).ToList();
            _specializedDataValues = _itemsBeingCompared.Select(i=> i.SpecializedDataValue).ToList();

            RootExpressionHasSideEffects = _itemsBeingCompared.Any(i => ExpressionHasSideEffects(_sideEffectAnalyzer, i));

            ReloadTree(); 
        }

        /// <summary>
        /// The steps run in order: drop loaded data, load one value per column, refresh column
        /// texts, clear the filter, then tell the view that the root's children changed so it
        /// rebuilds rows.
        /// </summary>
        public void ReloadTree()
        {
            Root.ClearData();
            Root.LoadValueForEachColumn();
            Root.UpdateColumnsText();
            Root.ClearFilter();
            RaiseHasChildrenChanged(Root);
        }

        /// <summary>
        /// Each column is re-evaluated and presented again; expansion is kept unless the caller
        /// passes false.
        /// </summary>
        public void ReevaluateVariablesAndReload(bool preserveExpandedNodes = true)
        {
            if (!preserveExpandedNodes)
                _expandedNodes.Clear();
            var newValues = _itemsBeingCompared.Select(RevaluateVariable).ToList();
            SetVariablesBeingPresented(newValues);
        }

        /// <summary>
        /// DebugValue and PlaceHolderValue are evaluated again by InternalName and InvalidDataValue
        /// by DisplayName, with side effects allowed. Any other kind of value is returned
        /// unchanged.
        /// </summary>
        public static IDataValue RevaluateVariable(IDataValue variable)
        {
            var evaluator = VisualStudioServices.DteDebugger;
            var debugValue = variable as DebugValue;
            if (debugValue != null)
                return evaluator.EvaluateWithSideEffects(debugValue.InternalName);

            var invalidDataValue = variable as InvalidDataValue;
            if (invalidDataValue != null)
                return evaluator.EvaluateWithSideEffects(invalidDataValue.DisplayName);

            var placeHolderValue = variable as PlaceHolderValue;
            if(placeHolderValue != null)
                return evaluator.EvaluateWithSideEffects(placeHolderValue.InternalName);

            return variable;
        }
        
        /// <summary>
        /// Records the change with the reveal manager, updates the loaded nodes, then resets any
        /// search in progress.
        /// </summary>
        public void ChangeStarStatus(ObjectPath expression, bool newStarStatus, WatchTree originatingTree)
        {
            _revealManager.StarOrUnstarExpression(expression, newStarStatus, originatingTree);
            UpdateToReflectStarsChanged(expression, newStarStatus);
            SearchOrchestrator.ResetSearchIfInProgress();
        }

        /// <summary>
        /// Only nodes already loaded are visited; nodes created later are not updated by this call.
        /// </summary>
        public void UpdateToReflectStarsChanged(ObjectPath exp, bool newStatus)
        {
            _root.ForEachLoadedNode(treeNode =>
            {
                WatchTreeNode.OnNodeWasStarredOrUnstarred(exp, treeNode, newStatus);
            });
        }

        public void RaiseCollectionFilteringChanged()
        {
            CollectionFilteringChanged(this, EventArgs.Empty);
        }

        public void RaiseClearSelection()
        {
            if (ClearSelection != null)
                ClearSelection(this, EventArgs.Empty);
        }  

        /// <summary>
        /// Remembers the node for LeaveSerializationMode before raising NodeSelected.
        /// </summary>
        public void RaiseShouldBeSelected(WatchTreeNode watchTreeNode, bool scrollAsync)
        {
            _lastSelectedNode = watchTreeNode;
            NodeSelected?.Invoke(this, new NodeEventArgs(watchTreeNode, false));
        }

        /// <summary>
        /// Without a predicate, the default keeps null entries and any row whose WatchTreeNode tag
        /// matches the collection filter.
        /// </summary>
        public void RaiseFilterChanged(Predicate<object> predicate = null)
        {
            var filter = predicate ?? 
                         (node => node==null||((WatchTreeNode) ((TreeNode) node).Tag).MatchesCollectionFilter);
            FilterChanged?.Invoke(this, new FilterEventArgs(filter));
        }

        public void SelectNode(WatchTreeNode watchTreeNode)
        {
        }

        public void RaiseShouldBeExpanded(WatchTreeNode watchTreeNode)
        {
            NodeExpanded?.Invoke(this, new NodeEventArgs(watchTreeNode));
        }

        public void RaiseHasChildrenChanged(WatchTreeNode watchTreeNode)
        {
            NodeHasChildrenChanged?.Invoke(this, new NodeEventArgs(watchTreeNode));
        }


        /// <summary>
        /// Clears the side-effect flag and force-loads the custom expression buttons on every
        /// loaded node.
        /// </summary>
        public void ExposeAllCustomExpressionsValues()
        {
            RootExpressionHasSideEffects = false;

            UpdateCustomExpressionButtons(true);
        }

        public void UpdateCustomExpressionButtons(bool forceLoad)
        {
            _root.ForEachLoadedNode(node=>node.UpdateAllLoadCustomExpressionButtons(forceLoad));
        }

        /// <summary>
        /// Switches to serialization mode at depth 3 only when it is not already on and the current
        /// process supports serialization. The list becomes the originals that
        /// SetVariablesBeingPresented fetches from.
        /// </summary>
        private void EnterCompareMode(List<IDataValue> variableToCompare)
        {
            if (IsInSerializationMode || !_fastObjectFetcher.CanSerializeFromCurrentProcess())
                return;

            IsInSerializationMode = true;
            _serializationDepth = 3;
            _originalValues = variableToCompare;
        }

        /// <summary>
        /// Returns true without changing mode when serialization is unsupported or the root
        /// represents a type. Originals are captured only on first entry, so later calls with
        /// another depth re-fetch from the same starting values. The fetcher cache is cleared
        /// before the fetch, and the return tells whether serialized values were presented.
        /// </summary>
        public bool EnterSerializationMode(int serializationDepth, LuceneIndexer indexer, bool serializeOnlyFeildsAndProps)
        {
            if (!_fastObjectFetcher.CanSerializeFromCurrentProcess() || Root.NodeRepresentsType)
                return true;

            if(!IsInSerializationMode)
                _originalValues = ItemsBeingCompared.ToList();

            _serializationDepth = serializationDepth;
            IsInSerializationMode = true;
            _fastObjectFetcher.ClearCache();
            return SetVariablesBeingPresented(_originalValues, indexer, serializeOnlyFeildsAndProps);
        }

        /// <summary>
        /// Only the first column is indexed, and only when it is a DebugValue; the same unsupported
        /// cases as in EnterSerializationMode return early.
        /// </summary>
        public void FillIndexes(LuceneIndexer indexer, int timeout, bool serializeOnlyFeildsAndProps)
        {
            if (!_fastObjectFetcher.CanSerializeFromCurrentProcess() || Root.NodeRepresentsType)
                return;

            var firstDataValue = ItemsBeingCompared.FirstOrDefault() as DebugValue;
            if (firstDataValue != null)
                _fastObjectFetcher.IndexObjectFeildsAndAutoProps(firstDataValue, indexer, timeout, serializeOnlyFeildsAndProps);
        }

        /// <summary>
        /// Ignored in compare mode. Otherwise the original values come back and the last selected
        /// node is found again by its display texts.
        /// </summary>
        public void LeaveSerializationMode()
        {
            if (IsCompareMode)
                return;
            
            IsInSerializationMode = false;
            SetVariablesBeingPresented(_originalValues);

            if(_lastSelectedNode != null)
            {
                // The path is built bottom up: index 0 is the selected node's text and the last
                // entry is the root's.
                var nodeHierarchy = new List<string>{_lastSelectedNode.NodeDisplayText};
                WatchTreeNode lastNodeParent = _lastSelectedNode.Parent;
                while (lastNodeParent != null)
                {
                    nodeHierarchy.Add(lastNodeParent.NodeDisplayText);
                    lastNodeParent = lastNodeParent.Parent;
                }

                WatchTreeNode node = Root;
                // Starts at Count - 2 to skip the root's own text and walks down by matching child
                // texts. Example: path ["Name", "[0]", "root"] visits "[0]", then "Name". If a
                // level finds no match, the deepest match reached so far is selected.
                for (int i = nodeHierarchy.Count - 2; i >= 0; i--)
                {
                    foreach (ExpressionTreeNode child in node.Children)
                    {
                        if(child.NodeDisplayText == nodeHierarchy[i])
                        {
                            node = child;
                            break;
                        }
                    }
                }

                RaiseShouldBeSelected(node, false);
            }
        }
    }
}
