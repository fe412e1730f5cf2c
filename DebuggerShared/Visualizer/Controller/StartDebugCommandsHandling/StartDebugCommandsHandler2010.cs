/*
 * Records a telemetry action for the chosen mode, enhanced or standard, whenever one of the base
 * class's start or step commands is about to run while the debugger is in design mode. The base
 * constructor makes the subscription, so Start does nothing.
 */
using System;
using DebuggerShared.Package;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SafeDebuggerShared.Services.Telemetries;
using EnvDTE;

namespace DebuggerShared.Visualizer.Controller.StartDebugCommandsHandling
{


    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    class StartDebugCommandsHandler2010 : StartDebugCommandsHandlerBase, IStartable
    {
        [System.ComponentModel.Composition.ImportingConstructor]
        public StartDebugCommandsHandler2010(IVsProperties vsProperties)
            : base()
        {
        }

        protected override void OnBeforeStartDebugging(object sender, BeforeCommandExecutionEventArg e)
        {
            try
            {
                // Commands issued during a running session are not counted; only a start from
                // design mode is.
                if (VisualStudioServices.DteDebugger.CurrentMode == dbgDebugMode.dbgDesignMode)
                {

                    CompositeTelemetryService.Instance.TrackAction(ElviRioSettings.Default.SolvaVexMode == SolvaVexMode.Enhanced ? TelemetryAction.FeatureEnhancedMode : TelemetryAction.FeatureStandardMode);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here and do not leave this handler.
                ErrorNotificationLogger.LogException(ex);
            }
        }

        public void Start()
        {
        }

        public bool CanWaitForIdle
        {
            get { return false; }
        }
    }
}
