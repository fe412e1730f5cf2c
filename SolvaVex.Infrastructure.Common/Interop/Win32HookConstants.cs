namespace SolvaVex.Infrastructure.Common.Interop
{
    public static class Win32HookConstants
    {
        /// <summary>
        /// A hook's code when it may process the message; below zero it must only pass it on.
        /// </summary>
        public const int HC_ACTION = 0;
    }
}
