namespace DebuggerShared.Services.Exceptions
{
    /// <summary>
    /// State that determines whether the debugger will break when an exception is thrown.
    /// </summary>
    public enum ExceptionBreakState
    {
        /// <summary>
        /// The debugger state is unknown.
        /// </summary>
        Unknown,

        /// <summary>
        /// The debugger state is known for 'throw' condition, but it can't be determined for 'stop 1st chance, so no good 'break on all' or 'break on none' state available.
        /// </summary>
        Inconclusive,
        /// <summary>
        /// The debugger is set to break in all thrown exception including first-chance exceptions.
        /// </summary>
        BreakOnAll,
        /// <summary>
        /// The debugger is set to ignore first-chance exceptions.
        /// </summary>
        BreakOnNone
    }
}
