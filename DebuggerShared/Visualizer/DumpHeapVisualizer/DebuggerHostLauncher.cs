/*
 * Runs a separate helper debugger executable against a target process, waits for it to finish and
 * turns its exit code into exceptions. GetPathToDebuggerHost checks that the process is still
 * running and picks the x86 or x64 helper. The 32-bit helper is used when the operating system is
 * 32-bit or the target runs under WOW64. Operating-system bitness comes from this process's
 * pointer size or, for a 32-bit process, from a WOW64 query guarded by a check that kernel32
 * exports it.
 */
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Interop;
using SolvaVex.Infrastructure.Common.Services;
using System;
using System.Diagnostics;
using System.Reflection;
using DebuggerShared.Extension_Methods;

namespace DebuggerShared.Visualizer.DumpHeapVisualizer
{
    internal static class DebuggerHostLauncher
    {
        #region Public methods

        public static void Launch(int pid, string winDbgTypeName)
        {
            // Example: pid 1234 and type name System.String give the arguments 1234
            // "System.String". The quotes keep a type name containing spaces or commas together as
            // one argument.
            var info = new ProcessStartInfo(GetPathToDebuggerHost(pid))
                                       {
                                           UseShellExecute = true,
                                           WorkingDirectory = Consts.GetAssemblyPathByType(typeof(DebuggerHostLauncher)),
                                           WindowStyle = ProcessWindowStyle.Hidden,
                                           Arguments = string.Format("{0} \"{1}\"", pid, winDbgTypeName)
                                       };

            // Blocks the calling thread until the helper exits. Any nonzero exit code becomes an
            // exception: 66 raises AmbiguousMatchException, and every other value raises
            // InvalidOperationException.
            using (var process = Process.Start(info))
            {
                process.WaitForExit();
                int result = process.ExitCode;

                if (result != 0)
                {
                    if (result == AmbiguousTypeErrorCode)
                    {
                        throw new AmbiguousMatchException();
                    }
                    throw new InvalidOperationException("An error occurred while trying to visualize instances.");
                }
            }
        }

        #endregion

        #region Private methods

        const int AmbiguousTypeErrorCode = 66;

        private static string GetPathToDebuggerHost(int pid)
        {
            // Process.GetProcessById throws if no process has that id, so a vanished process fails
            // here before any helper is chosen.
            using (var proc = Process.GetProcessById(pid))
            {
                if (proc.HasExited)
                {
                    throw new InvalidOperationException(String.Format("The process with id {0} has already exited", proc.Id));
                }
            }

            // Examples: a 64-bit OS with a 32-bit target yields x86, and a 64-bit OS with a 64-bit
            // target yields x64. A 32-bit OS always yields x86.
            var use32BitHost = !Is64BitOperatingSystem() || IsWow64Process(pid);
            var launcherDir = Consts.GetAssemblyPathByType(typeof(DebuggerHostLauncher));
            // Resolves to DebuggerHost\x86\DebuggerHost.exe or its x64 sibling, under this
            // assembly's folder.
            var debuggerHostPath = PathExtensions.Combine(launcherDir, "DebuggerHost", use32BitHost ? "x86" : "x64", "DebuggerHost.exe");

            Logger.SolvaVex.InfoFormat("Debugger host path is: {0}", debuggerHostPath);

            return debuggerHostPath;
        }

        private static bool Is64BitOperatingSystem()
        {
            // Check if this process is natively an x64 process. If it is, it will only run on x64 environments, thus the environment must be 64-bit.
            if (IntPtr.Size == 8)
            {
                return true;
            }

            // Check if this process is an x86 process running on an x64 environment.
            return DoesWin32MethodExist("kernel32.dll", "IsWow64Process") &&
                   NativeMethods.IsWow64CurrentProcess();
        }

        /// <summary>
        /// A zero handle or address means the module or export is missing. Checking this first lets
        /// the WOW64 call be skipped on systems whose kernel32 lacks it.
        /// </summary>
        private static bool DoesWin32MethodExist(string moduleName, string methodName)
        {
            IntPtr moduleHandle = NativeMethods.GetModuleHandle(moduleName);
            if (moduleHandle == IntPtr.Zero)
            {
                return false;
            }
            return (NativeMethods.GetProcAddress(moduleHandle, methodName) != IntPtr.Zero);
        }

        private static bool IsWow64Process(int pid)
        {
            // Versions 5.0 and below take this branch; 5.1 and later query the target process.
            if (Environment.OSVersion.Version.Major <= 5 &&
                (Environment.OSVersion.Version.Major != 5 || Environment.OSVersion.Version.Minor < 1))
            {
                // Windows XP 64-bit Edition or Windows XP/2000/NT/9x, we assume a 32-bit process always runs in WOW64
                return true;
            }

            try
            {
                using (var proc = Process.GetProcessById(pid))
                {
                    // Needs a handle to the target, and opening it can fail, which the catch below
                    // handles.
                    return NativeMethods.IsWow64Process(proc.Handle);
                }
            }
            catch
            {
                // can fail in various environments, we then assume no WOW64
                return false;
            }
        }

        #endregion
    }
}
