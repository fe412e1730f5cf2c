/*
 * Is the top node of the watch tree and holds the values being inspected or compared. With one
 * value it shows that value's text; with several it shows their common base class name and casts
 * each value to its concrete type. It dims to 0.2 opacity when its value's type is not comparable
 * with the comparison's left side. Its identifier is its display text, so stored node identifiers
 * match only while the root shows the same text.
 */
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Misc;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using JetBrains.Annotations;
using SolvaVex.Infrastructure.Common.Extensions;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.WatchTree.Model
{
    public class RootTreeNode : WatchTreeNode
    {
        public RootTreeNode(WatchTree tree, WatchTreeNode parent) : base(tree, parent) { }

        public override string NodeDisplayText
            => _values.Length == 0 ? string.Empty :
                   _values.Length == 1 ? _values[0].ObjectValue.DisplayName?.RemoveNewLines() ?? string.Empty :
                   GetValuesCommonBaseClass().Name;

        public override string NodeEditText { get { return string.Empty; } set { } }

        public override double Opacity
        {
            get
            {
                if (Tree.ComparisonOrchestrator.LeftSide == null)
                {
                    return 1;
                }
                var value = Values.FirstOrDefault();
                if (value == null)
                {
                    return 1;
                }
                if (!ComparisonCandidateFinder.AreTypesComparable(value.ObjectValue.GetConcreteType(), Tree.ComparisonOrchestrator.LeftSide.GetConcreteType()))
                {
                    return 0.2;
                }
                return 1;
            }
        }

        protected override IDataValue CreateValueFor(IDataValue objectBeingCompared)
        {
            Guard.Assert(objectBeingCompared != null, "Value cannot be null");
            if (Tree.ItemsBeingCompared.Count > 1)
            {
                return objectBeingCompared.CastToConcreteType();
            }

            return objectBeingCompared;
        }

        public override bool NodeShouldBeInvisible => false;

        public override string GetUniqueIdentfier()
        {
            return NodeDisplayText;
        }

        public override bool IsCustomExpressionNode => false;

        /// <summary>
        /// Resets the values to the shared empty collection, after which the display text becomes
        /// empty.
        /// </summary>
        public void ClearData()
        {
            _values = EmptyValuesCollection;
        }
    }
}
