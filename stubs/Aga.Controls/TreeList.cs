// A stand-in for Aga.Controls.Tree (the tree list view), which NuGet doesn't serve: a ListView whose rows are the
// visible nodes of an ITreeModel, with expanding, filtering and a search mode; only what DebuggerShared calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Aga.Controls.Tree
{
    public interface ITreeModel
    {
        /// <summary>The children of parent; parent is null for the top level.</summary>
        IEnumerable GetChildren(object parent);

        bool HasChildren(object parent);

        bool GetIsExpanded(object node);

        void SetIsExpanded(object node, bool value);
    }

    public class NodeEventArgs : EventArgs
    {
        public NodeEventArgs(object node, bool scrollIntoView = true)
        {
            Node = node;
        }

        public object Node { get; }
    }

    public class FilterEventArgs : EventArgs
    {
        public FilterEventArgs(Predicate<object> filter)
        {
            Filter = filter;
        }

        public Predicate<object> Filter { get; }
    }

    public class TreeNode : INotifyPropertyChanged
    {
        private readonly TreeList _tree;
        private List<TreeNode> _children;

        internal TreeNode(TreeList tree, TreeNode parent, object tag)
        {
            _tree = tree;
            Parent = parent;
            Tag = tag;
        }

        public object Tag { get; }

        public TreeNode Parent { get; }

        /// <summary>The row of this node in the tree list; -1 while it isn't shown.</summary>
        public int Index => _tree.Rows.IndexOf(this);

        /// <summary>Read from the model, which the model's own code may also expand or collapse.</summary>
        public bool IsExpanded
        {
            get { return Tag != null && _tree.Model.GetIsExpanded(Tag); }
            set
            {
                if (Tag == null || IsExpanded == value)
                {
                    return;
                }

                _tree.Model.SetIsExpanded(Tag, value);
                _tree.RefreshRows();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        public IEnumerable<TreeNode> GetChildren()
        {
            return _children ?? (_children = _tree.Model.GetChildren(Tag).Cast<object>().Select(c => new TreeNode(_tree, this, c)).ToList());
        }

        /// <summary>The node of tag (this one or one below) reads its children from the model again.</summary>
        internal void ForgetChildren(object tag)
        {
            if (Equals(Tag, tag))
            {
                _children = null;
            }

            _children?.ForEach(child => child.ForgetChildren(tag));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    public class TreeRows : ObservableCollection<TreeNode>
    {
        private readonly TreeList _tree;

        internal TreeRows(TreeList tree)
        {
            _tree = tree;
        }

        /// <summary>The rows are made anew from the model (its expanded nodes) under the current filter.</summary>
        public void OnReset()
        {
            _tree.RefreshRows();
        }
    }

    public class TreeListItem : ListViewItem
    {
        public TreeNode Node => DataContext as TreeNode;

        /// <summary>Set on the row the mouse entered last.</summary>
        public bool IsLastItemToBeHoveredOver { get; set; }
    }

    public class TreeList : ListView
    {
        private ITreeModel _model;
        private TreeNode _root;
        private Predicate<object> _filter;
        private readonly HashSet<TreeNode> _unfilteredWhileSearching = new HashSet<TreeNode>();

        public TreeList()
        {
            Rows = new TreeRows(this);
            ItemsSource = Rows;
        }

        public TreeRows Rows { get; }

        public ITreeModel Model
        {
            get { return _model; }
            set
            {
                _model = value;
                _root = value == null ? null : new TreeNode(this, null, null);
                RefreshRows();
            }
        }

        /// <summary>Applied to each node's Tag while no search filter is set.</summary>
        public Predicate<object> DefaultFilter { get; set; }

        public TreeNode PendingKeyboardFocusNode { get; set; }

        public ICollection<TreeNode> SelectedNodes => SelectedItems.Cast<TreeNode>().ToList();

        public event EventHandler SearchStarted;

        protected override DependencyObject GetContainerForItemOverride() => new TreeListItem();

        protected override bool IsItemItsOwnContainerOverride(object item) => item is TreeListItem;

        public void ClearSelection()
        {
            SelectedItems.Clear();
        }

        public void ExpandRootNodes()
        {
            if (_root == null)
            {
                return;
            }

            foreach (var node in _root.GetChildren())
            {
                node.IsExpanded = true;
            }
        }

        /// <summary>Shows only the nodes the filter (given the TreeNode) accepts, with their ancestors.</summary>
        public void ChangeFilter(Predicate<object> filter)
        {
            _filter = filter;
            _unfilteredWhileSearching.Clear();
            SearchStarted?.Invoke(this, EventArgs.Empty);
            RefreshRows();
        }

        /// <summary>While searching, shows all the children of this node (or hides them again).</summary>
        public void ToggleUnfilterWhileSearching(TreeNode node)
        {
            if (!_unfilteredWhileSearching.Remove(node))
            {
                _unfilteredWhileSearching.Add(node);
            }

            RefreshRows();
        }

        /// <summary>The model's children of tag changed: they are read again.</summary>
        public void ReloadChildren(object tag)
        {
            _root?.ForgetChildren(tag);
            RefreshRows();
        }

        public void CancelSearchAndShowEverything()
        {
            _filter = null;
            _unfilteredWhileSearching.Clear();
            RefreshRows();
        }

        internal void RefreshRows()
        {
            Rows.Clear();
            if (_root == null)
            {
                return;
            }

            foreach (var node in _root.GetChildren())
            {
                AddVisible(node, false);
            }
        }

        private bool AddVisible(TreeNode node, bool unfiltered)
        {
            var position = Rows.Count;
            var shown = unfiltered || Accepts(node);
            var showChildren = node.IsExpanded;
            var anyChildShown = false;
            if (showChildren && Model.HasChildren(node.Tag))
            {
                var childrenUnfiltered = unfiltered || _unfilteredWhileSearching.Contains(node);
                foreach (var child in node.GetChildren())
                {
                    anyChildShown |= AddVisible(child, childrenUnfiltered);
                }
            }

            if (shown || (_filter != null && anyChildShown))
            {
                Rows.Insert(position, node);
                return true;
            }

            return false;
        }

        private bool Accepts(TreeNode node)
        {
            if (_filter != null)
            {
                return _filter(node);
            }

            return DefaultFilter == null || DefaultFilter(node.Tag);
        }
    }
}
