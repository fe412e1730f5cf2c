/*
 * Opens the filter-creation window for one selected watch node showing a non-null enumerable value
 * that is not a string. The window starts from the node's existing filter expression or, when
 * there is none, from a new custom expression naming the collection's item type, and it also
 * receives the expression name that reaches the collection.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Commands.Watch;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Roslyn;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.WatchTree.Model;
using DebuggerShared.Visualizer.WatchTree.UI.FilterCreation;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;
using SafeDebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class EditFilterWatchCommand : SingleWatchTreeNodeCommand
    {
        protected override bool CanExecuteImpl(WatchTreeNode node)
        {
            IDataValue dataValue = node.GetContextData().GetSingleValueOrNull();

            // Strings are excluded although they are enumerable, and the node must have at least
            // one collection-member child, so a collection showing no member rows does not
            // qualify.
            return dataValue != null && !dataValue.IsNull && !dataValue.RepresentsType && !dataValue.GetDeclaredType().Is(typeof(string)) &&
                   dataValue.GetDeclaredType().GetTypesOfItemsInIEnumerable() != null &&
                   node.Children.Any(n => n.RepresentsCollectionMember);
        }

        protected override void ExecuteImpl(WatchTreeNode node)
        {
            string name = node.GetValuesShownInNode().Single().InternalName;
            var nodeType = DebugNodeClassifier.GetSpecialMemberType(node.NodeDisplayText);
            // A Results View node has its name wrapped, e.g. a name q becomes
            // System.Linq.Enumerable.ToList(q).
            if (nodeType == SpecialNodeType.ResultsView)
            {
                name = $"System.Linq.Enumerable.ToList({name})";
            }

            var expressionToEdit = node.FilterExpression ?? new CustomExpressionObjectPath(node.GetValuesCommonBaseClass().GetTypesOfItemsInIEnumerable().GetFullyQualifiedMetadataName());
            new CreateFilterWindow(expressionToEdit, node.Tree.RootExpressionHasSideEffects, name, node).Show();
        }

        public override TelemetryAction GetTelemetryAction(WatchContextData context)
        {
            return TelemetryAction.FeatureFilter;
        }
    }
}
