/*
 * Design-mode-only command that runs Visual Studio's start-new-instance command and records the
 * FeatureStartDebuggingThisProject telemetry action.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Commands;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Infrastructure.Common;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class StartDebuggingThisProjectVsCommand : VsDesignCommand
    {
        public StartDebuggingThisProjectVsCommand()
            : base(VisualStudioServices.DteDebugger)
        {
        }

        protected override VsCommandIdentifier Command
        {
            // VsCommand.ExecuteImpl reads this on each execution, and again for the error message
            // if the execution fails.
            get { return Consts.CmdStartNewInstance; }
        }

        public override TelemetryAction GetTelemetryAction(VsCommandContextData context)
        {
            return TelemetryAction.FeatureStartDebuggingThisProject;
        }
    }
}
