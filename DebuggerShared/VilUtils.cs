namespace DebuggerShared
{
    using System;

    public class VilUtils
    {
        /// <summary>
        /// Based on initial research,
        /// different Exception types interop differently with
        /// the evaluation model and require specific handling.
        /// For now we use this method to block exceptions as we
        /// don't wish to support them at the time of writing, but
        /// this method should change in time.
        /// </summary>
        public static bool ExceptionCanBeReliablyPredicted(string exceptionFullName)
        {
            return exceptionFullName != typeof(StackOverflowException).FullName;
        }
    }
}
