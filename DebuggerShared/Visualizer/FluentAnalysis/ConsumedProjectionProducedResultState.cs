/*
 * Shows the three values of a fluent operation (its source, its projection and its result) and
 * links matching items across the three watch trees when the user selects an item in any one of
 * them. ShowResults loads the debuggee values. Each selection handler then resolves the clicked
 * tree index to a graph node identifier and finds the flow graph group that contains it. Every
 * other group is drawn as plain connections. The selected group is split into per-lambda edge
 * lists: index 0 links source to projection and index 1 links projection to result. Those lists
 * drive the highlighting, the selected nodes and the counts on the shared view model, and the
 * resulting indexes are passed to the orchestrator.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Selection state for an operation whose lambda turns each consumed item into projected items,
    /// which in turn produce the result items.
    /// </summary>
    internal class ConsumedProjectionProducedResultState : OperationResultsBaseState
    {
        /// <summary>
        /// Used in two ways: as the lambda position passed to the graph analyzer, and as the index
        /// of the first edge list (source to projection) after the group's items are grouped and
        /// ordered by lambda.
        /// </summary>
        const int LambdaIndex = 0;

        public ConsumedProjectionProducedResultState(FluentExpressionResultsViewModel expressionResultsViewModel) : base(expressionResultsViewModel)
        {
        }

        /// <summary>
        /// Resets the three selection counts, then expects exactly three values from the debuggee,
        /// in the order source, projection, result. Any other count clears the watch controls, and
        /// only a count above three is logged. In every case the display type is then switched to
        /// the three-panel layout.
        /// </summary>
        public override void ShowResults()
        {
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;

            var debugValues = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(ExpressionResultsViewModel.SelectedPart);

            if (debugValues.Length == 3)
            {
                var sourceDataValue = debugValues[0].ChangeDisplayName("Source");
                // The projection value keeps its name; only its specialized value is replaced by
                // the one the base computes for it.
                var projectionDataValue = debugValues[1].ChangeSpecializedDataValue(GetSpecializedDataValue(debugValues[1]));
                var destinationDataValue = debugValues[2].ChangeDisplayName("Result");

                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new IDataValue[] { sourceDataValue };
                ExpressionResultsViewModel.ValuesToShowInProjectionWatchControl = new IDataValue[] { projectionDataValue };
                ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new IDataValue[] { destinationDataValue };
            }

            else if (3 < debugValues.Length)
            {
                Logger.SolvaVex.Warn($"When showing results in Fluent Tool Window, we got {debugValues.Length} data values from debuggee. (more than 3 data values)");
                ClearData();
            }
            else
            {
                ClearData();
            }

            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceProjectionAndResults;
        }

        /// <summary>
        /// Clicks that do not resolve to a node index are ignored.
        /// </summary>
        public override void OnSourceNodeSelected(object node)
        {
            var nodeIndex = GetNodeIndex(node);
            if (!nodeIndex.HasValue)
                return;

            SetConsumedSelectionInternal(nodeIndex.Value);
        }

        /// <summary>
        /// A null index is still passed on, so clicking outside a node clears the three counts.
        /// </summary>
        public override void OnProjectedNodeSelected(object node)
        {
            var projectionIndex = GetNodeIndex(node);
            UpdateProjectionNodeSelected(projectionIndex);
        }

        /// <summary>
        /// Clears the counts before the null check, so an unresolved index leaves all badges empty
        /// and returns before any connection is rebuilt. Otherwise it builds the projected node's
        /// identifier, draws every other group as plain connections, highlights the selected group,
        /// and then publishes both connection lists as fresh collections.
        /// </summary>
        protected override void UpdateProjectionNodeSelected(int? projectionIndex)
        {
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;

            if (!projectionIndex.HasValue)
                return;

            // The projected identifier is built from the operation index, lambda 0 and the clicked
            // index in the projection tree.
            var identifier = ExpressionResultsViewModel.GraphAnalyzer.GetLambdaNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, LambdaIndex, projectionIndex.Value);
            var allGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            var groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allGroups, identifier);

            var sourceToProjectionConnections = new List<WatchTreeNodesConnection>();
            var projectionToDestinationConnections = new List<WatchTreeNodesConnection>();

            // When no group contains the node, the array holds only null and Except removes
            // nothing, so every group is drawn as not selected.
            AddConnectionsForNotSelectedGroups(allGroups.Except(new[] { groupWithSelectedItem }), sourceToProjectionConnections, projectionToDestinationConnections);

            // With no group, the source and destination trees lose their highlight and selection,
            // while the projection tree is left as it is.
            if (groupWithSelectedItem == null)
            {
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, new int[] { });
                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, new int[] { });
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, null);
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, null);
            }
            else
            {
                VisualizeSelectedGroupByProjectedIdentifier(groupWithSelectedItem, identifier, sourceToProjectionConnections, projectionToDestinationConnections);
            }

            ExpressionResultsViewModel.SourceToProjectionConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToProjectionConnections);
            ExpressionResultsViewModel.ProjectionToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(projectionToDestinationConnections);
        }

        /// <summary>
        /// Works outward from the projected node in both directions. It takes the first consumed
        /// item that feeds the node, then the first result item the node feeds. It stops early if
        /// the group has no source-to-projection edges, or has no projection-to-result edges. The
        /// orchestrator is informed only when both steps run.
        /// </summary>
        void VisualizeSelectedGroupByProjectedIdentifier(FlowGraphGroup groupWithSelectedItem, NodeIdentifier projectedNodeIdentifier, IList<WatchTreeNodesConnection> sourceToProjectionConnections, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            var selectedFlowGraphItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);
            if (selectedFlowGraphItemsGroups.Count < 1)
                return;

            // The consumed item with the lowest source index wins. For edges 3→1 and 1→1, source 1
            // is chosen.
            var consumedNodeIdentifier = GetFirstConnectedConsumedNodeIdentifierByProjectedIdentifier(projectedNodeIdentifier, selectedFlowGraphItemsGroups);
            AddConnectionFromSourceToProjectionTreeForSelectedGraph(consumedNodeIdentifier, selectedFlowGraphItemsGroups, projectedNodeIdentifier, sourceToProjectionConnections);

            // A group with a single lambda level has no edges into the result tree, so the
            // destination side is left alone.
            if (selectedFlowGraphItemsGroups.Count < 2)
                return;

            var destinationNodeIdentifier = GetFirstSelectedDestinationNodeIdentifier(selectedFlowGraphItemsGroups, projectedNodeIdentifier);
            AddConnectionFromProjectionToDestinationTreeForSelectedGraph(selectedFlowGraphItemsGroups, projectedNodeIdentifier, destinationNodeIdentifier, projectionToDestinationConnections);

            // Reports the chosen consumed index, the projected identifier and the chosen result
            // index for the selected part.
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(
                consumedNodeIdentifier?.IndexInOperatorLambda,
                projectedNodeIdentifier,
                destinationNodeIdentifier?.IndexInOperatorLambda);
        }

        /// <summary>
        /// Mirrors the source handler for the result tree: an unresolved click is ignored, a
        /// resolved one becomes a produced selection.
        /// </summary>
        public override void OnDestinationNodeSelected(object node)
        {
            var nodeIndex = GetNodeIndex(node);
            if (!nodeIndex.HasValue)
                return;

            SetProducedSelectionInternal(nodeIndex.Value);
        }

        /// <summary>
        /// This state offers no navigation info for produced items and returns null.
        /// </summary>
        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return null;
        }

        /// <summary>
        /// Returns null for consumed items as well.
        /// </summary>
        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            return null;
        }

        /// <summary>
        /// Puts the base's empty value into all three watch controls.
        /// </summary>
        public override void ClearData()
        {
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInProjectionWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
        }

        /// <summary>
        /// Resolves the consumed index to a graph identifier and silently does nothing if the
        /// analyzer returns none. Otherwise it follows the same sequence as the projection path:
        /// draw the unselected groups, visualize the selected group from the consumed node, then
        /// replace both connection collections.
        /// </summary>
        protected override void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            var consumedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetConsumedNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, consumedIndex);
            if (consumedNodeIdentifier == null)
                return;
            var allGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            var groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allGroups, consumedNodeIdentifier);

            var sourceToProjectionConnections = new List<WatchTreeNodesConnection>();
            var projectionToDestinationConnections = new List<WatchTreeNodesConnection>();

            AddConnectionsForNotSelectedGroups(allGroups.Except(new[] { groupWithSelectedItem }), sourceToProjectionConnections, projectionToDestinationConnections);

            VisualizeSelectedGroupByConsumedIdentifier(groupWithSelectedItem, consumedNodeIdentifier, sourceToProjectionConnections, projectionToDestinationConnections);

            ExpressionResultsViewModel.SourceToProjectionConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToProjectionConnections);
            ExpressionResultsViewModel.ProjectionToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(projectionToDestinationConnections);
        }

        /// <summary>
        /// Returns the first group in which any edge starts or ends at the node, or null if none
        /// does. When several groups qualify, enumeration order decides.
        /// </summary>
        FlowGraphGroup GetFlowGraphGroupWithSelectedNodeIdentifier(IEnumerable<FlowGraphGroup> groups, NodeIdentifier nodeIdentifier)
        {
            foreach (var group in groups)
            {
                if (group.Any(i => i.SourceNodeIdentifier == nodeIdentifier || i.TargetNodeIdentifier == nodeIdentifier))
                    return group;
            }

            return null;
        }

        /// <summary>
        /// Highlights from a clicked source item. If no group contains it, only that item is
        /// marked. Otherwise the projected item is the first one it feeds, the result item is the
        /// first one that projected item feeds, and the connections of both levels are drawn.
        /// </summary>
        private void VisualizeSelectedGroupByConsumedIdentifier(FlowGraphGroup groupWithSelectedItem, NodeIdentifier consumedNodeIdentifier, IList<WatchTreeNodesConnection> sourceToProjectionConnections, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            // no selection
            if (groupWithSelectedItem == null)
            {
                // The identifier was null-checked by the caller, so the lifted index is never null
                // here and the source count is 1.
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = consumedNodeIdentifier?.IndexInOperatorLambda != null ? 1 : 0;
                ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = 0;
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = 0;

                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, new int[] { consumedNodeIdentifier.IndexInOperatorLambda });
                HighlightNodes(ExpressionResultsViewModel.ProjectionTreeViewModel, new int[] { });
                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, new int[] { });

                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, consumedNodeIdentifier.IndexInOperatorLambda);
                SelectNode(ExpressionResultsViewModel.ProjectionTreeViewModel, null);
                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, null);

                // With no group, the consumed identifier is passed as the middle argument and no
                // result index is given.
                ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, consumedNodeIdentifier, null);

                return;
            }

            // At most two edge lists are used below: index 0 for source to projection and index 1
            // for projection to result.
            var selectedFlowGraphItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);

            if (selectedFlowGraphItemsGroups.Count < 1)
                return;

            // The projected item with the lowest target index is chosen. For edges 2→4 and 2→1,
            // target 1 is chosen.
            var projectedNodeIdentifier = GetFirstConnectedProjectionNodeIdentifierByConsumedIdentifier(consumedNodeIdentifier, selectedFlowGraphItemsGroups);

            AddConnectionFromSourceToProjectionTreeForSelectedGraph(consumedNodeIdentifier, selectedFlowGraphItemsGroups, projectedNodeIdentifier, sourceToProjectionConnections);

            if (selectedFlowGraphItemsGroups.Count < 2)
                return;

            var destinationNodeIdentifier = GetFirstSelectedDestinationNodeIdentifier(selectedFlowGraphItemsGroups, projectedNodeIdentifier);
            AddConnectionFromProjectionToDestinationTreeForSelectedGraph(selectedFlowGraphItemsGroups, projectedNodeIdentifier, destinationNodeIdentifier, projectionToDestinationConnections);

            // The orchestrator is reached only when both edge levels exist, since the early
            // returns skip it.
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, consumedNodeIdentifier, destinationNodeIdentifier?.IndexInOperatorLambda);
        }

        /// <summary>
        /// Groups the edges by the lambda of their source node and sorts by that key, so index 0
        /// holds the earlier lambda level. A group whose edges all share one lambda yields a single
        /// list.
        /// </summary>
        private static List<IGrouping<LambdaIdentifier, FlowGraphItem>> GetFlowGraphGoupItemsGroupByLambdaIdentifier(FlowGraphGroup groupWithSelectedItem)
        {
            return groupWithSelectedItem.GroupBy(i => i.SourceNodeIdentifier.ToLambdaIdentifier()).OrderBy(g => g.Key).ToList();
        }

        /// <summary>
        /// Draws every edge of the first lambda level as a connection between the source and
        /// projection trees. An edge is flagged selected only when both of its ends equal the
        /// chosen pair. Each end's index must be a valid position among its tree root's children.
        /// The counts are the number of distinct indexes. For edges 0→0, 1→0 and 2→1, the source
        /// count is 3 and the projection count is 2.
        /// </summary>
        private void AddConnectionFromSourceToProjectionTreeForSelectedGraph(NodeIdentifier consumedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups,
            NodeIdentifier selectedProjectionNodeIdentifier, IList<WatchTreeNodesConnection> sourceToProjectionConnections)
        {
            int? sourceIndex = null;
            int? targetIndex = null;

            var indexesInSource = new List<int>();
            var indexesInProjection = new List<int>();

            foreach (var flowGraphItem in selectedFlowGraphItemsGroups[LambdaIndex])
            {
                // At most one pair is expected to match. If several match, the last one seen sets
                // the selected indexes.
                var selected = flowGraphItem.SourceNodeIdentifier == consumedNodeIdentifier && flowGraphItem.TargetNodeIdentifier == selectedProjectionNodeIdentifier;

                indexesInSource.Add(flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda);
                indexesInProjection.Add(flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda);

                if (selected)
                {
                    sourceIndex = flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda;
                    targetIndex = flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda;
                }

                sourceToProjectionConnections.Add(new WatchTreeNodesConnection(ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda], flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda,
                                                                               ExpressionResultsViewModel.ProjectionTreeViewModel.Root.Children[flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda], flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda, selected, true));
            }

            // Distinct keeps the highlight list and the counts free of repeats when several edges
            // share an end.
            var sourceHighlitedNodes = indexesInSource.Distinct().ToArray();
            var projectionHighlitedNodes = indexesInProjection.Distinct().ToArray();

            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = sourceHighlitedNodes.Length;
            ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = projectionHighlitedNodes.Length;

            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, sourceHighlitedNodes);
            HighlightNodes(ExpressionResultsViewModel.ProjectionTreeViewModel, projectionHighlitedNodes);

            // If no edge matched the pair, both indexes stay null and nothing is selected in
            // either tree.
            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, sourceIndex);
            SelectNode(ExpressionResultsViewModel.ProjectionTreeViewModel, targetIndex);
        }

        /// <summary>
        /// The same as the source-level method, but for the second lambda level. It links
        /// projection items to result items, counts and highlights only the distinct result
        /// indexes, and selects the result end of the matching pair. The projection tree's
        /// highlight is not changed here.
        /// </summary>
        private void AddConnectionFromProjectionToDestinationTreeForSelectedGraph(List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups, NodeIdentifier selectedProjectionNodeIdentifier,
                                                                                  NodeIdentifier selectedDestinationNodeIdentifier, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            int? destinationSelectedIndex = null;

            var indexesInDestination = new List<int>();

            // Index 1 requires the group to have at least two lambda levels, which every caller
            // checks first.
            foreach (var flowGraphItem in selectedFlowGraphItemsGroups[1])
            {
                var selected = (flowGraphItem.SourceNodeIdentifier == selectedProjectionNodeIdentifier && flowGraphItem.TargetNodeIdentifier == selectedDestinationNodeIdentifier);
                indexesInDestination.Add(flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda);

                if (selected)
                {
                    destinationSelectedIndex = flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda;
                }

                projectionToDestinationConnections.Add(new WatchTreeNodesConnection(ExpressionResultsViewModel.ProjectionTreeViewModel.Root.Children[flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda], flowGraphItem.SourceNodeIdentifier.IndexInOperatorLambda,
                                                                                    ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda], flowGraphItem.TargetNodeIdentifier.IndexInOperatorLambda, selected, true));
            }

            var destinationHighlitedNodes = indexesInDestination.Distinct().ToArray();

            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = destinationHighlitedNodes.Length;

            HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, destinationHighlitedNodes);
            SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, destinationSelectedIndex);
        }

        /// <summary>
        /// Among second-level edges leaving the projected node, returns the target with the lowest
        /// result index. First throws InvalidOperationException if no edge leaves that node.
        /// </summary>
        private static NodeIdentifier GetFirstSelectedDestinationNodeIdentifier(List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups,
                                                                                NodeIdentifier selectedProjectionNodeIdentifier)
        {
            return selectedFlowGraphItemsGroups[1].Where(i => i.SourceNodeIdentifier == selectedProjectionNodeIdentifier).OrderBy(i => i.TargetNodeIdentifier.IndexInOperatorLambda).First().TargetNodeIdentifier;
        }

        /// <summary>
        /// First-level edges from the consumed node are ordered by their projection index, and the
        /// lowest one wins. This needs at least one such edge, or First throws.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedProjectionNodeIdentifierByConsumedIdentifier(NodeIdentifier consumedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            return selectedFlowGraphItemsGroups[LambdaIndex].Where(i => i.SourceNodeIdentifier == consumedNodeIdentifier).OrderBy(i => i.TargetNodeIdentifier.IndexInOperatorLambda).First().TargetNodeIdentifier;
        }

        /// <summary>
        /// Goes backwards: among first-level edges entering the projected node, returns the source
        /// with the lowest consumed index.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedConsumedNodeIdentifierByProjectedIdentifier(NodeIdentifier projectionNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            return selectedFlowGraphItemsGroups[LambdaIndex].Where(i => i.TargetNodeIdentifier == projectionNodeIdentifier).OrderBy(i => i.SourceNodeIdentifier.IndexInOperatorLambda).First().SourceNodeIdentifier;
        }

        /// <summary>
        /// Goes backwards one level: among second-level edges entering the produced node, returns
        /// the source with the lowest projection index.
        /// </summary>
        private static NodeIdentifier GetFirstConnectedProjectionNodeIdentifierByProducedIdentifier(NodeIdentifier producedNodeIdentifier, List<IGrouping<LambdaIdentifier, FlowGraphItem>> selectedFlowGraphItemsGroups)
        {
            return selectedFlowGraphItemsGroups[1].Where(i => i.TargetNodeIdentifier == producedNodeIdentifier).OrderBy(i => i.SourceNodeIdentifier.IndexInOperatorLambda).First().SourceNodeIdentifier;
        }

        /// <summary>
        /// Adds plain, unselected connections for every group except the selected one. An edge
        /// whose source operator comes before the selected operation goes between the source and
        /// projection trees. An edge from the selected operation itself goes between the projection
        /// and result trees. Edges from later operators are skipped.
        /// </summary>
        private void AddConnectionsForNotSelectedGroups(IEnumerable<FlowGraphGroup> groups, IList<WatchTreeNodesConnection> sourceToProjectionConnections, IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            var selectedOperationIndex = ExpressionResultsViewModel.SelectedPart.OperationIndex;
            foreach (var group in groups)
            {
                foreach (var pairInGroup in group)
                {
                    if (pairInGroup.SourceNodeIdentifier.OperatorIndex < selectedOperationIndex)
                    {
                        sourceToProjectionConnections.Add(new WatchTreeNodesConnection(ExpressionResultsViewModel.SourceTreeViewModel.Root.Children[pairInGroup.SourceNodeIdentifier.IndexInOperatorLambda], pairInGroup.SourceNodeIdentifier.IndexInOperatorLambda,
                            ExpressionResultsViewModel.ProjectionTreeViewModel.Root.Children[pairInGroup.TargetNodeIdentifier.IndexInOperatorLambda], pairInGroup.TargetNodeIdentifier.IndexInOperatorLambda, false, false));
                    }
                    else if (pairInGroup.SourceNodeIdentifier.OperatorIndex == selectedOperationIndex)
                    {
                        projectionToDestinationConnections.Add(new WatchTreeNodesConnection(ExpressionResultsViewModel.ProjectionTreeViewModel.Root.Children[pairInGroup.SourceNodeIdentifier.IndexInOperatorLambda], pairInGroup.SourceNodeIdentifier.IndexInOperatorLambda,
                            ExpressionResultsViewModel.DestinationTreeViewModel.Root.Children[pairInGroup.TargetNodeIdentifier.IndexInOperatorLambda], pairInGroup.TargetNodeIdentifier.IndexInOperatorLambda, false, false));
                    }
                }
            }
        }

        /// <summary>
        /// Resolves the produced index to a graph identifier and returns without change if there is
        /// none. It then draws the other groups, visualizes the selected group from the result
        /// side, and replaces both connection collections.
        /// </summary>
        protected override void SetProducedSelectionInternal(int producedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            var producedNodeIdentifier = ExpressionResultsViewModel.GraphAnalyzer.GetProducedNodeIdentifier(ExpressionResultsViewModel.SelectedPart.OperationIndex, producedIndex);
            if (producedNodeIdentifier == null)
                return;
            var allGroups = ExpressionResultsViewModel.GraphAnalyzer.GetAllGroups(ExpressionResultsViewModel.SelectedPart.OperationIndex);
            var groupWithSelectedItem = GetFlowGraphGroupWithSelectedNodeIdentifier(allGroups, producedNodeIdentifier);

            var sourceToProjectionConnections = new List<WatchTreeNodesConnection>();
            var projectionToDestinationConnections = new List<WatchTreeNodesConnection>();

            AddConnectionsForNotSelectedGroups(allGroups.Except(new[] { groupWithSelectedItem }), sourceToProjectionConnections, projectionToDestinationConnections);

            VisualizeSelectedGroupByProducedIdentifier(groupWithSelectedItem, producedNodeIdentifier, sourceToProjectionConnections, projectionToDestinationConnections);

            ExpressionResultsViewModel.SourceToProjectionConnections = new ObservableCollection<WatchTreeNodesConnection>(sourceToProjectionConnections);
            ExpressionResultsViewModel.ProjectionToDestinationConnections = new ObservableCollection<WatchTreeNodesConnection>(projectionToDestinationConnections);
        }

        /// <summary>
        /// Highlights from a clicked result item, tracing backwards. It takes the first projected
        /// item that produces it, then the first consumed item that feeds that projected item. The
        /// group needs both lambda levels; with fewer, nothing is drawn for it.
        /// </summary>
        private void VisualizeSelectedGroupByProducedIdentifier(FlowGraphGroup groupWithSelectedItem, NodeIdentifier producedNodeIdentifier, IList<WatchTreeNodesConnection> sourceToProjectionConnections,
                                                                IList<WatchTreeNodesConnection> projectionToDestinationConnections)
        {
            // no selection
            if (groupWithSelectedItem == null)
            {
                // The caller has already rejected a null identifier, so the result count here is
                // 1.
                ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = producedNodeIdentifier?.IndexInOperatorLambda != null ? 1 : 0;
                ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = 0;
                ExpressionResultsViewModel.SelectedSourceTreeItemsCount = 0;

                HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, new int[] { producedNodeIdentifier.IndexInOperatorLambda });
                HighlightNodes(ExpressionResultsViewModel.ProjectionTreeViewModel, new int[] { });
                HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, new int[] { });

                SelectNode(ExpressionResultsViewModel.DestinationTreeViewModel, producedNodeIdentifier.IndexInOperatorLambda);
                SelectNode(ExpressionResultsViewModel.ProjectionTreeViewModel, null);
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, null);

                // With no group, no consumed index is sent; the produced identifier and its index
                // fill the other two arguments.
                ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(null, producedNodeIdentifier, producedNodeIdentifier?.IndexInOperatorLambda);

                return;
            }

            var selectedFlowGraphItemsGroups = GetFlowGraphGoupItemsGroupByLambdaIdentifier(groupWithSelectedItem);

            if (selectedFlowGraphItemsGroups.Count < 2)
                return;

            var projectedNodeIdentifier = GetFirstConnectedProjectionNodeIdentifierByProducedIdentifier(producedNodeIdentifier, selectedFlowGraphItemsGroups);

            // The result side is drawn first because the projected node it chooses is what the
            // source-side lookup depends on.
            AddConnectionFromProjectionToDestinationTreeForSelectedGraph(selectedFlowGraphItemsGroups, projectedNodeIdentifier, producedNodeIdentifier, projectionToDestinationConnections);

            var consumedNodeIdentifier = GetFirstConnectedConsumedNodeIdentifierByProjectedIdentifier(projectedNodeIdentifier, selectedFlowGraphItemsGroups);
            AddConnectionFromSourceToProjectionTreeForSelectedGraph(consumedNodeIdentifier, selectedFlowGraphItemsGroups, projectedNodeIdentifier, sourceToProjectionConnections);

            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedNodeIdentifier?.IndexInOperatorLambda, producedNodeIdentifier, producedNodeIdentifier?.IndexInOperatorLambda);
        }

        /// <summary>
        /// Returns true while any of the three tree view models is still null, and false once all
        /// three exist.
        /// </summary>
        protected override bool ShouldDifferedSelection()
        {
            if (ExpressionResultsViewModel.SourceTreeViewModel == null || ExpressionResultsViewModel.ProjectionTreeViewModel == null ||
                ExpressionResultsViewModel.DestinationTreeViewModel == null)
            {
                return true;
            }

            return false;
        }
    }
}
