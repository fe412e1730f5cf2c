/*
 * Shows results across a range of operations between the selected and the pinned part. The left
 * pane holds the first value of the earlier part's result and the right pane the last value of the
 * later part's result. Picking an item on either side walks the graph analyzer operation by
 * operation to the linked items on the other side, then highlights both sets. Selection is
 * deferred until both tree view models exist.
 */
using System;
using System.Linq;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Results over several operations, from the selected part to the pinned one: the items the earlier of them
    /// consumed on the left, the items the later one produced on the right, an item on one side leading through
    /// every operation between them to the items it became (or came from) on the other.
    /// </summary>
    internal class MultipleOperationsResultsState : OperationResultsBaseState
    {
        /// <summary>
        /// Min and max make the range the same whichever of the selected or pinned part comes
        /// first.
        /// </summary>
        private readonly int _firstOperationIndex;
        private readonly int _lastOperationIndex;

        public MultipleOperationsResultsState(FluentExpressionResultsViewModel expressionResultsViewModel, int selectedOperationIndex, int pinnedOperationIndex)
            : base(expressionResultsViewModel)
        {
            _firstOperationIndex = Math.Min(selectedOperationIndex, pinnedOperationIndex);
            _lastOperationIndex = Math.Max(selectedOperationIndex, pinnedOperationIndex);
        }

        /// <summary>
        /// The operation whose produced items are the ones shown on the left (the source produces what it consumes).
        /// </summary>
        private int SourceOperationIndex => Math.Max(_firstOperationIndex - 1, 0);

        public override void ShowResults()
        {
            // The counts stay null until an item is picked.
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;

            var parts = ExpressionResultsViewModel.FluentPartState.SelectedInvocationParts.ToList();
            var firstPart = parts.FirstOrDefault(p => p.OperationIndex == _firstOperationIndex);
            var lastPart = parts.FirstOrDefault(p => p.OperationIndex == _lastOperationIndex);
            // If either end of the range is missing from the selected invocation's parts, both
            // panes are emptied.
            if (firstPart == null || lastPart == null)
            {
                ClearData();
                return;
            }

            var firstResults = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(firstPart);
            var lastResults = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(lastPart);
            // Results with fewer than two values cannot supply both a source and a result value,
            // so both panes are cleared.
            if (firstResults.Length < 2 || lastResults.Length < 2)
            {
                ClearData();
                return;
            }

            // Renaming gives the panes the fixed captions "Source" and "Result".
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new IDataValue[] { firstResults[0].ChangeDisplayName("Source") };
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new IDataValue[] { lastResults[lastResults.Length - 1].ChangeDisplayName("Result") };
            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.SourceWithResults;
        }

        public override void OnSourceNodeSelected(object node)
        {
            // Nodes that carry no index are ignored.
            var index = GetNodeIndex(node);
            if (index != null)
            {
                SetConsumedSelectionInternal(index.Value);
            }
        }

        /// <summary>
        /// This state has no projection pane, so a projected node does nothing.
        /// </summary>
        public override void OnProjectedNodeSelected(object node)
        {
        }

        public override void OnDestinationNodeSelected(object node)
        {
            var index = GetNodeIndex(node);
            if (index != null)
            {
                SetProducedSelectionInternal(index.Value);
            }
        }

        public override void ClearData()
        {
            ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = EmptyDataValueForeWatchControl;
            ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = EmptyDataValueForeWatchControl;
        }

        /// <summary>
        /// No navigation info is offered across several operations.
        /// </summary>
        internal override NavigationVisualizationInfo GetConsumedNavigationInfo()
        {
            return null;
        }

        internal override NavigationVisualizationInfo GetProducedNavigationInfo()
        {
            return null;
        }

        protected override void SetConsumedSelectionInternal(int consumedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // The walk starts from the picked index alone.
            var produced = new[] { consumedIndex };
            // The walk runs forward from SourceOperationIndex. With first=2 and last=4,
            // SourceOperationIndex is 1 and operations 1, 2 and 3 are followed. With first=0, it
            // starts at 0.
            for (var operationIndex = SourceOperationIndex; operationIndex < _lastOperationIndex; operationIndex++)
            {
                var fromOperation = operationIndex;
                // Distinct merges items that several sources lead to. If an index produces
                // nothing, the set becomes empty and stays empty.
                produced = produced.SelectMany(i => ExpressionResultsViewModel.GraphAnalyzer.GetProducedIndexes(fromOperation, i)).Distinct().ToArray();
            }

            ShowSelection(new[] { consumedIndex }, produced);
        }

        protected override void SetProducedSelectionInternal(int producedIndex, NavigationVisualizationInfo navigationInfo = null)
        {
            // The walk starts from the picked produced index alone.
            var consumed = new[] { producedIndex };
            // The walk runs backward from the last operation down to SourceOperationIndex + 1.
            // With first=2 and last=4, that is operations 4, 3 and 2, mirroring the forward walk.
            for (var operationIndex = _lastOperationIndex; operationIndex > SourceOperationIndex; operationIndex--)
            {
                var fromOperation = operationIndex;
                consumed = consumed.SelectMany(i => ExpressionResultsViewModel.GraphAnalyzer.GetConsumedIndexes(fromOperation, i)).Distinct().ToArray();
            }

            ShowSelection(consumed, new[] { producedIndex });
        }

        protected override bool ShouldDifferedSelection()
        {
            // The selection waits while either tree view model is null.
            return ExpressionResultsViewModel.SourceTreeViewModel == null || ExpressionResultsViewModel.DestinationTreeViewModel == null;
        }

        private void ShowSelection(int[] consumedIndexes, int[] producedIndexes)
        {
            // The counts are set before highlighting, so the panes report how many items each side
            // holds.
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = consumedIndexes.Length;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = producedIndexes.Length;

            HighlightNodes(ExpressionResultsViewModel.SourceTreeViewModel, consumedIndexes);
            HighlightNodes(ExpressionResultsViewModel.DestinationTreeViewModel, producedIndexes);
        }
    }
}
