/*
 * Installs a Windows hook of a chosen type on the calling thread and turns each hook callback into
 * a managed event. A subscriber may mark a call handled to stop it reaching later hooks; otherwise
 * the call is passed down the chain. Hook and Unhook can be called repeatedly, and Dispose or the
 * finalizer removes the hook.
 */
using System;
using System.Runtime.InteropServices;
using DebuggerShared.Services.EventArgs;
using SolvaVex.Infrastructure.Common.Interop;
using NativeMethods = SolvaVex.Infrastructure.Common.Interop.NativeMethods;

namespace DebuggerShared.Services
{
    internal sealed class SystemHook : IDisposable
    {
        private readonly Win32HookTypeEnum _win32HookTypeEnum;
        private IntPtr _hookHandle;
        /// <summary>
        /// Holds the delegate handed to native code so it stays reachable for as long as the hook
        /// is installed.
        /// </summary>
        private readonly NativeMethods.HookProc _hookCallback;
     
        public event EventHandler<HookProcArgs> OnHookCallback;

        public SystemHook(Win32HookTypeEnum win32HookTypeEnum)
        {
            _win32HookTypeEnum = win32HookTypeEnum;
            _hookCallback = HookCallback;
        }

        public void Hook()
        {
            if (_hookHandle!= IntPtr.Zero)
            {
                return;
            }

            // A zero module handle plus the current native thread id installs a hook for this
            // thread only. The unchecked cast keeps the id's bits even if it is negative as an
            // int.
            _hookHandle = NativeMethods.SetWindowsHookEx(_win32HookTypeEnum, _hookCallback, IntPtr.Zero,
               unchecked((uint)AppDomain.GetCurrentThreadId()));
            if (_hookHandle == IntPtr.Zero)
            {
                throw new ExternalException("Failed to hook MouseLL messages");
            }
        }

        public void Unhook()
        {
            if (_hookHandle != IntPtr.Zero)
            {
                NativeMethods.UnhookWindowsHookEx(_hookHandle);
                _hookHandle = IntPtr.Zero;
            }
        }

        private IntPtr HookCallback(int code, IntPtr wparam, IntPtr lparam)
        {
            if (OnHookCallback != null)
            {
                var args = new HookProcArgs(code, wparam, lparam);
                OnHookCallback(this, args);
                if (args.Handled)
                {
                    // A nonzero result keeps the call from reaching the next hook in the chain.
                    return (IntPtr) 1;
                }
            }

            return NativeMethods.CallNextHookEx(_hookHandle, code, wparam, lparam);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }
        ~SystemHook()
        {
            Dispose(false);
        }
        private void Dispose(bool isDisposing)
        {
            Unhook();
        }
    }
}
