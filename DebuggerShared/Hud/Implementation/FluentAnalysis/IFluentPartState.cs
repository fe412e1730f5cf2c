/*
 * Contract for fluent part state: an active flag, selected and pinned parts with their change
 * events, all parts, the selected invocation parts, the semantic model and two maps keyed by
 * syntax node. PinnedPart is the only settable property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.CodeAnalysis;
using SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
  public interface IFluentPartState
  {
    event EventHandler<FluentPartChangedEventArgs> SelectedPartChanged;

    event EventHandler ActiveStateChanged;

    bool Active { get; }

    FluentPart SelectedPart { get; }

    /// <summary>
    /// Gets or creates graph analyzers, either for the selected part or for a given part.
    /// </summary>
    FlowGraphAnalyzer GetOrCeateSelectedLinqGraphAnalyzer();

    FlowGraphAnalyzer GetOrCeateSpecificLinqGraphAnalyzer(FluentPart part);

    FlowGraphAnalyzer SelectedLinqGraphAnalyzer { get; }

    IEnumerable<FluentPart> SelectedInvocationParts { get; }

    IEnumerable<FluentPart> Parts { get; }

    SemanticModel SemanticModel { get; }
    Dictionary<SyntaxNode, NodeInfo> FluentToOriginalQueryMap { get; }
    Dictionary<SyntaxNode, NodeInfo> FluentLambdaToOriginalNodeMap { get; }
    event EventHandler<FluentPartChangedEventArgs> PinnedPartChanged;
    FluentPart PinnedPart { get; set; }
  }
}
