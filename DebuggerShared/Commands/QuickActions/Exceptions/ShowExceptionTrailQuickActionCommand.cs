/*
 * Offers a break-mode quick action that opens the exception-trail visualizer for the current
 * exception reported by the interceptor. The constructor subscribes to debugger mode changes. On
 * each change where expressions can be evaluated, OnDebuggerModeChanged refreshes the cached
 * _exceptionInScope. CanExecuteImpl and ExecuteImpl both read that cache instead of querying the
 * debugger themselves.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.ContextActions.Exceptions;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Services.EventArgs;
using DebuggerShared.Services.ExceptionInterceptor;
using DebuggerShared.Services.Exceptions;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Visualizer.ContextActions;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Exceptions;

namespace DebuggerShared.Commands.QuickActions.Exceptions
{
    /// <summary>
    /// Opens the exception trail visualizer
    /// </summary>
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class ShowExceptionTrailQuickActionCommand : OzCommand<ExceptionContextData>
    {
        /// <summary>
        /// Cache shared between the event handler and the command methods; null means no current
        /// exception is known.
        /// </summary>
        private ISolvaVexExceptionDetails _exceptionInScope;
        private readonly DebugController _debugController;
        private readonly ExceptionsVisualizerEngine _exceptionsVisualizerEngine;
        private readonly IExceptionInterceptor _exceptionInterceptor;

        [ImportingConstructor]
        public ShowExceptionTrailQuickActionCommand(
            DebugController debugController,
            ExceptionsVisualizerEngine exceptionsVisualizerEngine,
            ExceptionInterceptorFactory exceptionInterceptorFactory)
        {
            try
            {
                _debugController = debugController;
                _exceptionsVisualizerEngine = exceptionsVisualizerEngine;
                // The interceptor is taken once from the factory and reused for every mode change.
                _exceptionInterceptor = exceptionInterceptorFactory.GetOrCreate();
                _exceptionInScope = null;
                // If an earlier line throws, the catch logs the error and this subscription is
                // never made.
                VisualStudioEvents.DebuggerModeChanged += OnDebuggerModeChanged;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private void OnDebuggerModeChanged(object sender, DebugModeChangedEventArgs debugModeChangedEventArgs)
        {
            // When expressions cannot be evaluated, the handler returns without touching the
            // cache, so the previous value remains until the next evaluable change.
            if (!_debugController.CanEvaluateExpressionsNow()) return;
            
            // Clearing first means that if GetCurrentException throws, no stale exception is left
            // behind.
            _exceptionInScope = null;
            _exceptionInScope = _exceptionInterceptor.GetCurrentException();
            
            // Asks WPF to re-query CanExecute so the menu item can become available; no re-query
            // is requested when the cache ends up null.
            if (_exceptionInScope != null)
                CommandManager.InvalidateRequerySuggested();
        }

        #region Overrides of OzCommand<ExceptionContextData>

        public override TelemetryAction GetTelemetryAction(ExceptionContextData context)
        {
            return TelemetryAction.FeatureExceptionTrail;
        }

        protected override bool CanExecuteImpl(ExceptionContextData context)
        {
            // Requires break mode as well as a cached exception, so a value kept from an earlier
            // stop cannot enable the action while the debuggee runs.
            return context.DebugMode == EnvDTE.dbgDebugMode.dbgBreakMode && _exceptionInScope != null;
        }

        protected override void ExecuteImpl(ExceptionContextData context)
        {
            // Shows the cached exception, which CanExecuteImpl has checked to be non-null.
            _exceptionsVisualizerEngine.Show(_exceptionInScope);
        }
        #endregion
    }
}
