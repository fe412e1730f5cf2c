/*
 * Starts every IStartable that MEF finds once the package is composed: those that can wait run
 * when the UI thread is idle, the rest at once. A service that fails to start is logged and the
 * others still start. Disposing disposes the started services that are disposable.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Threading;
using DebuggerShared.Services.ErrorNotification;
using SolvaVex.Infrastructure.Common.Services;

namespace DebuggerShared.Services
{
    [Export, PartCreationPolicy(CreationPolicy.Shared)]
    public class StartableServicesHandler : IDisposable
    {
        private readonly IEnumerable<IStartable> _startables;

        [ImportingConstructor]
        public StartableServicesHandler([ImportMany] IEnumerable<IStartable> startables)
        {
            _startables = startables;
        }

        public void StartServices()
        {
            foreach (var startable in _startables)
            {
                var service = startable;
                if (service.CanWaitForIdle)
                    Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => Start(service)));
                else
                    Start(service);
            }
        }

        private static void Start(IStartable startable)
        {
            try
            {
                startable.Start();
            }
            catch (Exception e)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to start " + startable.GetType().Name, e);
            }
        }

        public void Dispose()
        {
            foreach (var disposable in _startables.OfType<IDisposable>())
                disposable.Dispose();
        }
    }
}
