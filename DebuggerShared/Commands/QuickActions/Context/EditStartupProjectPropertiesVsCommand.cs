/*
 * Exposes the edit-startup-project-properties command as a shared, MEF-exported VsDesignCommand
 * bound to the DTE debugger. It reports a fixed telemetry action and enables itself only when the
 * IDE version read from the injected properties service is recent enough.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Services.Telemetries;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Commands.QuickActions.Context
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class EditStartupProjectPropertiesVsCommand : VsDesignCommand
    {
        private readonly IVsProperties _vsProperties;

        [ImportingConstructor]
        public EditStartupProjectPropertiesVsCommand(IVsProperties vsProperties) : base(VisualStudioServices.DteDebugger)
        {
            try
            {
                _vsProperties = vsProperties;
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", e);
            }
        }

        protected override VsCommandIdentifier Command => Consts.CmdStartupProjectProperties;

        public override TelemetryAction GetTelemetryAction(VsCommandContextData context)
        {
            // The context is ignored, so every execution reports the same telemetry action.
            return TelemetryAction.FeatureEditStartupProjectProperties;
        }

        protected override bool CanExecuteImpl(VsCommandContextData context)
        {
            // The version check runs first and short-circuits, so the base checks run only when
            // the major version is 11 or higher.
            return _vsProperties.Version.Major >= 11 && base.CanExecuteImpl(context);
        }
    }
}
