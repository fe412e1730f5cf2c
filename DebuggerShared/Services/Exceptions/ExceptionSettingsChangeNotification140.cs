/*
 * Receives the debugger's exception-setting notifications and raises ExceptionSettingsChanged only
 * when a single setting changes. The event carries that setting's EXCEPTION_INFO. Removals and
 * whole-category changes are accepted and ignored.
 */
namespace DebuggerShared.Services.Exceptions
{
    using System;

    using Microsoft.VisualStudio.Debugger.Interop;

    using DebuggerShared.Services.Debugger;
    using IDebugExceptionSettingsChangeNotification140 = DebuggerShared.Services.Debugger.IDebugExceptionSettingsChangeNotification140;

    public class ExceptionSettingsChangeNotification140 : IDebugExceptionSettingsChangeNotification140
    {
        public event EventHandler<ExceptionSettingChangedEventArgs> ExceptionSettingsChanged;

        public void OnExceptionSettingChanged(ref EXCEPTION_INFO pExceptionInfo)
        {
            // The null-conditional call skips raising when no handler is attached. The struct is
            // passed by value into the args, so listeners get their own copy.
            ExceptionSettingsChanged?.Invoke(this, new ExceptionSettingChangedEventArgs(pExceptionInfo));
        }

        public void OnExceptionSettingRemoved(ref EXCEPTION_INFO pExceptionInfo)
        {
        }

        public void OnAllExceptionSettingsChanged(ref Guid guidType)
        {
        }

        public void OnAllExceptionSettingsRemoved(ref Guid guidType)
        {
        }
    }

    public class ExceptionSettingChangedEventArgs : System.EventArgs
    {
        public ExceptionSettingChangedEventArgs(EXCEPTION_INFO exceptionInfo)
        {
            _exceptionInfo = exceptionInfo;
        }

        private readonly EXCEPTION_INFO _exceptionInfo;

        public EXCEPTION_INFO ExceptionInfo => _exceptionInfo;
    }
}
