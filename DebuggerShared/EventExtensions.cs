/*
 * Extension methods for raising events. Raise invokes a delegate only when it is non-null, passing
 * EventArgs.Empty or the given args. RaiseEventSafely wraps Raise and logs any exception through
 * ErrorNotificationLogger instead of letting it reach the caller.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using DebuggerShared.Services.ErrorNotification;

namespace DebuggerShared
{
    static class EventExtensions
    {
        /// <summary>
        /// On .NET Framework this attribute lets the catch block below also receive corrupted-state
        /// exceptions.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static void RaiseEventSafely(this EventHandler eventHandler)
        {
            try
            {
                // The sender passed to handlers is null here.
                eventHandler.Raise(null);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }
        [HandleProcessCorruptedStateExceptions]
        public static void RaiseEventSafely<T>(this EventHandler<T> eventHandler, T eventArgs, object sender = null) where T : EventArgs
        {
            try
            {
                eventHandler.Raise(sender, eventArgs);
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogException(ex);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void Raise<T>(this EventHandler<T> e, object @this, T args)
        {
            if (e != null)
            {
                // Multicast handlers run in subscription order, so if one throws, the later ones
                // are skipped and the exception propagates to the safe wrapper.
                e(@this, args);
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public static void Raise(this EventHandler e, object @this)
        {
            if (e != null)
            {
                e(@this, EventArgs.Empty);
            }
        }
    }
}
