/*
 * Bit flags that combine: Design is 1, Run 2, Break 4, so All is 7; DebugFocus is Design and Break
 * (not while the program runs).
 */
using System;

namespace DebuggerShared.ContextActions
{
    [Flags]
    public enum VisualStudioMode
    {
        None    = 0,
        Design  = 0x1,
        Run     = 0x2,
        Break   = 0x4,
        All     = Design | Run | Break,
        DebugFocus = Design | Break
    }
}
