/*
 * Represents a watch tree node below the root. It gets its value by evaluating an object path (a
 * member, an indexed element or a user-written custom expression) against the parent node's value
 * for each compared object. An unstarred node is hidden when its parent holds a starred node with
 * the same star ID. Star changes go through the tree, which collapses the node first. Only custom
 * expression nodes are editable, and saving their text stores the expression and reloads the whole
 * tree.
 */
using System.Linq.Expressions;
using DebuggerShared.Commands.Menus;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Extension_Methods.DotNet_Extensions;
using DebuggerShared.Helpers;
using DebuggerShared.Misc;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.Factory;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using SolvaVex.Infrastructure.Common.Extensions;
using ProfilingServerShared;
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public class ExpressionTreeNode : WatchTreeNode
    {
        private readonly bool _isStarred;
        private bool _isEditingNodeText;

        public ExpressionTreeNode(WatchTree tree, WatchTreeNode parent, ObjectPath exp, bool isStarred = false) : base(tree, parent)
        {
            _isStarred = isStarred;
            PathToObject = exp;
            var customExpression = PathToObject as CustomExpressionObjectPath;
            // A custom expression that has never been saved starts in text-editing mode, so a
            // newly added expression opens ready for typing.
            _isEditingNodeText = customExpression != null && customExpression.HasntBeenSavedYet;
        }

        public int IndexWithinRoot => FindRootChildParentIndex();

        /// <summary>
        /// Climbs parents until it reaches the node whose parent is the root, then returns that
        /// ancestor's position among the root's children. For a direct child of the root this is
        /// its own index. The cast assumes the root's children are expression nodes.
        /// </summary>
        private int FindRootChildParentIndex()
        {
            WatchTreeNode parent = this;

            while (!parent.Parent.Equals(Tree.Root))
            {
                parent = parent.Parent;
            }

            return Tree.Root.Children.IndexOf((ExpressionTreeNode)parent);
        }

        protected override IDataValue CreateValueFor(IDataValue objectBeingCompared)
        {
            var parentValue = _parent.GetValueFor(objectBeingCompared);
            // The tree's side-effects flag is passed as the permission flag, so evaluating a
            // custom expression can ask the user first when the root expression has side effects.
            var variable = PathToObject.EvaluateFor(parentValue, _tree.RootExpressionHasSideEffects);

            Guard.Assert(variable != null, "CreateValueFor cannot return null.");
            return variable;
        }

        public override bool NodeShouldBeInvisible => _parent.NodeShouldBeInvisible || ((!_isStarred) && (_parent.HasStarredNode(PathToObject.GetStarID())));

        /// <summary>
        /// Starring needs all of these: a named member rather than a [n] element, a path tied to a
        /// type, a parent that is not a type node, values sharing a base class other than object,
        /// and no special member type.
        /// </summary>
        [UsedImplicitly]
        public bool IsStarrable
            => !PathToObject.DisplayName.IsCollectionIndex() &&
                   PathToObject.RelatedToType != null &&
                   !_parent.NodeRepresentsType &&
                   GetValuesCommonBaseClass().SpecialType != SpecialType.System_Object &&
                   DebugNodeClassifier.GetSpecialMemberType(PathToObject.DisplayName) == SpecialNodeType.NotSpecial;

        protected override TreeNodeTextState GetRegularNodeTextColor()
        {
            return (PathToObject is CustomExpressionObjectPath) ? TreeNodeTextState.CustomExpression : TreeNodeTextState.Regular;
        }

        public override bool IsCustomExpressionNode => PathToObject is CustomExpressionObjectPath;

        public override string GetUniqueIdentfier()
        {
            return PathToObject.UniqueID;
        }

        public ObjectPath PathToObject { get; private set; }

        public bool IsEditable { get { return PathToObject is CustomExpressionObjectPath; } }
        public bool IsStarred
        {
            get { return _isStarred; }
            // The setter never writes _isStarred, so the getter keeps reporting the value given at
            // construction.
            set
            {
                Tree.SetIsExpanded(this, false);
                Tree.ChangeStarStatus(PathToObject, value, _tree);
            }
        }

        public bool IsEditingNodeText
        {
            get { return _isEditingNodeText; }
            set
            {
                _isEditingNodeText = value;
                RaisePropertyChanged(GetString.Of<bool>(() => IsEditingNodeText));
            }
        }

        public override string NodeDisplayText => PathToObject.DisplayName;

        public override string NodeEditText {
            get { return PathToObject.InternalName; }
            set
            {
                // This is only valid on custom expression nodes (see IsEditable), and blank input
                // is stored as "[obj]".
                var expression = ((CustomExpressionObjectPath)PathToObject);
                expression.InternalName = string.IsNullOrWhiteSpace(value) ? "[obj]" : value;
                expression.Save();
                Tree.ReloadTree();
            }
        }

        public override bool ShowMagicWandVisible
            => base.ShowMagicWandVisible && _tree.Context != SolvaVexContext.CollectionProxy;

        public override double Opacity => 1;

        public bool RepresentsCollectionMember => NodeDisplayText.StartsWith("[") && NodeDisplayText.EndsWith("]");
    }
}
