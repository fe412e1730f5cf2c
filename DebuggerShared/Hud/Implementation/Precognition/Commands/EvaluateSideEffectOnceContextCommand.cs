/*
 * A context command that lets a pending side-effecting call, and any side-effecting calls nested
 * inside its expression, run in the current break state. It is enabled only for a
 * SideEffectCausingValue that has a symbol and is not yet evaluated. Executing it adds the symbol
 * of every side-effecting value whose expression span lies inside the chosen one to the
 * break-state repository, then asks the evaluator to re-evaluate.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Commands.Context;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;

namespace DebuggerShared.Hud.Implementation.Precognition.Commands
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class EvaluateSideEffectOnceContextCommand : ContextCommand
    {
        private readonly BreakStateAllowedSideEffectsMethodRepository _methodRepository;
        private readonly PrecognitionExpressionEvaluator _precognitionExpressionEvaluator;
        private readonly CompleteExpressionViewModelRepository _viewModelsRepository;

        [ImportingConstructor]
        public EvaluateSideEffectOnceContextCommand(BreakStateAllowedSideEffectsMethodRepository methodRepository,
            PrecognitionExpressionEvaluator precognitionExpressionEvaluator,
            CompleteExpressionViewModelRepository viewModelsRepository)
        {
            // An exception here is logged without showing the error UI, so it does not fail
            // composition.
            try
            {

                _methodRepository = methodRepository;
                _precognitionExpressionEvaluator = precognitionExpressionEvaluator;
                _viewModelsRepository = viewModelsRepository;
            }
            catch (Exception exp)
            {
                ErrorNotificationLogger
                    .LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exp);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.EvaluateSideEffectOnce;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            var valueWithSideEffect = context.Value as SideEffectCausingValue;
            return valueWithSideEffect != null &&
                   valueWithSideEffect.Symbol != null &&
                   !valueWithSideEffect.IsEvaluated;
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            var viewModel = _viewModelsRepository.ActiveVisualizationViewModel;
            // First throws InvalidOperationException if no presented value equals the context
            // value. The span of the first match becomes the region to refresh.
            var spanToRefresh = viewModel.ValuesPresented.First(v => v.Value == context.Value).Expression.Span;

            // Example: choosing an outer call that spans 10–40 selects that call itself and also
            // an inner side-effecting call at 20–30, because its span is contained. Values outside
            // the span, or values that are not a SideEffectCausingValue, are skipped.
            var symbolsToRefresh = viewModel.ValuesPresented
                .Where(v => spanToRefresh.Contains(v.Expression.Span))
                .Select(v => v.Value)
                .OfType<SideEffectCausingValue>();
            foreach (var side in symbolsToRefresh)
            {
                _methodRepository.Add(side.Symbol);
            }

            // Re-evaluation is requested only after the loop, so it runs once and every collected
            // symbol is already in the repository.
            _precognitionExpressionEvaluator.RequestReEvaluation();
        }
    }
}
