/*
 * State for an operator part with nothing to display. Every navigation query returns null, and
 * every node or selection handler does nothing. ShowResults only nulls the three selected-item
 * counts and sets the display type to Empty.
 */
namespace DebuggerShared.Visualizer.FluentAnalysis
{
    internal class NoResultsState : OperationResultsBaseState
    {
        public NoResultsState(FluentExpressionResultsViewModel expressionResultsViewModel) : base(expressionResultsViewModel)
        {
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

        public override void OnSourceNodeSelected(object node)
        {
        }

        protected override void SetConsumedSelectionInternal(int consumedIndex,
            NavigationVisualizationInfo navigationInfo = null)
        {
        }

        protected override void SetProducedSelectionInternal(int producedIndex,
            NavigationVisualizationInfo navigationInfo = null)
        {
        }

        protected override bool ShouldDifferedSelection()
        {
            // Never deferring means a selection request clears any pending deferred action and
            // then calls the empty internal setters.
            return false;
        }

        public override void ShowResults()
        {
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedProjectionTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;

            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.Empty;
        }

        /// <summary>
        /// Leaves every view-model value as it is.
        /// </summary>
        public override void ClearData()
        {
           
        }
    }
}
