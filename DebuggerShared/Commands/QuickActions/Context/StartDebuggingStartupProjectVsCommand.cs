/*
 * Binds Visual Studio's start-debugging command to VsDesignCommand, so it is offered only in
 * design mode and runs through VisualStudioServices.ExecuteCommand.
 */
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Commands;
using SolvaVex.Infrastructure.Common;
using SafeDebuggerShared.Services.Telemetries;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class StartDebuggingStartupProjectVsCommand : VsDesignCommand
    {
        /// <summary>
        /// The DTE debugger is read once, at construction, and kept for every later mode check.
        /// </summary>
        public StartDebuggingStartupProjectVsCommand()
            : base(VisualStudioServices.DteDebugger)
        {
        }

        protected override VsCommandIdentifier Command
        {
            get { return Consts.CmdStartDebugging; }
        }

        public override TelemetryAction GetTelemetryAction(VsCommandContextData context)
        {
            return TelemetryAction.FeatureStartDebuggingStartupProjects;
        }
    }
}
