/*
 * Shared MEF export that opens a LINQ part's data tip. It first tries to place the tip from the
 * operator's syntax node, falling back to the given screen point. It then asks PartDataTipService
 * to show a new view model. Once the window exists, it lets the position calculator adjust it.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Input;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Hud.PartDataTip;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Themes;

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// Opens the data tip of a LINQ operator beside the code of its query.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentPartDataTipWindowFactory
    {
        /// <summary>
        /// Passed to TryShowDataTip as the aura size around the tip.
        /// </summary>
        private const int AuraSize = 20;

        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFlowExecutionService _flowExecutionService;
        private readonly IDataTipPositionCalculator _positionCalculator;
        private readonly IThemingManager _themingManager;

        /// <summary>
        /// Any exception during construction is logged without showing the error UI, so MEF
        /// composition does not fail; the fields may then be left unset.
        /// </summary>
        [ImportingConstructor]
        public FluentPartDataTipWindowFactory(IFluentExpressionOrchestrator fluentOrchestrator, IFlowExecutionService flowExecutionService,
            IDataTipPositionCalculator positionCalculator, IThemingManager themingManager)
        {
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _flowExecutionService = flowExecutionService;
                _positionCalculator = positionCalculator;
                _themingManager = themingManager;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        /// <returns>Whether a data tip was opened (false when one is open already or should not reopen).</returns>
        public bool ShowWindow(FluentPart fluentPart, FrameworkElement associatedObject, Point windowLeftTopLinePositionInScreenCoordinates,
            Func<Key, bool> handleKeyPressed, Func<bool> allowClosing, Action onClosed)
        {
            // Without a part or a host element there is nothing to attach the tip to.
            if (fluentPart == null || associatedObject == null)
            {
                return false;
            }

            // The node covers the operator's name and arguments. It is null when the part has no
            // visualization target or that target is a token.
            var operatorNode = fluentPart.InvocationNameAndParametersVisualizationTarget?.SyntaxNodeOrToken.AsNode();
            var position = windowLeftTopLinePositionInScreenCoordinates;
            // The calculated point replaces the given one only when the calculator succeeds.
            if (operatorNode != null && _positionCalculator.TryCalculateDataTipPositionForNode(operatorNode, windowLeftTopLinePositionInScreenCoordinates, out var calculatedPosition))
            {
                position = calculatedPosition;
            }

            // Each opening gets a new view model, so cached values are computed afresh.
            var viewModel = new FluentPartDataTipViewModel(fluentPart, _fluentOrchestrator, _flowExecutionService);
            // False when the service declines to show the tip, e.g. because one is already open.
            if (!PartDataTipService.TryShowDataTip<FluentPartDataTipWindow>(viewModel, AuraSize, position, allowClosing, handleKeyPressed, onClosed, _themingManager))
            {
                return false;
            }

            // The adjustment needs the window that now exists, so it runs only after
            // TryShowDataTip succeeded.
            if (operatorNode != null)
            {
                _positionCalculator.TryFixWindowPossitionIfNeeded(operatorNode, PartDataTipService.Window);
            }

            return true;
        }
    }
}
