/*
 * Run-to-this-line action for the caret context. It forwards to Visual Studio's run-to-cursor
 * command and is enabled in break or design mode while the caret sits inside an executable block.
 */
using EnvDTE;
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Extension_Methods;
using SolvaVex.Infrastructure.Common;
using DebuggerShared.Services;
using DebuggerShared.Commands;
using DebuggerShared.ContextActions;
using SafeDebuggerShared.Services.Telemetries;


namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class RunToThisLineQuickActionCommand : OzCommand<CaretContextData>
    {
        public override TelemetryAction GetTelemetryAction(CaretContextData context)
        {
            return TelemetryAction.FeatureRunToThisLine;
        }

        protected override bool CanExecuteImpl(CaretContextData context)
        {
            // Run mode is excluded, and a caret outside an executable block disables the action in
            // either accepted mode.
            return context.Mode.In(new[] { dbgDebugMode.dbgBreakMode, dbgDebugMode.dbgDesignMode }) &&
                    context.IsInsideExecutableBlock;
        }

        protected override void ExecuteImpl(CaretContextData context)
        {
            try
            {
                // A failure is rewrapped with the command identifier and rethrown, and
                // OzCommand.Execute then logs it.
                VisualStudioServices.ExecuteCommand(Consts.CmdRunToCursor);
            }
            catch (Exception exc)
            {
                throw new ApplicationException("Failed to run Visual Studio command: " + Consts.CmdRunToCursor, exc);
            }
        }
    }
}
