/*
 * A context command that adds a method symbol to the user-marked pure repository. It is enabled
 * for a SideEffectCausingValue whose symbol is set and not yet in that repository. This is the
 * opposite of the unmark command's test, so for a given repository state only one of the two is
 * enabled. After adding the symbol, it requests re-evaluation only when the value has not been
 * evaluated yet.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.Commands
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class MarkAsPureContextCommand : ContextCommand
    {
        private readonly UserMarkedPureMethodRepository _methodRepository;
        private readonly PrecognitionExpressionEvaluator _precognitionExpressionEvaluator;

        [ImportingConstructor]
        public MarkAsPureContextCommand(UserMarkedPureMethodRepository methodRepository,
            PrecognitionExpressionEvaluator precognitionExpressionEvaluator)
        {
            // An exception is logged without the error UI instead of failing composition.
            try
            {

                _methodRepository = methodRepository;
                _precognitionExpressionEvaluator = precognitionExpressionEvaluator;
            }
            catch (Exception exp)
            {
                ErrorNotificationLogger
                    .LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", exp);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.MarkMethodAsPure;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue context)
        {
            var valueWithSideEffect = context.Value as SideEffectCausingValue;
            return valueWithSideEffect != null &&
                   valueWithSideEffect.Symbol != null &&
                   !_methodRepository.Contains(valueWithSideEffect.Symbol);
        }

        protected override void ExecuteImpl(ExpressionTextAndValue context)
        {
            ISymbol symbol = ((SideEffectCausingValue) context.Value).Symbol;

            _methodRepository.Add(symbol);

            // A value that is already evaluated is left alone; only a pending value triggers a new
            // evaluation pass.
            if (!((SideEffectCausingValue) context.Value).IsEvaluated)
            {
                _precognitionExpressionEvaluator.RequestReEvaluation();
            }
        }
    }
}
