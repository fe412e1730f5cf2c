/*
 * Fills the source and destination watch trees with one fluent-expression part's execution
 * results, and links the items the part's lambda consumed to the items it produced. ShowResults
 * loads the values for the selected part. A click on a source or destination node is mapped to an
 * index and routed through SetConsumedSelectionInternal or SetProducedSelectionInternal. Each of
 * those gets the node identifier and the operation's flow-graph groups from the graph analyzer,
 * draws every other group as plain connections, then highlights the group holding the clicked node
 * and selects the lowest-index counterpart on the other side. The class has no fields of its own:
 * it reads and writes the view model given to the base constructor, and it reports the chosen
 * indexes to the fluent orchestrator.
 */
using DebuggerShared;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Handles operations whose results arrive as source, optional consumed value, and result;
    /// ConsumedProducedWithOrderState changes only ShowResults and keeps this selection logic.
    /// </summary>
    internal class ConsumedProducedResultsState : OperationResultsBaseState
    {
        public ConsumedProducedResultsState(FluentExpressionResultsViewModel expressionResultsViewModel)
            : base(expressionResultsViewModel)
        {
        }

        public override void ShowResults()
        {
            // Selection counts are reset to null here; only the selection methods later set them
            // to numbers.
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;

            // The number of returned values decides the layout: 2 means source and result, 3 adds
            // the lambda's consumed value to the source tree, and any other count clears both
            // trees.
            var expressionResults = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(ExpressionResultsViewModel.SelectedPart);

            if (expressionResults.Length == 2)
            {

                IDataValue source = expressionResults[0].ChangeDisplayName("Source");
                IDataValue result = expressionResults[1].ChangeDisplayName("Result");

                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new IDataValue[] { source };
                ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new IDataValue[] { result };
            }
            else if (expressionResults.Length == 3)
            {

                IDataValue source = expressionResults[0].ChangeDisplayName("Source");
                // The consumed value keeps its own display name but is swapped for the specialized
                // data value built from it.
                IDataValue consumed = expressionResults[1].ChangeSpecializedDataValue(GetSpecializedDataValue(expressionResults[1]));
                IDataValue result = expressionResults[2].ChangeDisplayName("Result");

                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new IDataValue[] { source, consumed };
                ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new IDataValue[] { result };
            }
            else if (expressionResults.Length > 3)
            {
                // More than three values is logged as a warning before clearing; zero or one value
                // clears without logging.
                Logger.SolvaVex.Warn($"When showing results in Fluent Tool Window, we got {expressionResults.Length} data values from debuggee. (more than 3 data values)");
                ClearData();
            }
            else
            {
                ClearData();
            }

            // The display type is set on every path, including after ClearData.
            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceWithResults;
        }


        public override void OnSourceNodeSelected(object node)
        {
            // A null index means the node could not be mapped, so the click is ignored and the
            // current connections stay as they are.
            var consumedValueIndex = GetNodeIndex(node);
            if (consumedValueIndex == null)
            {
                return;
            }


            SetConsumedSelectionInternal(consumedValueIndex.Value);
        }


        public override void OnProjectedNodeSelected(object node)
        {
        }

        public override void OnDestinationNodeSelected(object node)
        {
            // Same null handling as for source nodes, but it routes to the produced side.
            var producedValueIndex = GetNodeIndex(node);
            if (producedValueIndex == null)
            {
                return;
            }

            SetProducedSelectionInternal(producedValueIndex.Value);
        }

        public override void ClearData()
        {
            // Both trees get the shared EmptyDataValueForeWatchControl value rather than null.
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
        }

        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            // The consumed side reports no navigation info; only the produced side returns the
            // destination tree's expanded nodes.
            return null;
        }

        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return new NavigationVisualizationInfo() { ExpandedNodeIdentifiers = ExpressionResultsViewModel.DestinationTreeViewModel.ExpandedNodes };
        }

        protected override void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // Maps the selected part's operation index and the clicked consumed index to a graph
            // node identifier; a null identifier leaves the existing connections untouched.
            var consumedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetConsumedNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, consumedIndex);
            if (consumedNodeIdentifier == null)
            {
                return;
            }

            // All groups of the operation are fetched. The group that contains the clicked
            // identifier is drawn by VisualizeSelectedGroupByConsumedIdentifier, and every other
            // group becomes plain connections. When no group contains it, Except removes nothing
            // and every group is drawn plain.
            var allConnectedGroupsExceptSelectedGraphGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            var groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allConnectedGroupsExceptSelectedGraphGroups, consumedNodeIdentifier);
            List<WatchTreeNodesConnection> sourceToDestinationConnections = new List<WatchTreeNodesConnection>();
            AddConnectionsForNotSelectedGroups(allConnectedGroupsExceptSelectedGraphGroups.Except(new[] { groupWithSelectedItem }), sourceToDestinationConnections);

            VisualizeSelectedGroupByConsumedIdentifier(groupWithSelectedItem, consumedNodeIdentifier, sourceToDestinationConnections);
            // The list is wrapped in a new ObservableCollection and assigned once, after all
            // connections have been built.
            ExpressionResultsViewModel.SourceToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToDestinationConnections);
        }

        /// <summary>
        /// Returns the first group that has an item whose source or target equals the identifier
        /// under ==, or null if no group does.
        /// </summary>
        private FlowGraphGroup GetFlowGraphGroupWithSelectedNodeIdentifier(IEnumerable<FlowGraphGroup> groups, NodeIdentifier nodeIdentifier)
        {
            foreach (var group in groups)
            {
                if (group.Any(i => i.SourceNodeIdentifier == nodeIdentifier || i.TargetNodeIdentifier == nodeIdentifier))
                {
                    return group;
                }
            }

            return null;
        }

        private void VisualizeSelectedGroupByConsumedIdentifier(FlowGraphGroup groupWithSelectedItem,
            NodeIdentifier consumedNodeIdentifier,
            IList<WatchTreeNodesConnection> sourceToDestinationConnections)
        {
            // The clicked node has no flow-graph connections. Only that node is highlighted and
            // selected on its own side, the other tree gets HighlightNodes with no indexes and a
            // null selection, and the orchestrator gets no produced index. The count is 1 only for
            // a non-negative index.
            if (groupWithSelectedItem == null)
            {
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = ((consumedNodeIdentifier != null) && consumedNodeIdentifier.IndexInOperatorLambda >= 0) ? 1 : 0;
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = 0;

                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, consumedNodeIdentifier.IndexInOperatorLambda);
                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel);

                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, consumedNodeIdentifier.IndexInOperatorLambda);
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, null);

                ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, consumedNodeIdentifier, null);

                return;
            }

            // Only the first lambda group, the one with the smallest key, is used below; with no
            // groups the method returns before the orchestrator is updated.
            var selectedFlowGraphItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);
            if (selectedFlowGraphItemsGroups.Count < 1)
            {
                return;
            }

            var producedNodeIdentifier = GetFirstConnectedProducedNodeIdentifierByConsumedIdentifier(consumedNodeIdentifier, selectedFlowGraphItemsGroups);

            AddConnectionFromConsumedToDestinationTreeForSelectedGraph(selectedFlowGraphItemsGroups, 
                consumedNodeIdentifier, 
                producedNodeIdentifier, 
                sourceToDestinationConnections);

            // The orchestrator gets the consumed index, the clicked consumed identifier and the
            // produced index picked above.
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, consumedNodeIdentifier, producedNodeIdentifier?.IndexInOperatorLambda);
        }


        private void VisualizeSelectedGroupByProducedIdentifier(FlowGraphGroup groupWithSelectedItem,
            NodeIdentifier producedNodeIdentifier,
            IList<WatchTreeNodesConnection> sourceToDestinationConnections)
        {
            if (groupWithSelectedItem == null)
            {
                // Mirror of the consumed case with the sides swapped; the orchestrator gets no
                // consumed index here.
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = ((producedNodeIdentifier != null) && producedNodeIdentifier.IndexInOperatorLambda >= 0) ? 1 : 0;
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = 0;

                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, producedNodeIdentifier.IndexInOperatorLambda);
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel);

                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, producedNodeIdentifier.IndexInOperatorLambda);
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, null);


                ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(null, producedNodeIdentifier, producedNodeIdentifier?.IndexInOperatorLambda);

                return;
            }

            var selectedFlowGraphItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);
            if (selectedFlowGraphItemsGroups.Count < 1)
            {
                return;
            }

            // Picks the lowest-index consumed node that feeds the clicked produced node within the
            // first lambda group.
            var consumedNodeIdentifier = GetFirstConnectedConsumedNodeIdentifierByProduceddentifier(producedNodeIdentifier, selectedFlowGraphItemsGroups);

            AddConnectionFromConsumedToDestinationTreeForSelectedGraph(selectedFlowGraphItemsGroups, 
                consumedNodeIdentifier, 
                producedNodeIdentifier, 
                sourceToDestinationConnections);


            // The second argument is the clicked produced identifier, not the consumed one found
            // above.
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, producedNodeIdentifier, producedNodeIdentifier?.IndexInOperatorLambda);
        }

        private static List<IGrouping<LambdaIdentifier, FlowGraphItem>> GetFlowGraphGoupItemsGroupByLambdaIdentifier(FlowGraphGroup groupWithSelectedItem)
        {
            // Groups items by the lambda identifier of their source node and sorts the groups with
            // LambdaIdentifier's default comparer, so index 0 holds the smallest key.
            return groupWithSelectedItem.GroupBy(i => i.SourceNodeIdentifier.ToLambdaIdentifier()).OrderBy(g => g.Key).ToList();
        }


        private void AddConnectionsForNotSelectedGroups(IEnumerable<FlowGraphGroup> groups,
            IList<WatchTreeNodesConnection> sourceToDestinationConnections)
        {
            foreach (var group in groups)
            {
                foreach (var item in group)
                {
                    // IndexInOperatorLambda indexes straight into each root's Children, so every
                    // index must be below that tree's child count. Both flags are false for groups
                    // that don't hold the clicked node.
                    sourceToDestinationConnections.Add(new WatchTreeNodesConnection(
               ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[item.SourceNodeIdentifier.IndexInOperatorLambda],
               item.SourceNodeIdentifier.IndexInOperatorLambda,
               ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[item.TargetNodeIdentifier.IndexInOperatorLambda],
               item.TargetNodeIdentifier.IndexInOperatorLambda,
               false,
               false));
                }
            }
        }


        protected override void SetProducedSelectionInternal(int producedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // Produced-side counterpart of SetConsumedSelectionInternal; a null identifier leaves
            // the existing connections untouched.
            var producedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetProducedNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, producedIndex);
            if (producedNodeIdentifier == null)
            {
                return;
            }

            var allConnectedGroupsExceptSelectedGraphGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            // The group search matches the produced identifier as either source or target, just as
            // on the consumed side.
            var groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allConnectedGroupsExceptSelectedGraphGroups, producedNodeIdentifier);
            List<WatchTreeNodesConnection> sourceToDestinationConnections = new List<WatchTreeNodesConnection>();
            AddConnectionsForNotSelectedGroups(allConnectedGroupsExceptSelectedGraphGroups.Except(new[] { groupWithSelectedItem }), sourceToDestinationConnections);

            VisualizeSelectedGroupByProducedIdentifier(groupWithSelectedItem, producedNodeIdentifier, sourceToDestinationConnections);

            ExpressionResultsViewModel.SourceToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToDestinationConnections);
        }


        /// <summary>
        /// Keeps items in the first lambda group whose source is the consumed node, orders them by
        /// target index and takes the first one. For example, targets 4 and 2 give 2. First needs
        /// at least one such item.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedProducedNodeIdentifierByConsumedIdentifier(NodeIdentifier consumedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            //We need to strictly select the first produced index, because we need to update the expression orchestrator with the selected consumed and produced nodes.
            //If we don't select the first, then the visualization will change (next time we will view the same part results).
            return selectedFlowGraphItemsGroups[0].Where(i => i.SourceNodeIdentifier == consumedNodeIdentifier).OrderBy(i=>i.TargetNodeIdentifier.IndexInOperatorLambda).First().TargetNodeIdentifier;
        }

        /// <summary>
        /// Keeps items in the first lambda group whose target is the produced node, orders them by
        /// source index and takes the first one. For example, sources 3 and 0 give 0.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedConsumedNodeIdentifierByProduceddentifier(NodeIdentifier producedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            //We need to strictly select the first consumed index, because we need to update the expression orchestrator with the selected consumed and produced nodes.
            //If we don't select the first, then the visualization will change (next time we will view the same part results).
            return selectedFlowGraphItemsGroups[0].Where(i => i.TargetNodeIdentifier == producedNodeIdentifier).OrderBy(i => i.SourceNodeIdentifier.IndexInOperatorLambda).First().SourceNodeIdentifier;
        }

        /// <summary>
        /// Adds one connection per item of the first lambda group, with its last flag true where
        /// other groups use false. It marks as selected the item whose source and target match both
        /// identifiers; if several match, the last one wins, and if none match both selections stay
        /// null.
        /// </summary>
        private void AddConnectionFromConsumedToDestinationTreeForSelectedGraph(List<IGrouping<LambdaIdentifier, FlowGraphItem>> flowGraphGoupItemsGroupByLambdaIdentifier,
    NodeIdentifier consumedNodeIdentifier, NodeIdentifier selectedDestinationNodeIdentifier, IList<WatchTreeNodesConnection> sourceToDestinationConnections)
        {
            int? selectedSourceIndex = null;
            int? selectedDestIndex = null;
            var sourceIndexes = new List<int>();
            var destIndexes = new List<int>();
            foreach (var item in flowGraphGoupItemsGroupByLambdaIdentifier[0])
            {
                var isConnectionSelected = (item.SourceNodeIdentifier == consumedNodeIdentifier) &&
                                  (item.TargetNodeIdentifier == selectedDestinationNodeIdentifier);
                sourceIndexes.Add(item.SourceNodeIdentifier.IndexInOperatorLambda);
                destIndexes.Add(item.TargetNodeIdentifier.IndexInOperatorLambda);

                if (isConnectionSelected)
                {
                    selectedSourceIndex = item.SourceNodeIdentifier.IndexInOperatorLambda;
                    selectedDestIndex = item.TargetNodeIdentifier.IndexInOperatorLambda;
                }

                var sourceLambdaNode = ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[item.SourceNodeIdentifier.IndexInOperatorLambda];
                var distLambdaNode = ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[item.TargetNodeIdentifier.IndexInOperatorLambda];
                sourceToDestinationConnections.Add(new WatchTreeNodesConnection(sourceLambdaNode, item.SourceNodeIdentifier.IndexInOperatorLambda, distLambdaNode, item.TargetNodeIdentifier.IndexInOperatorLambda, isConnectionSelected,
                    true));
            }

            // Counts and highlights use distinct indexes. Items 0→1, 0→2 and 3→2 give 2 source and
            // 2 destination items; with consumed 0 and produced 1, indexes 0 and 1 are selected.
            var distinctSourceIndexes = sourceIndexes.Distinct().ToArray();
            var distinctDestIndexes = destIndexes.Distinct().ToArray();
            
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = distinctSourceIndexes.Length;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = distinctDestIndexes.Length;

            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, distinctSourceIndexes);
            HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, distinctDestIndexes);

            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, selectedSourceIndex);
            SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, selectedDestIndex);
        }

        /// <summary>
        /// Returns true while either tree view model is null; the selection methods index into both
        /// trees' Root.Children, so they need both trees.
        /// </summary>
        protected override bool ShouldDifferedSelection()
        {
            if (ExpressionResultsViewModel.SourceTreeViewModel == null ||
                ExpressionResultsViewModel.DestinationTreeViewModel == null)
            {
                return true;
            }

            return false;
        }
    }
}
