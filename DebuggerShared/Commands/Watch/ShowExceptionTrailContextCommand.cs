/*
 * Opens the exceptions visualizer for a debugger value whose declared type is Exception or derives
 * from it. It is not offered in the QuickWatch context, nor for type rows, null values, blank
 * values or special member nodes. Running it first builds an ExceptionModel from the value and
 * does nothing if that fails; otherwise it passes the model to ExceptionsVisualizerEngine.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Commands.Context;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ContextMenuProvider.Factory;
using DebuggerShared.Visualizer.Exceptions;
using DebuggerShared.Visualizer.Factory;
using ProfilingServerShared;
using SafeDebuggerShared.Services.Telemetries;
using System;
using DebuggerShared.Roslyn;
using ISolvaVexExceptionDetails = DebuggerShared.Services.Exceptions.ISolvaVexExceptionDetails;

namespace DebuggerShared.Commands.Watch
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowExceptionTrailContextCommand : ContextCommand
    {
        private readonly ExceptionsVisualizerEngine _engine;

        [ImportingConstructor]
        public ShowExceptionTrailContextCommand(ExceptionsVisualizerEngine engine)
        {
            try
            {
                _engine = engine;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        public override TelemetryAction GetTelemetryAction(ExpressionTextAndValue context)
        {
            return TelemetryAction.FeatureExceptionTrail;
        }

        protected override bool CanExecuteImpl(ExpressionTextAndValue etav)
        {
            IDataValue value = etav.Value;
            // QuickWatch is ruled out before the value is inspected, whatever its type.
            if (etav.SolvaVexContext == SolvaVexContext.Quickwatch)
            {
                return false;
            }

            // The special-member test works on the display name, so a row such as a Results View
            // is rejected even when its type would match.
            var specialMemberType = DebugNodeClassifier.GetSpecialMemberType(value.DisplayName);
            if (value.RepresentsType || value.IsNull || value is BlankDataValue || specialMemberType != SpecialNodeType.NotSpecial)
            {
                return false;
            }

            // Derived exception types pass as well, e.g. a declared InvalidOperationException.
            return value.GetDeclaredType().IsOrDerivesFrom(typeof(Exception));
        }

        protected override void ExecuteImpl(ExpressionTextAndValue etav)
        {
            if (!ExceptionModel.TryCreateExceptionModel(etav.Value, out var exceptionModel, out _))
            {
                return;
            }
            _engine.Show(exceptionModel);
        }
    }
}
