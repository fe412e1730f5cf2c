/*
 * Supplies the data tip of one LINQ part. It shows the last value of the part's execution result.
 * A node picked in the tip's tree is passed to the orchestrator as the part's destination index,
 * which the other parts then follow.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.WatchTree.Model;
using ProfilingServerShared;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// What the data tip of a LINQ operator shows: the items the operator produced; selecting one makes it the
    /// operator's selected item, which the other parts of the query follow.
    /// </summary>
    internal class FluentPartDataTipViewModel : ObservableObject
    {
        private readonly FluentPart _fluentPart;
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFlowExecutionService _flowExecutionService;
        private IEnumerable<IDataValue> _valuesToShow;
        private ICommand _nodeSelectedCommand;

        public FluentPartDataTipViewModel(FluentPart fluentPart, IFluentExpressionOrchestrator fluentOrchestrator, IFlowExecutionService flowExecutionService)
        {
            _fluentPart = fluentPart;
            _fluentOrchestrator = fluentOrchestrator;
            _flowExecutionService = flowExecutionService;
        }

        public FluentPart FluentPart => _fluentPart;

        /// <summary>
        /// Reverse().Take(1) keeps only the last element of the execution result, or nothing if the
        /// result is empty. The array is cached, so the flow service is queried once per view
        /// model.
        /// </summary>
        public IEnumerable<IDataValue> ValuesToShow => _valuesToShow ??
            (_valuesToShow = _flowExecutionService.GetPartExecutionResult(_fluentPart).Reverse().Take(1).ToArray());

        /// <summary>
        /// Created lazily and reused. Parameters that are not ExpressionTreeNode are ignored.
        /// </summary>
        public ICommand NodeSelectedCommand => _nodeSelectedCommand ??
            (_nodeSelectedCommand = new RelayCommand(param =>
            {
                if (param is ExpressionTreeNode node)
                {
                    // The node's position within its root tree is the item index that the
                    // orchestrator records for this part.
                    _fluentOrchestrator.UpdateDestinationIndex(_fluentPart, node.IndexWithinRoot);
                }
            }));
    }
}
