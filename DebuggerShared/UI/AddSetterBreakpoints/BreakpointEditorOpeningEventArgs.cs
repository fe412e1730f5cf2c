/*
 * Event data naming the breakpoint info an editor is about to open for, fixed at construction.
 */
using System;
using DebuggerShared.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    public class BreakpointEditorOpeningEventArgs<TBreakpointInfo> : EventArgs
        where TBreakpointInfo : BreakpointInfoBase
    {
        public BreakpointEditorOpeningEventArgs(TBreakpointInfo info)
        {
            Info = info;
        }

        public TBreakpointInfo Info { get; private set; }
    }
}
