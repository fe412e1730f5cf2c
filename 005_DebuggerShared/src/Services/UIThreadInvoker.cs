using System;
using System.Windows.Threading;

namespace DebuggerShared.Services
{
    public static class UIThreadInvoker
    {
        public static void Invoke(Delegate method)
        {
            Dispatcher.CurrentDispatcher.Invoke(method);
        }
    }
}
