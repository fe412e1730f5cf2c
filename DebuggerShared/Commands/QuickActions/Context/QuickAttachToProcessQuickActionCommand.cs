/*
 * Quick-attach action for the caret context. It is enabled only in design mode, runs a SolvaVex
 * command found by id through the DTE, and records the ShowQuickAttachDialog telemetry action.
 */
using System;
using System.ComponentModel.Composition;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Services;
using EnvDTE;
using DebuggerShared.Commands;
using DebuggerShared.ContextActions;
using DebuggerShared.Package;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class QuickAttachToProcessQuickActionCommand
        : OzCommand<CaretContextData>
    {
        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.ShowQuickAttachDialog;
        }

        protected override bool CanExecuteImpl(CaretContextData context)
        {
            return context.Mode == dbgDebugMode.dbgDesignMode;
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            try
            {
                // The command runs by name with an empty argument string. The catch resolves the
                // name again so that its message names the same command.
                VisualStudioServices.Dte.ExecuteCommand(SolvaVexCommands.GetSolvaVexCommandById(1024).Name, "");
            }
            catch (Exception exc)
            {
                throw new ApplicationException("Failed to run Visual Studio command: " + SolvaVexCommands.GetSolvaVexCommandById(1024).Name, exc);
            }
        }
    }
}
