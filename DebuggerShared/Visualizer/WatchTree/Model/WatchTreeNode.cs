/*
 * Models one row of the watch tree: for each value being presented it holds the value reached by
 * this row's path, and it lazily builds child rows from starred paths, custom expressions and
 * members. Values, children, column diffs and the pinned state are each computed on first read and
 * cached. UpdateColumnsText and OnNodeWasStarredOrUnstarred drop those caches so they are rebuilt.
 * The tree (WatchTree) supplies the compared items, column names, compare mode and context, and
 * receives expand, filter and has-children notifications. Search and collection-filter flags live
 * on each row; the list filter reads them to decide which rows show.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aga.Controls.Tree;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Factory;
using DiffPlex;
using DiffPlex.DiffBuilder;
using DiffPlex.DiffBuilder.Model;
using Microsoft.CodeAnalysis;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    /// <summary>
    /// A node of the watch tree: for every value being presented (one column each) it holds the value reached by
    /// this node's path, and its children are the starred paths, the custom expressions and the members of those
    /// values. Children are created when first asked for.
    /// </summary>
    public abstract class WatchTreeNode : ObservableObject
    {
        /// <summary>
        /// Shared zero-length array; a zero-length _values is how the node marks values as not yet
        /// loaded.
        /// </summary>
        protected static readonly ValuePresentationData[] EmptyValuesCollection = new ValuePresentationData[0];

        protected readonly WatchTree _tree;
        protected readonly WatchTreeNode _parent;
        /// <summary>
        /// Stays empty until LoadValueForEachColumn runs; after that it holds one entry per
        /// compared item, in the tree's column order.
        /// </summary>
        protected ValuePresentationData[] _values = EmptyValuesCollection;

        /// <summary>
        /// True when the node shows the values themselves (one per column), false while it shows nothing yet.
        /// </summary>
        internal bool _showingRegularDebugValue;

        /// <summary>
        /// Per-item cache for GetValueFor; cleared only by UpdateColumnsText.
        /// </summary>
        private readonly Dictionary<IDataValue, IDataValue> _valueForComparedObject = new Dictionary<IDataValue, IDataValue>();
        /// <summary>
        /// Null means the children have not been built yet; Children builds them, and
        /// UpdateColumnsText, OnNodeWasStarredOrUnstarred reset them to null.
        /// </summary>
        private List<ExpressionTreeNode> _children;
        /// <summary>
        /// Null means not computed; LoadValueForEachColumn and UpdateColumnsText reset it so the
        /// diff follows the current values.
        /// </summary>
        private List<DiffModelMappedToColumnName> _differences;
        private bool _isSearchMatch;
        private bool _isSelectedSearchMatch;
        private bool _matchesCollectionFilter = true;
        private bool _isCollectionFilterOn;
        private string _filterTooltipText;
        private bool _isHighlighted;
        /// <summary>
        /// Null until IsPinned is first read; RefreshIsPinned resets it.
        /// </summary>
        private bool? _isPinned;

        protected WatchTreeNode(WatchTree tree, WatchTreeNode parent)
        {
            _tree = tree;
            _parent = parent;
        }

        public WatchTree Tree => _tree;

        public WatchTreeNode Parent => _parent;

        /// <summary>
        /// Counts ancestors recursively: a root is 0, its child 1, a grandchild 2.
        /// </summary>
        public int Depth => _parent == null ? 0 : _parent.Depth + 1;

        public ValuePresentationData[] Values
        {
            get
            {
                // Loads on first read, but only when the tree has items; with no items the empty
                // array is returned and loading is tried again on the next read.
                if (_values.Length == 0 && _tree.ItemsBeingCompared.Count > 0)
                {
                    LoadValueForEachColumn();
                }

                return _values;
            }
        }

        public abstract string NodeDisplayText { get; }

        public abstract string NodeEditText { get; set; }

        public abstract double Opacity { get; }

        public abstract bool NodeShouldBeInvisible { get; }

        public abstract bool IsCustomExpressionNode { get; }

        public abstract string GetUniqueIdentfier();

        protected abstract IDataValue CreateValueFor(IDataValue objectBeingCompared);

        protected virtual TreeNodeTextState GetRegularNodeTextColor() => TreeNodeTextState.Regular;

        public TreeNodeTextState TreeNodeTextState
        {
            get
            {
                // A special node keeps its own state even when its columns differ.
                if (IsSpecialNode)
                {
                    return TreeNodeTextState.SpecialNode;
                }

                return HasDifferentTextInColumns ? TreeNodeTextState.Different : GetRegularNodeTextColor();
            }
        }

        public virtual bool ShowMagicWandVisible => _tree.CanShowMagicWand && !IsSpecialNode && !NodeRepresentsType;

        public bool IsSpecialNode => DebugNodeClassifier.GetSpecialMemberType(NodeDisplayText) != SpecialNodeType.NotSpecial;

        public bool NodeRepresentsType => GetValuesShownInNode().Any(v => v.RepresentsType);

        public bool IsInCompareMode => _tree.IsCompareMode;

        public string TypeColumnText
        {
            get
            {
                var value = GetValuesShownInNode().FirstOrDefault();
                // Takes the first column's value: a DebugValue gives its debugger type string, any
                // other value its concrete type reference, and no value gives an empty string.
                return (value as DebugValue)?.DebuggerTypeString ?? value?.ConcreteTypeReference ?? string.Empty;
            }
        }

        /// <summary>
        /// The value this node shows for one of the values being presented; computed once per value.
        /// </summary>
        public IDataValue GetValueFor(IDataValue objectBeingCompared)
        {
            IDataValue value;
            // CreateValueFor runs at most once per compared item until the cache is cleared.
            if (!_valueForComparedObject.TryGetValue(objectBeingCompared, out value))
            {
                value = CreateValueFor(objectBeingCompared);
                _valueForComparedObject[objectBeingCompared] = value;
            }

            return value;
        }

        public void LoadValueForEachColumn()
        {
            // Loaded values are kept; UpdateColumnsText empties _values first when a reload is
            // needed.
            if (_values.Length != 0)
            {
                return;
            }

            var items = _tree.ItemsBeingCompared;
            var columnNames = _tree.ColumnNames;
            var specializedDataValues = _tree.SpecializedDataValues;
            // Column i pairs item i with ColumnNames[i] and SpecializedDataValues[i], so both
            // lists must be at least as long as ItemsBeingCompared.
            _values = items.Select((item, i) => new ValuePresentationData(this, GetValueFor(item), columnNames[i], specializedDataValues[i])).ToArray();
            _showingRegularDebugValue = _values.Length > 0;
            // Forces the diff to be rebuilt from the new values.
            _differences = null;
        }

        public IEnumerable<IDataValue> GetValuesShownInNode() => Values.Select(v => v.ObjectValue);

        public NameValuePair[] GetValuesToShowInColumn(string columnName)
        {
            // Falls back to the first column when no column has that name; with no columns at all
            // an empty array is returned.
            var value = Values.FirstOrDefault(v => v.ColumnName == columnName) ?? Values.FirstOrDefault();
            if (value == null)
            {
                return new NameValuePair[0];
            }

            return StarredValuesObtainer.GetValuesToPresent(value.ObjectValue, true, columnName, _tree.RootExpressionHasSideEffects, _tree.MemberToEmphasize);
        }

        /// <summary>
        /// One pretty-printed value per column, tab-separated, e.g. "1\t2" for two columns.
        /// </summary>
        public string GetValueString() => string.Join("\t", GetValuesShownInNode().Select(v => v.PrettyPrint(true)));

        public ITypeSymbol GetValuesCommonBaseClass() => CommonAncestry.GetCommonBaseClass(GetValuesShownInNode().Select(v => v.GetDeterminingType()));

        public WatchContextData GetContextData() => new WatchContextData(_tree.Context, this);

        /// <summary>The context the row's buttons hand to the tree's watch commands.</summary>
        public WatchContextData ContextData => GetContextData();

        /// <summary>
        /// The children: first the starred paths of this node's type, then its custom expressions, then one node per
        /// member (by position) of the value with the most members.
        /// </summary>
        public List<ExpressionTreeNode> Children => _children ?? (_children = CreateChildren());

        public bool HasChildren => GetValuesShownInNode().Any(v => v.HasDataMembers || v.HasLazyLoadMembers);

        private List<ExpressionTreeNode> CreateChildren()
        {
            var children = new List<ExpressionTreeNode>();
            // Reading values goes through Values, so this also triggers loading.
            var values = GetValuesShownInNode().ToList();
            if (values.Count == 0)
            {
                // Without values there is nothing to expand; also guards the First() call below.
                return children;
            }

            var type = GetValuesCommonBaseClass();
            // Starred paths are gathered from every column's value and de-duplicated, so a path
            // starred in two columns yields one child.
            var starredPaths = values.SelectMany(v => StarredValuesObtainer.GetValuesToPresent(v, true, string.Empty, true))
                                     .Where(pair => pair.Path != null)
                                     .Select(pair => pair.Path)
                                     .Distinct()
                                     .ToList();
            // Starred children come first; GetStarredNodesCount counts them with TakeWhile and
            // relies on this order.
            children.AddRange(starredPaths.Select(path => new ExpressionTreeNode(_tree, this, path, true)));

            // A custom expression that is also starred is skipped here, so it appears once, as the
            // starred child.
            children.AddRange(CustomExpressionFinder.GetCustomExpressions(type)
                                                    .Where(path => !starredPaths.Contains(path))
                                                    .Select(path => new ExpressionTreeNode(_tree, this, path)));

            // Member rows follow the value with the most members: with 3 and 5 members, five rows
            // are created for indices 0 to 4.
            var widest = values.OrderByDescending(v => v.DataMembers.Count).First();
            var typeName = type?.GetFullyQualifiedMetadataName();
            for (var i = 0; i < widest.DataMembers.Count; i++)
            {
                children.Add(new ExpressionTreeNode(_tree, this, new IndexedAccessObjectPath(widest, typeName, i)));
            }

            return children;
        }

        public int GetStarredNodesCount() => Children.TakeWhile(c => c.IsStarred).Count();

        public bool HasStarredNode(string starId) => Children.Any(c => c.IsStarred && c.PathToObject.GetStarID() == starId);

        /// <summary>
        /// Runs the action on this node and on every node below it whose children were already created.
        /// </summary>
        public void ForEachLoadedNode(Action<WatchTreeNode> action)
        {
            // The action runs on this node before its children (pre-order); nodes whose children
            // were never built are not descended into.
            action(this);
            if (_children == null)
            {
                return;
            }

            // Iterates a copy, so a change to this node's children list during the walk does not
            // break the loop.
            foreach (var child in _children.ToList())
            {
                child.ForEachLoadedNode(action);
            }
        }

        public void Expand()
        {
            _tree.SetIsExpanded(this, true);
        }

        public void Collapsed()
        {
            _tree.SetIsExpanded(this, false);
        }

        /// <summary>
        /// Forgets the values and children, so they are computed again from the values being presented.
        /// </summary>
        public void UpdateColumnsText()
        {
            // Clears every cache before reloading, so values, children and diffs are all rebuilt
            // from the tree's current items.
            _valueForComparedObject.Clear();
            _values = EmptyValuesCollection;
            _children = null;
            _differences = null;
            // Reloads eagerly rather than on next read, so the notifications below see the new
            // values.
            LoadValueForEachColumn();
            RaisePropertyChanged(nameof(Values));
            RaisePropertyChanged(nameof(TreeNodeTextState));
        }

        public void UpdateAllLoadCustomExpressionButtons(bool forceLoad)
        {
            // Uses _values directly, so a node whose values were never loaded has no buttons to
            // update and is not loaded here.
            foreach (var value in _values)
            {
                value.UpdateRefreshButton(forceLoad);
            }
        }

        /// <summary>
        /// A star was set or removed on a path: nodes whose type it applies to show their values and children anew.
        /// </summary>
        public static void OnNodeWasStarredOrUnstarred(ObjectPath exp, WatchTreeNode node, bool newStatus)
        {
            // Only nodes showing a value of a type the star applies to are touched; the others
            // keep their children.
            if (!node.GetValuesShownInNode().Any(v => exp.AppliesTo(v.GetDeterminingType())))
            {
                return;
            }

            // Dropping the children lets the starred paths be rebuilt at the top on next read.
            node._children = null;
            foreach (var value in node._values)
            {
                value.InvalidateValuesToShow();
            }

            // Starring can change whether the node has children, so the tree is told to re-query.
            node._tree.RaiseHasChildrenChanged(node);
        }

        #region Compare

        /// <summary>
        /// In compare mode, the diff of each column's text against the first column's.
        /// </summary>
        public List<DiffModelMappedToColumnName> Differences => _differences ?? (_differences = CreateDifferences());

        /// <summary>
        /// True only in compare mode when at least two columns show different text, e.g. texts
        /// "1","1","2" give two distinct texts.
        /// </summary>
        public bool HasDifferentTextInColumns => IsInCompareMode && Values.Select(v => v.ObjectText).Distinct().Count() > 1;

        private List<DiffModelMappedToColumnName> CreateDifferences()
        {
            var differences = new List<DiffModelMappedToColumnName>();
            // Outside compare mode, or with fewer than two columns, the list is empty.
            if (!IsInCompareMode || Values.Length < 2)
            {
                return differences;
            }

            var builder = new SideBySideDiffBuilder(new Differ());
            var first = Values[0];
            foreach (var other in Values.Skip(1))
            {
                // Every other column is diffed against the first column.
                var model = builder.BuildDiffModel(first.ObjectText, other.ObjectText);
                if (differences.Count == 0)
                {
                    // The first column's entry is added once, from the first comparison's model
                    // and flagged true; three columns A, B, C give A (A-vs-B), B (A-vs-B) and C
                    // (A-vs-C).
                    differences.Add(new DiffModelMappedToColumnName(first.ColumnName, model, true));
                }

                differences.Add(new DiffModelMappedToColumnName(other.ColumnName, model, false));
            }

            return differences;
        }

        #endregion

        #region Search and filter

        public bool IsSearchMatch
        {
            get { return _isSearchMatch; }
            set { Set(ref _isSearchMatch, value); }
        }

        public bool IsSelectedSearchMatch
        {
            get { return _isSelectedSearchMatch; }
            set { Set(ref _isSelectedSearchMatch, value); }
        }

        public bool MatchesCollectionFilter
        {
            get { return _matchesCollectionFilter; }
            set { Set(ref _matchesCollectionFilter, value); }
        }

        public bool IsCollectionFilterOn
        {
            get { return _isCollectionFilterOn; }
            set { Set(ref _isCollectionFilterOn, value); }
        }

        public CustomExpressionObjectPath FilterExpression { get; set; }

        public string FilterTooltipText
        {
            get { return _filterTooltipText; }
            set { Set(ref _filterTooltipText, value); }
        }

        /// <summary>
        /// Shows all the children again.
        /// </summary>
        public void ClearFilter()
        {
            // Children that were never built have no filter flag to reset.
            if (_children != null)
            {
                foreach (var child in _children)
                {
                    child.MatchesCollectionFilter = true;
                }
            }

            FilterExpression = null;
            FilterTooltipText = null;
            // The tree is notified only when a filter was actually on.
            if (IsCollectionFilterOn)
            {
                IsCollectionFilterOn = false;
                _tree.RaiseCollectionFilteringChanged();
            }
        }

        /// <summary>
        /// The tree list's filter while searching: a row shows when it matches the search and its collection's filter.
        /// </summary>
        public static Predicate<object> GetWatchTreeStandardFilterMethod()
        {
            return node =>
            {
                if (node == null)
                {
                    // A null item is shown.
                    return true;
                }

                // Each item must be a TreeNode whose Tag is a WatchTreeNode; a row shows only when
                // both flags are set.
                var watchTreeNode = (WatchTreeNode)((TreeNode)node).Tag;
                return watchTreeNode.IsSearchMatch && watchTreeNode.MatchesCollectionFilter;
            };
        }

        #endregion

        public bool IsHighlighted
        {
            get { return _isHighlighted; }
            set { Set(ref _isHighlighted, value); }
        }

        /// <summary>
        /// Pinned when any column's value is pinned; computed on first read and cached until
        /// RefreshIsPinned.
        /// </summary>
        public bool IsPinned => _isPinned ?? (bool)(_isPinned = GetValuesShownInNode().Any(v => _tree.PinnedVisualizationController.IsDataValuePinned(v)));

        public void RefreshIsPinned()
        {
            _isPinned = null;
            RaisePropertyChanged(nameof(IsPinned));
        }
    }

    /// <summary>
    /// The text state a tree row reports through TreeNodeTextState.
    /// </summary>
    public enum TreeNodeTextState
    {
        Regular,
        CustomExpression,
        Different,
        SpecialNode
    }
}
