/*
 * Start and end DebuggerPositions of an execution location. The OzTextPosition overload converts
 * both values through the explicit cast, which copies them unchanged. Default holds two (0,0)
 * positions, which DebuggerPosition.IsEmpty reports as empty.
 */
using SolvaVex.CloudDebugger.Protocol;

namespace SolvaVex.Infrastructure.Common.Services
{
    public struct ExecutionPosition
    {
        public ExecutionPosition(DebuggerPosition startLocation, DebuggerPosition endLocation)
        {
            StartLocation = startLocation;
            EndLocation = endLocation;
        }

        public ExecutionPosition(OzTextPosition start, OzTextPosition end) : this((DebuggerPosition)start, (DebuggerPosition)end) { }

        public DebuggerPosition StartLocation { get; }
        public DebuggerPosition EndLocation { get; }

        public static ExecutionPosition Default => new ExecutionPosition(new DebuggerPosition(0,0), new DebuggerPosition(0,0));
    }
}
