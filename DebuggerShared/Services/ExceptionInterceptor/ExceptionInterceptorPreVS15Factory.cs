/*
 * Supplies exception interceptors for editor versions below 15. The expression cache, session
 * event sink and debug controller imported here are handed to every interceptor it creates. The
 * outer ExceptionInterceptorFactory asks SupportsVersion to choose among the imported factories
 * and then calls Create once.
 */
using System;
using System.ComponentModel.Composition;
using DebuggerShared.Services.Debugger;
using DebuggerShared.Services.ErrorNotification;
using SafeDebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.Controller;
using DebuggerShared.Visualizer.StatementsVisualization.Model.ExpressionModel;


namespace DebuggerShared.Services.ExceptionInterceptor
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IExceptionInterceptorFactory))]
    public class ExceptionInterceptorPreVS15Factory : IExceptionInterceptorFactory
    {
        private readonly DebugController _debugController;
        private readonly ExpressionEvaluationCache _expressionEvaluationCache;
        private readonly DebugSessionEventSink _debugSessionEventSink;

        [ImportingConstructor]
        public ExceptionInterceptorPreVS15Factory(ExpressionEvaluationCache expressionEvaluationCache, DebugSessionEventSink debugSessionEventSink, DebugController debugController)
        {
            // Failures are logged without the error UI, so composition still produces the factory.
            try
            {
                _expressionEvaluationCache = expressionEvaluationCache;
                _debugSessionEventSink = debugSessionEventSink;
                _debugController = debugController;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        public bool SupportsVersion(Version visualStudioVersion)
        {
            // Only the major number counts. For example, 14.0 returns true, while 15.0 and 16.3
            // return false.
            return visualStudioVersion.Major < 15;
        }

        public IExceptionInterceptor Create()
        {
            // Each call builds a new interceptor that shares the three imported services; caching
            // happens in the caller.
            return new ExceptionInterceptorPreVS15(_expressionEvaluationCache, _debugSessionEventSink, _debugController);
        }
    }
}
