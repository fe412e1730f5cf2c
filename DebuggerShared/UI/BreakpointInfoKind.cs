/*
 * Combinable breakpoint traits. There is no zero member, so 0 has no name.
 */
using System;

namespace DebuggerShared.UI
{
    [Flags]
    public enum BreakpointInfoKind
    {
        Conditional = 0x01,
        Trace = 0x02,
        Setter = 0x04,
        Skip = 0x08,
        AbortSkip = 0x10,
        UserCode = 0x20
    }
}
