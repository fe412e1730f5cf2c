/*
 * Carries the breakpoint that a controller has just made current to
 * CurrentlyEditedBreakpointChanged subscribers; Info is fixed at construction.
 */
using System;
using DebuggerShared.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    public class CurrentEditedBreakpointChangedEventArgs<TBreakpointInfo> : EventArgs
        where TBreakpointInfo : BreakpointInfoBase
    {
        public CurrentEditedBreakpointChangedEventArgs(TBreakpointInfo info)
        {
            Info = info;
        }

        public TBreakpointInfo Info
        {
            get;
            private set;
        }
    }
}
