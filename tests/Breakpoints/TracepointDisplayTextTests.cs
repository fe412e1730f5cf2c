using System;
using DebuggerShared.Services;
using DebuggerShared.Visualizer.Tracepoints;
using DebuggerShared.Visualizer.TracePoints;
using Xunit;

namespace Tests.Breakpoints
{
    /// <summary>
    /// A tracepoint is listed by its message followed by a short location: file, line and column, or
    /// the last two parts of a function's name.
    /// </summary>
    public class TracepointDisplayTextTests
    {
        private static readonly BreakpointIdentifier Identifier = new BreakpointIdentifier("SolvaVexTracepoint", Guid.NewGuid());

        [Fact]
        public void DisplayTextAddsTheShortLocation()
        {
            var inFile = new TracepointInfo(Identifier) { RawMessage = "hit {x}", Location = new FileBreakpointLocation("/src/Program.cs", 12, 5) };
            var inFunction = new TracepointInfo(Identifier) { RawMessage = "hit", Location = new FunctionBreakpointLocation("App.Core.Program.Run") };

            Assert.Equal("hit {x}       Program.cs Ln: 12, Col: 5", TracepointMessageFormatter.GetTracepointDisplayText(inFile));
            Assert.Equal("hit       Program.Run", TracepointMessageFormatter.GetTracepointDisplayText(inFunction));
        }

        [Fact]
        public void TracepointWithoutLocationHasNoText()
        {
            Assert.Equal(string.Empty, TracepointMessageFormatter.GetTracepointDisplayText(new TracepointInfo(Identifier) { RawMessage = "no location" }));
            Assert.Equal(string.Empty, TracepointMessageFormatter.GetTracepointDisplayText(null));
        }
    }
}
