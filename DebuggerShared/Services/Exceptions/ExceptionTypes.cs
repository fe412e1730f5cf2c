/*
 * Combinable exception categories: Clr | Cpp gives 3, and None is 0.
 */
using System;

namespace DebuggerShared.Services.Exceptions
{
    [Flags]
    public enum ExceptionTypes
    {
        None  = 0,
        Clr = 1,
        Cpp = 2
    }
}
