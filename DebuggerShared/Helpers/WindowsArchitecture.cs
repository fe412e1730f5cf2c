using System;

namespace DebuggerShared.Helpers
{
    public static class WindowsArchitecture
    {
        /// <summary>
        /// True on a 64-bit Windows (whatever the bitness of this process).
        /// </summary>
        public static bool Is64Bit()
        {
            return Environment.Is64BitOperatingSystem;
        }
    }
}
