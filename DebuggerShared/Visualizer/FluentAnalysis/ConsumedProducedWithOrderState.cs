/*
 * Shows a part's results when the operation also reports the order of its results, and keeps the
 * consumed/produced selection and connection logic of the base class. ShowResults expects exactly
 * four values: source, consumed, result order and result.
 */
using DebuggerShared.Visualizer.WatchTree.Model;
using SolvaVex.Infrastructure.Common.Services;
using ProfilingServerShared;
using System.Linq;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    internal class ConsumedProducedWithOrderState : ConsumedProducedResultsState
    {

        /// <summary>
        /// Display name given to the result-order value in the destination tree.
        /// </summary>
        public const string ResultOrderColumnTitle = "ResultOrder";

        public ConsumedProducedWithOrderState(FluentExpressionResultsViewModel expressionResultsViewModel)
            : base(expressionResultsViewModel)
        {
        }

        public override void ShowResults()
        {
            ExpressionResultsViewModel.SelectedSourceTreeItemsCount = null;
            ExpressionResultsViewModel.SelectedDestinationTreeItemsCount = null;

            var expressionResults = ExpressionResultsViewModel.FlowExecutionService.GetPartExecutionResult(ExpressionResultsViewModel.SelectedPart);

            // Source and consumed go to the source tree; the consumed value is specialized as in
            // the base state.
            if (expressionResults.Length == 4)
            {

                var source = expressionResults[0].ChangeDisplayName("Source");
                var consumed = expressionResults[1].ChangeSpecializedDataValue(GetSpecializedDataValue(expressionResults[1]));
                var resultOrder = expressionResults[2].ChangeDisplayName(ResultOrderColumnTitle);
                var result = expressionResults[3].ChangeDisplayName("Result");

                var operationBehavior = ExpressionResultsViewModel.GraphAnalyzer.GetOperatorRepresentation(ExpressionResultsViewModel.SelectedPart.OperationIndex);

                ExpressionResultsViewModel.ValuesToShowInSourceWatchControl = new IDataValue[] { source, consumed };

                // When the operator threw, the result order is left out and only the result is
                // shown.
                if (operationBehavior.ExceptionThrown)
                {
                    ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new IDataValue[] { result };
                }
                else
                {
                    ExpressionResultsViewModel.ValuesToShowInDestinationWatchControl = new IDataValue[] { result, resultOrder };
                }
            }
            else if (expressionResults.Length != 0 &&
                expressionResults.Length != 4)
            {
                Logger.SolvaVex.Warn($"When showing results in Fluent Tool Window, we got {expressionResults.Length} data values from debuggee. (need to be 4 values)");
                ClearData();
            }
            else
            {
                ClearData();
            }
            // Set on every path, in place of the SourceWithResults type used by the base state.
            ExpressionResultsViewModel.ResultDisplayType = FluentExpressionResultDisplayType.OrderedSourceWithResults;
        }
    }
}
