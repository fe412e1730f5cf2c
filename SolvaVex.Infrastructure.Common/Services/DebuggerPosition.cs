/*
 * One-based line and column position used on the debugger side. It converts to and from Roslyn's
 * zero-based LinePosition by shifting each part by one, and takes OzTextPosition values without
 * any shift. Positions are ordered by line first, then by column, and equality compares both
 * parts. (0,0) serves as the empty position.
 */
using Microsoft.CodeAnalysis.Text;
using SolvaVex.CloudDebugger.Protocol;
using System;

namespace SolvaVex.Infrastructure.Common.Services
{
    public struct DebuggerPosition : IEquatable<DebuggerPosition>
    {
        private readonly int _column;
        private readonly int _line;

        public DebuggerPosition(int line, int column)
        {
            _line = line;
            _column = column;
        }


        /// <summary>
        /// Shifts Roslyn's zero-based values to one-based: LinePosition(0,0) becomes (1,1).
        /// </summary>
        public DebuggerPosition(LinePosition position)
        {
            _line = position.Line + 1;
            _column = position.Character + 1;
        }

        [Obsolete]
        public DebuggerPosition(DebuggerPosition location)
        {
            _line = location.Line;
            _column = location.Column;
        }


        public int Line => _line;

        public int Column => _column;

        /// <summary>
        /// True only when both parts are at most zero, so (0,5) is not empty, while Empty and
        /// default(DebuggerPosition) are.
        /// </summary>
        public bool IsEmpty => Line <= 0 && Column <= 0;

        public bool Equals(DebuggerPosition other)
        {
            return _column == other._column && _line == other._line;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (obj is DebuggerPosition)
            {
                var other = (DebuggerPosition) obj;
                return Equals(other);
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (_column*397) ^ _line;
            }
        }

        /// <summary>
        /// Both ends count as inside: for region (3,5)-(3,9), positions (3,5) and (3,9) are inside
        /// and (3,10) is not.
        /// </summary>
        public bool IsInside(DebuggerRegion r)
        {
            return this >= r.GetBeginLocation() && this <= r.GetEndLocation();
        }

        /// <summary>
        /// Adds each part separately: (2,3) + (1,1) = (3,4).
        /// </summary>
        public static DebuggerPosition operator +(DebuggerPosition left, DebuggerPosition right)
        {
            return new DebuggerPosition(left.Line + right.Line, left.Column + right.Column);
        }

        public static bool operator ==(DebuggerPosition left, DebuggerPosition right)
        {
            return left.Equals(right);
        }

        public static readonly DebuggerPosition Empty = new DebuggerPosition(0,0);

        /// <summary>
        /// Defined through the strict &gt; and &lt; operators, so &lt;= and &gt;= agree with the
        /// line-then-column order.
        /// </summary>
        public static bool operator <=(DebuggerPosition left, DebuggerPosition right)
        {
            return !(left > right);
        }

        public static bool operator >=(DebuggerPosition left, DebuggerPosition right)
        {
            return !(left < right);
        }

        /// <summary>
        /// Line decides first and column only breaks ties: (5,1) &gt; (4,99) is true.
        /// </summary>
        public static bool operator >(DebuggerPosition a, DebuggerPosition b)
        {
            if (a.Line > b.Line) return true;

            return a.Line == b.Line && a.Column > b.Column;
        }

        public static implicit operator DebuggerPosition(LinePosition position)
        {
            return new DebuggerPosition(position);
        }

        /// <summary>
        /// Line and column are copied without the one-position shift applied to LinePosition.
        /// </summary>
        public static explicit operator DebuggerPosition(OzTextPosition position)
        {
            return new DebuggerPosition(position.Line, position.Column);
        }

        /// <summary>
        /// Subtracts one from each part, so only positions with line and column of at least 1 give
        /// valid zero-based values; (0,0) would give -1.
        /// </summary>
        public static implicit operator LinePosition(DebuggerPosition position)
        {
            return new LinePosition(position.Line - 1, position.Column - 1);
        }

        public static bool operator !=(DebuggerPosition left, DebuggerPosition right)
        {
            return !left.Equals(right);
        }

        public static bool operator <(DebuggerPosition a, DebuggerPosition b)
        {
            if (a.Line < b.Line) return true;

            return a.Line == b.Line && a.Column < b.Column;
        }
    }
}
