/*
 * Step-into-specific action for the caret context. It checks Visual Studio's own
 * step-into-specific command for availability, runs it, and records FeatureStepIntoSpecific
 * telemetry.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Commands;
using DebuggerShared.ContextActions;
using DebuggerShared.Services;
using EnvDTE;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class StepIntoSpecificQuickActionCommand : OzCommand<CaretContextData>
    {
        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.FeatureStepIntoSpecific;
        }

        /// <summary>
        /// Looked up once, by GUID and index, when MEF constructs the shared instance, so the DTE
        /// must be reachable by then.
        /// </summary>
        private readonly Command _stepIntoSpecificCommand =
           VisualStudioServices.Dte.Commands.Item(Consts.CmdStepIntoSpecific.GUID, Consts.CmdStepIntoSpecific.Index);

        protected override bool CanExecuteImpl(CaretContextData context)
        {
            // Availability is queried live on each call, and the caret must also be on the current
            // instruction.
            return context.CaretOnCurrentInstruction && _stepIntoSpecificCommand.IsAvailable;
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            try
            {
                // A failure is wrapped with the command identifier and rethrown for
                // OzCommand.Execute to log.
                VisualStudioServices.ExecuteCommand(Consts.CmdStepIntoSpecific);
            }
            catch (Exception exc)
            {
                throw new ApplicationException("Failed to run Visual Studio command: " + Consts.CmdStepIntoSpecific, exc);
            }
        }
    }
}
