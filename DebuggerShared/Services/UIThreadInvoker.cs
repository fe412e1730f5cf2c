/*
 * Runs a delegate synchronously on the application's dispatcher, or on the current thread's
 * dispatcher when there is no application.
 */
using System;
using System.Windows.Threading;

namespace DebuggerShared.Services
{
    public static class UIThreadInvoker
    {
        public static void Invoke(Delegate method)
        {
            var app = System.Windows.Application.Current;
            (app != null ? app.Dispatcher : Dispatcher.CurrentDispatcher).Invoke(method);
        }
    }
}
