/*
 * Contract that returns DebugValue results for one FluentPart, or a single result for a set of
 * flow edges or nodes.
 */
using System.Collections.Generic;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.CodeAnalysis;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
  public interface IFlowExecutionService
  {
    DebugValue[] GetPartExecutionResult(FluentPart fluentPart);
    /// <summary>
    /// Edge and node lookups are both scoped by a graph Guid.
    /// </summary>
    DebugValue GetResultsByEdges(IEnumerable<FlowEdge> edges, System.Guid graphId);
    DebugValue GetResultsByNodes(IEnumerable<FlowNode> nodes, System.Guid graphId);
  }
}
