using Microsoft.CodeAnalysis.Text;
using SolvaVex.Infrastructure.Common.Services;
using Xunit;

namespace Tests.BaseLibraries
{
    /// <summary>
    /// Debugger positions are one-based and ordered by line, then column; Roslyn's are zero-based.
    /// </summary>
    public class DebuggerPositionTests
    {
        [Fact]
        public void PositionsOrderByLineThenColumn()
        {
            Assert.True(new DebuggerPosition(2, 1) > new DebuggerPosition(1, 9));
            Assert.True(new DebuggerPosition(2, 3) < new DebuggerPosition(2, 4));
            Assert.True(new DebuggerPosition(2, 3) <= new DebuggerPosition(2, 3));
            Assert.False(new DebuggerPosition(2, 3) > new DebuggerPosition(2, 3));
        }

        [Fact]
        public void RegionsHoldBothEnds()
        {
            var region = new DebuggerRegion(new DebuggerPosition(3, 5), new DebuggerPosition(4, 2));

            Assert.True(new DebuggerPosition(3, 5).IsInside(region));
            Assert.True(new DebuggerPosition(4, 2).IsInside(region));
            Assert.True(new DebuggerPosition(3, 80).IsInside(region));
            Assert.False(new DebuggerPosition(3, 4).IsInside(region));
            Assert.False(new DebuggerPosition(4, 3).IsInside(region));
        }

        [Fact]
        public void RoslynSpansShiftByOne()
        {
            DebuggerRegion region = new LinePositionSpan(new LinePosition(0, 0), new LinePosition(2, 4));

            Assert.Equal(new DebuggerPosition(1, 1), region.Start);
            Assert.Equal(new DebuggerPosition(3, 5), region.End);
            Assert.Equal(new LinePosition(2, 4), (LinePosition)region.End);
        }
    }
}
