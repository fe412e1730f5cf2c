/*
 * Keeps an operator part's execution values in the source watch control only, and sets the
 * projection and destination controls to the placeholder value. ShowResults fetches the selected
 * part's values from the flow execution service and picks a layout from how many come back. A
 * click on a source node becomes a child index. Consumed and produced selections then clear source
 * highlights, select that child and pass the index, plus the graph analyzer's node identifier, to
 * the orchestrator. Selection waits while the source tree view model is null.
 */
using System.Linq;
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    internal class ConsumedResultsState : OperationResultsBaseState
    {
        public ConsumedResultsState(FluentExpressionResultsViewModel expressionResultsViewModel) : base(expressionResultsViewModel)
        {
        }

        public override void ShowResults()
        {
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            var results = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(ExpressionResultsViewModel.SelectedPart);
            // Projection and destination are set to the placeholder before branching, so every
            // count below leaves them empty.
            ExpressionResultsViewModel.ValuesToShowInProjectionWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
            // One value is just the source collection, renamed "Source" for the watch control,
            // with no scalar line.
            if (1 == results.Length)
            {
                var source = results[0].ChangeDisplayName("Source");
                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new IDataValue[] { source };
                ExpressionResultsViewModel.ScalarResults = null;
                ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.Source;
            }
            else if (2 == results.Length)
            {
                // Two values mean source plus a scalar: the scalar text is the first data member's
                // primitive value of results[1], or null when results[1] has no data members.
                var source = results[0].ChangeDisplayName("Source");
                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new IDataValue[] { source };
                ExpressionResultsViewModel.ScalarResults =
                    results[1].DataMembers.ToList().FirstOrDefault()?.PrimitiveValue.ToString();
                ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceWithOneResults;
            }
            else if (3 == results.Length)
            {
                var source = results[0].ChangeDisplayName("Source");
                // With three values, results[1] is shown as a second source entry. If its first
                // data member is a bool, it is drawn red/green, otherwise normally; the scalar
                // then comes from results[2].
                var sourceWithSelectedValuesHighlighted =
                    results[1].ChangeSpecializedDataValue(GetSpecializedDataValue(results[1]));
                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl =
                    new IDataValue[] { source, sourceWithSelectedValuesHighlighted };
                ExpressionResultsViewModel.ScalarResults =
                    results[2].DataMembers.ToList().FirstOrDefault()?.PrimitiveValue.ToString();
                ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceWithOneResults;
            }
            else if (3 < results.Length)
            {
                // More than three values is logged and treated like an empty result.
                Logger.SolvaVex.Warn(string.Format("When showing results in Fluent Tool Window, we got {0} data values from debuggee. (more than 3 data values)", results.Length));
                ClearData();
            }
            else
            {
                // Zero values, and the case above, reset only the source watch and the scalar and
                // keep the current ResultDisplayType.
                ClearData();
            }
        }

        public override void OnSourceNodeSelected(object node)
        {
            // GetNodeIndex gives null when no part is selected or the node is not an
            // ExpressionTreeNode, and the click is then ignored.
            var index = GetNodeIndex(node);
            if(index == null)
                return;
            SetConsumedSelectionInternal(index.Value);
        }

        protected override void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // Called with no indexes, HighlightNodes turns highlighting off on every source child,
            // so only the selection marks the node.
            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel);
            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, consumedIndex);
            var consumedNodeIdentifier =
                ExpressionResultsViewModel.GraphAnalyzer.GetConsumedNodeIdentifier(
                    ExpressionResultsViewModel.SelectedPart.OperationIndex, consumedIndex);
            // The same index is passed as both the first and last argument, since here the
            // consumed index is also the position in the source tree.
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(consumedIndex, consumedNodeIdentifier, consumedIndex);
        }

        public override void UpdateSelectionBySelectedPart()
        {
            // Only DestinationIndex is checked, and it picks a child of the source tree, because
            // this state has no destination tree of its own.
            if (ExpressionResultsViewModel.SelectedPart.DestinationIndex != null)
            {
                SelectNode(ExpressionResultsViewModel.SourceTreeViewModel,
                    ExpressionResultsViewModel.SelectedPart.DestinationIndex.Value);
            }
        }

        public override void ClearData()
        {
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ScalarResults = null;
        }
        
        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            return null;
        }

        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return null;
        }

        public override void OnDestinationNodeSelected(object node)
        {

        }

        public override void OnProjectedNodeSelected(object node)
        {

        }

        protected override void SetProducedSelectionInternal(int producedIndex,
            NavigationVisualizationInfo navigationInfo = null)
        {
            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel);
            SelectNode(ExpressionResultsViewModel.SourceTreeViewModel, producedIndex);
            var producedNodeIdentifier =
                ExpressionResultsViewModel.GraphAnalyzer.GetProducedNodeIdentifier(
                    ExpressionResultsViewModel.SelectedPart.OperationIndex, producedIndex);
            ExpressionResultsViewModel.FluentOrchestrator.UpdateSelectedIndexesForSelectedPart(producedIndex, producedNodeIdentifier, producedIndex);
        }

        protected override bool ShouldDifferedSelection()
        {
            // A null source tree means a selection request is stored and replayed by
            // SetSelectionDifferedExecution once the tree exists.
            if (ExpressionResultsViewModel.SourceTreeViewModel == null)
                return true;
            return false;
        }

    }
}
