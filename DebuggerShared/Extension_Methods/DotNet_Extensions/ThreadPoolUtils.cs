/*
 * Queues work on the thread pool and catches any exception the callback throws, passing it to
 * ErrorNotificationLogger so that it does not end the process. The state passed to the callback is
 * null.
 */
using System;
using System.Threading;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared.Extension_Methods.DotNet_Extensions
{
    public static class ThreadPoolUtils
    {
        public static void SafeQueueUserWorkItem(WaitCallback callback)
        {
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    callback(state);
                }
                catch (Exception e)
                {
                    ErrorNotificationLogger.LogException(e);
                }
            });
        } 
    }
}
