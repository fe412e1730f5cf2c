/*
 * Show-next-statement action. In break mode it runs Visual Studio's show-next-statement command
 * and records the FeatureShowNextStatement telemetry action.
 */
using EnvDTE;
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Commands;
using DebuggerShared.ContextActions;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ShowNextStatementQuickActionCommand : OzCommand<CaretContextData>
    {
        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.FeatureShowNextStatement;
        }

        protected override bool CanExecuteImpl(CaretContextData context)
        {
            // It is disabled outside break mode and when the caret already lies in the debugged
            // context.
            return context.Mode == dbgDebugMode.dbgBreakMode && !context.CaretInDebuggedContext;
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            try
            {
                // Errors are rethrown as an ApplicationException naming the command, and
                // OzCommand.Execute logs them.
                VisualStudioServices.ExecuteCommand(Consts.CmdShowNextStatement);
            }
            catch (Exception exc)
            {
                throw new ApplicationException("Failed to run Visual Studio command: " + Consts.CmdShowNextStatement, exc);
            }
        }
    }
}
