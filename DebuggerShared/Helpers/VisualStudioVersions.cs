namespace DebuggerShared.Helpers
{
    using System;

    internal static class VisualStudioVersions
    {
        /// <summary>
        /// The Visual Studio 2013 Update 2 version (12.0.30219.0)
        /// </summary>
        public static readonly Version VS2013Update2 = new Version(12, 0, 30219, 0);
    }
}
