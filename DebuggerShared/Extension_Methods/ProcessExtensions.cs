using System;
using System.Diagnostics;
using Microsoft.Diagnostics.Runtime;
using SolvaVex.Infrastructure.Common.Interop;

namespace DebuggerShared.Extension_Methods
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// True for a 64-bit process: on a 64-bit Windows, every process that doesn't run under WOW64.
        /// </summary>
        public static bool Is64BitProcess(this Process process)
        {
            return Environment.Is64BitOperatingSystem && !NativeMethods.IsWow64Process(process.Handle);
        }

        /// <summary>
        /// The path of a DAC on this machine that matches the runtime, or null when there is none.
        /// </summary>
        public static string TryGetDacLocation(this ClrInfo clrInfo)
        {
            return clrInfo.LocalMatchingDac;
        }

        /// <summary>
        /// The target's (first) runtime, read through the DAC at dacLocation.
        /// </summary>
        public static ClrRuntime CreateRuntime(this DataTarget dataTarget, string dacLocation)
        {
            return dataTarget.ClrVersions[0].CreateRuntime(dacLocation, false);
        }
    }
}
