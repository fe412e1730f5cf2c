/*
 * Immutable event data for a breakpoint editor window: its top, left, height and width, together
 * with the breakpoint info it shows, typed to the info kind.
 */
using System;
using DebuggerShared.Services;

namespace DebuggerShared.UI.AddSetterBreakpoints
{
    public class BreakpointEditorChangedEventArgs<TBreakpointInfo> : EventArgs
        where TBreakpointInfo : BreakpointInfoBase
    {
        /// <summary>
        /// All values are fixed here; the setters are private.
        /// </summary>
        public BreakpointEditorChangedEventArgs(double top, double left, double height, double width, TBreakpointInfo info)
        {
            Top = top;
            Left = left;
            Height = height;
            Width = width;
            Info = info;
        }

        public TBreakpointInfo Info { get; private set; }

        public double Top { get; private set; }

        public double Left { get; private set; }

        public double Height { get; private set; }

        public double Width { get; private set; }
    }    
}
