/*
 * Picks the first imported interceptor factory that supports the running editor version. It builds
 * and starts that factory's interceptor on the first call and returns the same instance on every
 * later call.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.Controller;


namespace DebuggerShared.Services.ExceptionInterceptor
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public class ExceptionInterceptorFactory
    {
        private readonly IEnumerable<IExceptionInterceptorFactory> _factories;

        [ImportingConstructor]
        public ExceptionInterceptorFactory([ImportMany]IEnumerable<IExceptionInterceptorFactory> factories)
        {
            try
            {
                _factories = factories;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        private IExceptionInterceptor _interceptor;

        public IExceptionInterceptor GetOrCreate()
        {
            // Once an interceptor exists, it is returned unchanged and Start is not called again.
            if (_interceptor != null)
            {
                return _interceptor;
            }
            // First throws InvalidOperationException when no factory supports the version. The
            // editor version is read again for each factory checked.
            _interceptor = _factories.First(f => f.SupportsVersion(VisualStudioServices.GetVisualStudioVersion())).Create();
            _interceptor.Start();
            return _interceptor;
        }
    }
}
