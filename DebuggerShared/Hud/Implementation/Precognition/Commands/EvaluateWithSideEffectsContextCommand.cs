/*
 * A context command that asks the precognition evaluator for an evaluation that is allowed to
 * cause side effects. Its enablement test matches the evaluate-once command: a
 * SideEffectCausingValue with a symbol that is not yet evaluated. Unlike that command, it records
 * no symbols in any repository before making its request.
 */
using System;
using System.ComponentModel.Composition;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Commands.Context;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Controller;

namespace DebuggerShared.Hud.Implementation.Precognition.Commands
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class EvaluateWithSideEffectsContextCommand : ContextCommand
    {
        private readonly PrecognitionExpressionEvaluator _precognitionExpressionEvaluator;
        [ImportingConstructor]
        public EvaluateWithSideEffectsContextCommand(PrecognitionExpressionEvaluator precognitionExpressionEvaluator)
        {
            // An exception is logged without the error UI instead of failing composition.
            try
            {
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
            return TelemetryAction.EvaluateWithSideEffects;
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
            // The context is not used here; only CanExecuteImpl inspects it.
            _precognitionExpressionEvaluator.RequestSideAffectingEvaluation();
        }
    }
}
