/*
 * Pair of DebuggerPositions marking the start and end of a span, with its line and column parts
 * exposed separately. Implicit conversions to and from Roslyn's LinePositionSpan go through
 * DebuggerPosition's conversions, so each part moves between zero-based and one-based values.
 */
using System.ComponentModel.Composition;
using Microsoft.VisualStudio.Debugger.Interop;

namespace SolvaVex.Infrastructure.Common.Services
{
    public struct DebuggerRegion
    {
        public DebuggerRegion(DebuggerPosition start, DebuggerPosition end) : this()
        {
            Start = start;
            End = end;
        }
        
        public DebuggerPosition Start { get; }

        public DebuggerPosition End { get; }

        public int BeginLine => Start.Line;

        public int BeginColumn => Start.Column;

        public int EndLine => End.Line;

        public int EndColumn => End.Column;

        public DebuggerPosition GetBeginLocation()
        {
            return Start;
        }

        public DebuggerPosition GetEndLocation()
        {
            return End;
        }

        /// <summary>
        /// The casts use DebuggerPosition's LinePosition conversion: the span (0,0)-(0,4) becomes
        /// (1,1)-(1,5).
        /// </summary>
        public static implicit operator DebuggerRegion(Microsoft.CodeAnalysis.Text.LinePositionSpan region)
        {
            return new DebuggerRegion((DebuggerPosition) region.Start, (DebuggerPosition) region.End);
        }

        public static implicit operator Microsoft.CodeAnalysis.Text.LinePositionSpan(DebuggerRegion region)
        {
            // Subtracts one from every part, so both positions need a line and column of at least
            // 1.
            return new Microsoft.CodeAnalysis.Text.LinePositionSpan((Microsoft.CodeAnalysis.Text.LinePosition)region.Start, (Microsoft.CodeAnalysis.Text.LinePosition)region.End);
        }
    }
}
