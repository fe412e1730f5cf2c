/*
 * Supplies the adornment drawn between lines under a LINQ part. For each visualization target it
 * pairs a new FluentExpressionPartView with a view model built for the part in the shared part
 * state whose target with end text span equals the given one. The orchestrator, part state and
 * three commands arrive through MEF and are handed on to every view model it creates.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using DebuggerShared.Commands.FluentAnalysis;
using DebuggerShared.Hud.Implementation.Identifier;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// Builds the counter under a LINQ operator: a FluentExpressionPartView over the part the target stands for.
    /// </summary>
    [Export]
    internal class FluentExpressionPartAdornmentFactory : InterlineAnnotationAdornmentFactory
    {
        private readonly IFluentExpressionOrchestrator _fluentOrchestrator;
        private readonly IFluentPartState _fluentPartState;
        private readonly SelectPartCommand _selectPartCommand;
        private readonly ShowNextPartAnnotationCommand _showNextPartAnnotationCommand;
        private readonly ShowPreviousPartAnnotationCommand _showPreviousPartAnnotationCommand;

        [ImportingConstructor]
        public FluentExpressionPartAdornmentFactory(IFluentExpressionOrchestrator fluentOrchestrator, IFluentPartState fluentPartState,
            SelectPartCommand selectPartCommand, ShowNextPartAnnotationCommand showNextPartAnnotationCommand,
            ShowPreviousPartAnnotationCommand showPreviousPartAnnotationCommand)
        {
            // Any exception is logged without showing UI, so composition of the part does not
            // fail; a field left unassigned then stays null.
            try
            {
                _fluentOrchestrator = fluentOrchestrator;
                _fluentPartState = fluentPartState;
                _selectPartCommand = selectPartCommand;
                _showNextPartAnnotationCommand = showNextPartAnnotationCommand;
                _showPreviousPartAnnotationCommand = showPreviousPartAnnotationCommand;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override FrameworkElement CreateView() => new FluentExpressionPartView();

        /// <summary>
        /// First throws when no part has an equal target, so a target must come from the current
        /// part state rather than from an earlier analysis.
        /// </summary>
        protected override ObservableObject CreateViewModel(VisualizationTarget visualizationTarget) =>
            new FluentExpressionPartViewModel(
                _fluentPartState.Parts.First(p => Equals(p.OriginalPartVisualizationTargetWithEndTextSpan, visualizationTarget)),
                _fluentOrchestrator, _fluentPartState, _selectPartCommand, _showNextPartAnnotationCommand, _showPreviousPartAnnotationCommand);
    }
}
