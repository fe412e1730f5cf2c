/*
 * Keeps the debugger HUD's state for fluent query chains: each registered invocation gets a
 * container of parts, and one part can be selected, highlighted or pinned. SetInvocationParts runs
 * two syntax rewriters over the invocation and passes the graph-building node to the injector. It
 * matches each operator to an entry of FluentToOriginalQueryMap, so SemanticModel and that map
 * must be set before it is called. A flow-graph analyzer per invocation is built lazily by
 * evaluating a serialization call in the debuggee and deserializing the file it names; Active
 * follows whether the selected part's invocation has one. The selection setters keep the flags on
 * parts in step, raise change events and recompute the ranges to the pinned part. ClearAll resets
 * everything, cleaning the debuggee first if a graph was serialized.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel.Composition;

using System.Collections.Generic;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax; 

using SolvaVex.DebuggerShared;
using SolvaVex.Infrastructure.Common.Services;
using Microsoft.VisualStudio.Text.Formatting;
using SolvaVex.Infrastructure.Common.UI.Controls.Toast;
using SafeDebuggerShared.Services.Telemetries;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Visualizer.Factory;
using DebuggerShared.Visualizer.FluentAnalysis;
using Microsoft.CodeAnalysis.Operations;
using SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// The Shared creation policy makes MEF hand the same instance to importers of
    /// IFluentPartState, IExceptionHudAware and the concrete type, so all of them see one selection
    /// state.
    /// </summary>
    [Export(typeof(IFluentPartState))]
    [Export(typeof(Simplify.IExceptionHudAware))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    class FluentPartState : IFluentPartState, Simplify.IExceptionHudAware
    {

        /// <summary>
        /// Registers each invocation's graph-building node with the debuggee side, produces the
        /// injected expression used when building an analyzer, and has its cache cleared by
        /// ClearAll.
        /// </summary>
        private readonly FluentAnalysisGraphInjector _injector;

        /// <summary>
        /// Set once a graph has been serialized in the debuggee. It is reset only after the
        /// clean-up evaluation succeeds, so a failed clean-up is tried again on the next ClearAll.
        /// </summary>
        private bool _needToCleanDebugee;

        /// <summary>
        /// Groups the parts of one registered invocation with that invocation's flow-tracer syntax
        /// and its lazily built analyzer.
        /// </summary>
        class InvocationPartsContainer
        {
            private readonly SyntaxNode _flowTracerNode;

            /// <summary>
            /// Parts are keyed by their end-span visualization target, so a second part whose
            /// target equals an existing key makes Dictionary.Add throw.
            /// </summary>
            private readonly Dictionary<VisualizationTarget, FluentPart> _visualizationTargetToParts =
                                                        new Dictionary<VisualizationTarget, FluentPart>();

            public InvocationPartsContainer(SyntaxNode flowTracerNode)
            {
                _flowTracerNode = flowTracerNode;
            }

            public SyntaxNode FlowTracerNode => _flowTracerNode;

            public IEnumerable<FluentPart> Parts => _visualizationTargetToParts.Values;

            /// <summary>
            /// Stays null until GetOrCreateLinqGraphAnalyzer succeeds; a failed build leaves it
            /// null, so the next request tries again.
            /// </summary>
            public FlowGraphAnalyzer LinqGraphAnalyzer { get; set; }

            public void AddPart(FluentPart fluentPart)
            {
                _visualizationTargetToParts.Add(fluentPart.PartVisualizationTargetWithEndTextSpan, fluentPart);
            }
        }

        /// <summary>
        /// Both analyzer lookups use a part's EntireLinqQuery as the key, so that property has to
        /// hold the same invocation that was registered here.
        /// </summary>
        private Dictionary<InvocationExpressionSyntax, InvocationPartsContainer> 
            _invocationToPartsContainersMapping = new Dictionary<InvocationExpressionSyntax, InvocationPartsContainer>();

        /// <summary>
        /// Anchors of FluentToOriginalQueryMap already claimed by a part. Without it, two identical
        /// operators in one chain, such as Where(x =&gt; x &gt; 0) written twice, would both map to
        /// the first entry.
        /// </summary>
        private HashSet<SyntaxNode> _usedNodesForParts = new HashSet<SyntaxNode>();

        /// <summary>
        /// Container that owns the selected part; null when nothing is selected.
        /// </summary>
        private InvocationPartsContainer _selectedPartsContainer;

        private FluentPart _selectedPart;
        /// <summary>
        /// Backs HighlightedPart.
        /// </summary>
        private FluentPart _highlightedPartChanged;
        private FluentPart _pinnedPart;

        [ImportingConstructor]
        public FluentPartState(FluentAnalysisGraphInjector injector)
        {
            try
            {
                _injector = injector;
            }
            catch(Exception err)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", err);
            }
        }

        public event EventHandler<FluentPartChangedEventArgs> SelectedPartChanged;
        public event EventHandler ActiveStateChanged;

        public event EventHandler<FluentPartChangedEventArgs> HighlightedPartChanged;
        public event EventHandler<FluentPartChangedEventArgs> PinnedPartChanged;
        
        public bool Active { get; private set; }

        /// <summary>
        /// Active becomes true only when a part is selected and its invocation already has a built
        /// analyzer. Telemetry and ActiveStateChanged fire only when the value actually flips.
        /// </summary>
        public bool TryActivate()
        {
            var wasActive = Active;

            // For example, selecting a part whose analyzer has not been built leaves Active false;
            // building it through GetOrCreateLinqGraphAnalyzer calls this again and turns Active
            // on.
            Active = SelectedLinqGraphAnalyzer != null;

            if (wasActive != Active)
            {
                // Telemetry is sent only on the transition to active, since the helper checks
                // Active.
                TrackOpenFluentFeatureOnTelemetryIfNeeded();

                ActiveStateChanged?.Invoke(this, EventArgs.Empty);
            }

            return Active;
        }

        private void TrackOpenFluentFeatureOnTelemetryIfNeeded()
        {
            if (Active)
            {
                CompositeTelemetryService.Instance.TrackAction(TelemetryAction.FeatureActivateFluentFeature, SolvaVexContext.FluentAnalysis);
            }
        }

        /// <summary>
        /// Turns Active off, raising ActiveStateChanged only when it was on before.
        /// </summary>
        public void Deactivate()
        {
            var wasActive = Active;

            Active = false;
            if(wasActive != Active)
            {
                ActiveStateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public FluentPart SelectedPart
        {
            get { return _selectedPart; }
            // A value not found among the current Parts is stored as null, so setting a part from
            // an already cleared invocation behaves like clearing the selection and deactivates.
            set
            {
                if (_selectedPart != value)
                {
                    var oldSelectedPart = _selectedPart;
                    _selectedPart = Parts.SingleOrDefault(p => p == value);

                    if(_selectedPart != null)
                    {
                        _selectedPart.IsSelected = true;
                    }

                    // Clears the flag on every other part, so at most one registered part reports
                    // IsSelected.
                    Parts.Where(p => p != _selectedPart).ForEach(p => p.IsSelected = false);

                    // Looks up the container that owns the requested part; it is null when the
                    // value is null or belongs to no registered invocation.
                    _selectedPartsContainer = _invocationToPartsContainersMapping.Values
                                                .SingleOrDefault(c => c.Parts.Contains(value));

                    // SelectedPartChanged is raised only when activation succeeds. Selecting a
                    // part whose analyzer is not built yet changes the selection silently, and
                    // clearing it raises only ActiveStateChanged.
                    if (_selectedPart == null)
                    {
                        Deactivate();
                    }
                    else if(TryActivate())
                    {
                        SelectedPartChanged?.Invoke(this, new FluentPartChangedEventArgs(oldSelectedPart, _selectedPart));
                    }

                    // The selected part is one end of the selected-to-pinned range, so the range
                    // flags are recomputed after every selection change.
                    RefreshPartsFromSelectedToPinned();
                }
            }
        }

        public FluentPart HighlightedPart 
        {
            get { return _highlightedPartChanged; }
            set
            {
                // Unlike SelectedPart, this raises its change event whether or not an analyzer
                // exists, and it never touches Active.
                if (_highlightedPartChanged != value)
                {
                    var oldHighlightedPart = _highlightedPartChanged;
                    _highlightedPartChanged = Parts.SingleOrDefault(p => p == value);

                    if (_highlightedPartChanged != null)
                    {
                        _highlightedPartChanged.IsHighlighted = true;
                    }

                    Parts.Where(p => p != _highlightedPartChanged).ForEach(p => p.IsHighlighted = false);

                    HighlightedPartChanged?.Invoke(this, new FluentPartChangedEventArgs(oldHighlightedPart, _highlightedPartChanged));

                    RefreshHighlightedFromHoveredToPinned();
                }
            }
        }


        public FluentPart PinnedPart
        {
            get { return _pinnedPart; }
            // The pinned part is an endpoint of both the hovered and the selected ranges, so both
            // are recomputed after a pin change.
            set
            {
                if (_pinnedPart != value)
                {
                    var oldPinnedPart = _pinnedPart;
                    _pinnedPart = Parts.SingleOrDefault(p => p == value); ;

                    if (_pinnedPart != null)
                    {
                        _pinnedPart.IsPinned= true;
                    }

                    Parts.Where(p => p != _pinnedPart).ForEach(p => p.IsPinned = false);

                    PinnedPartChanged?.Invoke(this, new FluentPartChangedEventArgs(oldPinnedPart, _pinnedPart));

                    RefreshHighlightedFromHoveredToPinned();
                    RefreshPartsFromSelectedToPinned();
                }
            }
        }

        /// <summary>
        /// Only reads the stored analyzer and never builds one; it returns null when nothing is
        /// selected, the query is not registered, or the analyzer has not been built.
        /// </summary>
        public FlowGraphAnalyzer SelectedLinqGraphAnalyzer 
        {
            get
            {
                var selectedFluentPart = SelectedPart;

                if (selectedFluentPart == null)
                {
                    return null;
                }
                
                if ( _invocationToPartsContainersMapping
                       .TryGetValue(selectedFluentPart.EntireLinqQuery, out var partContianer) )
                {
                    return partContianer.LinqGraphAnalyzer;
                }                
                    
                return null;
            }
        }

        /// <summary>
        /// Builds the analyzer for the selected part's invocation on first use; returns null when
        /// nothing is selected.
        /// </summary>
        public FlowGraphAnalyzer GetOrCeateSelectedLinqGraphAnalyzer()
        {
            var selectedPart = SelectedPart;

            if (selectedPart == null)
            {
                return null;
            }

            return GetOrCreateLinqGraphAnalyzer(selectedPart);
        }

        public FlowGraphAnalyzer GetOrCeateSpecificLinqGraphAnalyzer(FluentPart part)
        {
            return GetOrCreateLinqGraphAnalyzer(part);
        }

        /// <summary>
        /// Builds the analyzer on first request, then calls TryActivate so that Active follows its
        /// presence. It returns null for an unregistered query or a failed build.
        /// </summary>
        private FlowGraphAnalyzer GetOrCreateLinqGraphAnalyzer(FluentPart selectedPart)
        {
            if (_invocationToPartsContainersMapping.TryGetValue(selectedPart.EntireLinqQuery, out var partContianer))
            {
                if (partContianer.LinqGraphAnalyzer == null)
                {
                    partContianer.LinqGraphAnalyzer = BuildFlowGraphAnalyzer(selectedPart);
                    TryActivate();
                }

                return partContianer.LinqGraphAnalyzer;
            }

            return null;
        }

        /// <summary>
        /// Empty when nothing is selected, so callers never receive null.
        /// </summary>
        public IEnumerable<FluentPart> SelectedInvocationParts => _selectedPartsContainer?.Parts ?? Enumerable.Empty<FluentPart>();

        /// <summary>
        /// Flattens every container lazily, so each enumeration reflects the current registrations;
        /// it yields no items after ClearAll.
        /// </summary>
        public IEnumerable<FluentPart> Parts => _invocationToPartsContainersMapping.Values.SelectMany(c => c.Parts);
                     
        public IEnumerable<InvocationExpressionSyntax> FluentInvocations => _invocationToPartsContainersMapping.Keys;

        public SemanticModel SemanticModel { get; set; }       

        public Dictionary<SyntaxNode, NodeInfo>  FluentToOriginalQueryMap { get; set; }

        public Dictionary<SyntaxNode, NodeInfo> FluentLambdaToOriginalNodeMap { get; set; }

        /// <summary>
        /// Registers one invocation and creates one part for each visible operator in the chain.
        /// Registering the same invocation twice makes Dictionary.Add throw, so ClearAll must run
        /// first. SemanticModel and FluentToOriginalQueryMap must be set beforehand.
        /// </summary>
        public void SetInvocationParts(InvocationExpressionSyntax invocationExpressionSyntax, 
                                       SyntaxNode originalLinqQuery, 
                                       bool invocationThrowException = false)
        {
            var partContianer = new InvocationPartsContainer(new FlowTracerSyntaxRewriter(invocationExpressionSyntax, 
                                                                                          SemanticModel, 
                                                                                          false).Visit(invocationExpressionSyntax));

            // The container is registered before any parts are built, so an invocation whose
            // operators are all hidden still appears in FluentInvocations with no parts.
            _invocationToPartsContainersMapping.Add(invocationExpressionSyntax, partContianer);
            
            // This second rewriter supplies the graph-building node, the operator nodes in order,
            // and each operator's index.
            var rewriter = new FlowGraphSyntaxRewriter(invocationExpressionSyntax, SemanticModel);

            rewriter.Visit(invocationExpressionSyntax);

            _injector.BuildInvocationToGeneratePE(rewriter.BuildGraphNode, originalLinqQuery, invocationExpressionSyntax);

            foreach (var extensionSyntax in rewriter.ExtensionsByIndex)
            {
                // Matching is done in chain order, so each call claims the next unused equivalent
                // anchor.
                var currentNodeInfo = FindNextEquivalentNodeInfo(extensionSyntax);

                // A matched entry marked not to be shown suppresses the part but still claims its
                // anchor. An operator with no match at all is kept as a plain fluent part.
                if (currentNodeInfo != null && !currentNodeInfo.ShowIt)
                {
                    continue;
                }

                // The fifth argument is true exactly when an original-query entry was matched.
                var fluentPart = new FluentPart(rewriter.GetOperationIndex(extensionSyntax),
                                                rewriter.BuildGraphNode,
                                                invocationExpressionSyntax,
                                                originalLinqQuery,
                                                (currentNodeInfo == null) == false,
                                                invocationThrowException);

                // Must run before AddPart, because AddPart keys the part by the end-span target
                // assigned here.
                SetVisualizationTargets(fluentPart, extensionSyntax, currentNodeInfo);

                partContianer.AddPart(fluentPart);
            }            
        }

        /// <summary>
        /// Scans the map in its enumeration order for anchors equivalent to the node. It takes the
        /// first unused one, or falls back to the first equivalent one if all are used. For
        /// example, with equivalent anchors A1 and A2, the first call gets A1, the second A2 and a
        /// third A1 again. Returns null when nothing is equivalent.
        /// </summary>
        private NodeInfo FindNextEquivalentNodeInfo(SyntaxNode extensionNode)
        {
            SyntaxNode nextToUse = null;

            foreach (var pair in FluentToOriginalQueryMap)
            {
                var matchingAnchor = pair.Key;
                if (SyntaxFactory.AreEquivalent(matchingAnchor, extensionNode))
                {
                    if (!_usedNodesForParts.Contains(matchingAnchor))
                    {
                        nextToUse = matchingAnchor;
                        break;
                    }

                    if (nextToUse == null)
                    {
                        nextToUse = matchingAnchor;
                    }
                }
            }

            if (nextToUse == null)
            {
                return null;
            }

            // On the fallback path the anchor is already in the set, and the HashSet ignores the
            // repeat.
            _usedNodesForParts.Add(nextToUse);

            return FluentToOriginalQueryMap[nextToUse];
        }

        /// <summary>
        /// The end-span targets are zero-length spans at the end of the node; a node spanning 10 to
        /// 25 gets TextSpan(25, 0). For transformed parts the original target is placed at the end
        /// of the matched original span.
        /// </summary>
        private void SetVisualizationTargets(FluentPart part, SyntaxNode fluentNode, NodeInfo nodeInfo)
        {
            part.PartVisualizationTargetWithEndTextSpan = new VisualizationTarget(fluentNode, GetTextSpan(fluentNode));

            if (part.IsTransformedSyntax)
            {
                part.OriginalPartVisualizationTargetWithEndTextSpan = 
                                new VisualizationTarget(nodeInfo.Node, GetTextSpan(nodeInfo.Span));
            }
            else
            {
                part.OriginalPartVisualizationTargetWithEndTextSpan = part.PartVisualizationTargetWithEndTextSpan;
            }

            SetVisualizationTargets(part, nodeInfo);
        }

        private void SetVisualizationTargets(FluentPart part, NodeInfo nodeInfo)
        {
            // Operation index 0 is the chain's source, which gets its own naming rules.
            if (part.OperationIndex == 0)
            {
                SetSourceVisualizationTarget(part, nodeInfo);
                return;
            }

            SetNotSourceVisualizationTarget(part, nodeInfo);
        }

        private void SetNotSourceVisualizationTarget(FluentPart part, NodeInfo nodeInfo)
        {
            if (part.IsTransformedSyntax)
            {
                SetComprehensionVisualizationTarget(part, nodeInfo);
                return;
            }

            SetFluentVisualizationTarget(part);
        }

        /// <summary>
        /// For a member-access invocation such as items.Where(x =&gt; x &gt; 1), the name is
        /// "Where". The name target covers the name, and the name-and-parameters target runs from
        /// the W through the closing parenthesis. Other shapes fall back to the node's full trimmed
        /// text and the original end-span target.
        /// </summary>
        private void SetFluentVisualizationTarget(FluentPart part)
        {            
            var invocationExpressionSyntax
                    = part.PartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode() as InvocationExpressionSyntax;

            var simpleName = (invocationExpressionSyntax?.Expression as MemberAccessExpressionSyntax)?.Name;

            if (simpleName == null)
            {
                part.OperationName = part.PartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode().ToFullString().Trim();
                part.ExceptionVisualizationTarget = part.OriginalPartVisualizationTargetWithEndTextSpan;
                part.InvocationNameAndParametersVisualizationTarget = part.ExceptionVisualizationTarget;
                part.InvocationNameVisualizationTarget = part.ExceptionVisualizationTarget;
                return;
            }

            var argumentList = invocationExpressionSyntax.ArgumentList;

            part.OperationName = simpleName.ToFullString().Trim();
            part.InvocationNameVisualizationTarget = new VisualizationTarget(simpleName);
            // If the invocation has no argument list, the range ends where the name ends.
            part.InvocationNameAndParametersVisualizationTarget =
                new VisualizationTarget(simpleName,
                                        TextSpan.FromBounds(simpleName.SpanStart,
                                                            argumentList?.Span.End ?? simpleName.Span.End));

            part.ExceptionVisualizationTarget = part.InvocationNameAndParametersVisualizationTarget;
        }

        /// <summary>
        /// When the original entry carries a keyword from query syntax, that keyword's text becomes
        /// the name and its span becomes the name target. Otherwise the original node is treated
        /// like a fluent invocation, with the same fallbacks.
        /// </summary>
        private void SetComprehensionVisualizationTarget(FluentPart part, NodeInfo nodeInfo)
        {
            var keyword = nodeInfo.Keyword;
            if (keyword != null)
            {
                part.OperationName = keyword.Value.ValueText;
                part.InvocationNameVisualizationTarget = new VisualizationTarget(nodeInfo.Node, keyword.Value.Span);
                part.InvocationNameAndParametersVisualizationTarget = new VisualizationTarget(nodeInfo.Node, nodeInfo.Span);
                part.ExceptionVisualizationTarget = part.InvocationNameAndParametersVisualizationTarget;
                return;
            }

            var invocationExpressionSyntax = nodeInfo.Node as InvocationExpressionSyntax;

            var simpleName = (invocationExpressionSyntax?.Expression as MemberAccessExpressionSyntax)?.Name;

            if (simpleName == null)
            {
                part.OperationName = nodeInfo.Node.ToFullString().Trim();
                part.ExceptionVisualizationTarget = part.OriginalPartVisualizationTargetWithEndTextSpan;
                part.InvocationNameAndParametersVisualizationTarget = part.ExceptionVisualizationTarget;
                part.InvocationNameVisualizationTarget = part.ExceptionVisualizationTarget;
                return;
            }

            part.OperationName = simpleName.ToFullString().Trim();
            part.InvocationNameVisualizationTarget = new VisualizationTarget(simpleName);

            var argumentList = invocationExpressionSyntax.ArgumentList;

            part.InvocationNameAndParametersVisualizationTarget =
                new VisualizationTarget(simpleName,
                 TextSpan.FromBounds(simpleName.SpanStart, argumentList?.Span.End ?? simpleName.Span.End));

            part.ExceptionVisualizationTarget = part.InvocationNameAndParametersVisualizationTarget;
        }

        /// <summary>
        /// Handles the source part. A transformed part is named by its keyword, or "Source" when
        /// there is none, and all targets use the original node. An untransformed part is always
        /// named "Source"; its name-and-parameters target covers the whole invocation rather than
        /// starting at the member name.
        /// </summary>
        private void SetSourceVisualizationTarget(FluentPart part, NodeInfo nodeInfo)
        {
            if (part.IsTransformedSyntax)
            {
                part.ExceptionVisualizationTarget = new VisualizationTarget(nodeInfo.Node, nodeInfo.Span);
                part.InvocationNameAndParametersVisualizationTarget = new VisualizationTarget(nodeInfo.Node, nodeInfo.Span);

                TextSpan nameTextSpan;

                var keyword = nodeInfo.Keyword;
                if (keyword != null)
                {
                    part.OperationName = keyword.Value.ValueText;
                    nameTextSpan = keyword.Value.Span;
                }
                else
                {
                    part.OperationName = "Source";
                    nameTextSpan = nodeInfo.Node.Span;
                }

                part.InvocationNameVisualizationTarget = new VisualizationTarget(nodeInfo.Node, nameTextSpan);
                return;
            }

            var invocationExpressionSyntax
                    = part.PartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode() as InvocationExpressionSyntax;

            var simpleName = (invocationExpressionSyntax?.Expression as MemberAccessExpressionSyntax)?.Name;

            part.OperationName = "Source";

            if (simpleName == null)
            {
                part.ExceptionVisualizationTarget = part.OriginalPartVisualizationTargetWithEndTextSpan;
                part.InvocationNameAndParametersVisualizationTarget = part.ExceptionVisualizationTarget;
                part.InvocationNameVisualizationTarget = part.ExceptionVisualizationTarget;
                return;
            }

            part.ExceptionVisualizationTarget = part.OriginalPartVisualizationTargetWithEndTextSpan;
            part.InvocationNameVisualizationTarget = new VisualizationTarget(simpleName);
            part.InvocationNameAndParametersVisualizationTarget = new VisualizationTarget(invocationExpressionSyntax);
        }

        /// <summary>
        /// Zero-length span at the node's end, used as an anchor after the node rather than a
        /// highlight over it.
        /// </summary>
        private TextSpan GetTextSpan(SyntaxNode node) => new TextSpan(node.Span.End, 0);
        private TextSpan GetTextSpan(TextSpan span) => new TextSpan(span.End, 0);
        
        /// <summary>
        /// Every failure path here shows a toast and returns null, so the container's analyzer
        /// stays unset and the build is retried on the next request.
        /// </summary>
        private FlowGraphAnalyzer BuildFlowGraphAnalyzer(FluentPart selectedPart)
        {
            var fluentInjectionResult = _injector.GetOrBuildGraphInjector(selectedPart.BuildGraphNode);

            if(fluentInjectionResult.Error != null)
            {
                ToastManager.ToastError(fluentInjectionResult.Error.UserMessage, selectedPart);
                return null;
            }

            System.Diagnostics.Stopwatch sw = new System.Diagnostics.Stopwatch();
            sw.Start();
            // Appends a call to the injected invocation text, so the debuggee serializes the graph
            // and returns a file path.
            var serializeGraphExpression = fluentInjectionResult.InvocationExpression + ".SerializeToFile()";
            var pathWithId = EvaluateWithThreadSlippingIfNecessary(serializeGraphExpression);

            var errorMessage = "An error occurred while evaluating LINQ query.";
            // When the invalid value has non-blank text, it is added to the toast on a new line
            // after the generic message.
            if (pathWithId is ProfilingServerShared.InvalidDataValue)
            {
                var stackTrace = pathWithId.GetMemberForComparison(nameof(Exception.StackTrace));
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    $"Cannot show LINQ operator results because an error has occured in the debugee: {pathWithId} \r\n" +
                    $"when evaluating: {serializeGraphExpression}. \r\n" + stackTrace);

                string errorMsg = pathWithId?.ToString();
                if (!string.IsNullOrWhiteSpace(errorMsg))
                {
                    ToastManager.ToastError(errorMessage + "\n"+ errorMsg, selectedPart);
                }
                else
                {
                    ToastManager.ToastError(errorMessage, selectedPart);
                }
                return null;
            }

            // Anything that is not a DebugValue, or one that represents a thrown exception, is
            // logged with its stack trace when available.
            var dataValue = pathWithId as DebugValue;
            if (dataValue == null || dataValue.RepresentsThrownException)
            {
                var errorStackTrace = dataValue?.GetMemberForComparison(nameof(Exception.StackTrace));
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI(
                    $"Failed to serialize graph, received error: {pathWithId} \r\n" +
                    $"when evaluating: {serializeGraphExpression}. \r\n" + errorStackTrace);
                ToastManager.ToastError(errorMessage, selectedPart);
                return null;
            }

            // The raw string result is used as the path of the serialized graph file.
            string filePath = dataValue.GetRawString();

            // The flag is set before deserializing, so the debuggee cache is cleaned at the next
            // ClearAll even if reading the file fails.
            MarkThatShouldCleanDebugeeGraph();


            FlowGraphProxy graph = null;
            try
            {
                graph = FlowGraphProxy.DeserializeFromFile(filePath);
            }
            catch (Exception exception)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Failed desirializing fluent graph from file {filePath}", exception);
                ToastManager.ToastError(errorMessage, selectedPart);
                return null;
            }
            // The measured time covers the debuggee evaluation and the deserialization, not the
            // injector step.
            sw.Stop();

            var success = $"Succeed geting flow graph with id={graph.Id}. \r\n" +
                $"Total time for serialize and de-serialize FlowGraph using ProtoBug file {sw.ElapsedMilliseconds} millisecond";
            Logger.SolvaVex.Info(success);

            return new FlowGraphAnalyzer(graph);
        }

        private void MarkThatShouldCleanDebugeeGraph()
        {
            _needToCleanDebugee = true;
        }

        /// <summary>
        /// On an invalid value or a thrown exception it logs a warning and returns with the flag
        /// still set, so the next ClearAll tries again.
        /// </summary>
        private void CleanDebugeeData()
        {
            var expressionClearingProbe = "GALTEZA.Misc.ClearProbeCache()";
            var pathWithId = EvaluateWithThreadSlippingIfNecessary(expressionClearingProbe);

            if (pathWithId is ProfilingServerShared.InvalidDataValue || pathWithId.RepresentsThrownException)
            {
                var errorStackTrace = pathWithId?.GetMemberForComparison(nameof(Exception.StackTrace));
                var errorMessage = "Failed to clean debugee cache \r\n" +
                    $"when evaluating: {expressionClearingProbe}. \r\n" + errorStackTrace;
                Logger.SolvaVex.Warn(errorMessage);
                return;
            }

            _needToCleanDebugee = false;
        }

        /// <summary>
        /// Evaluates once with the fourth flag false. Only when the result is a
        /// RequiresAllThreadsToRunValue does it evaluate again with that flag true.
        /// </summary>
        private static ProfilingServerShared.IDataValue EvaluateWithThreadSlippingIfNecessary(string expressionText)
        {
            var evaluator = new Visualizer.ExpressionEvaluation.VsSDKExpressionEvaluator();
            ProfilingServerShared.IDataValue resultDataValue = evaluator.EvaluateExpression(expressionText, true, 10_000, false, false);

            // This should never happen, because all Fluent dependant threads are frozen by design.
            if (resultDataValue is Visualizer.WatchTree.Model.RequiresAllThreadsToRunValue)
            {
                resultDataValue = evaluator.EvaluateExpression(expressionText, true, 10_000, true, false);
            }

            return resultDataValue;
        }

        /// <summary>
        /// Scans all registrations rather than indexing, so an unregistered invocation yields an
        /// empty sequence instead of throwing.
        /// </summary>
        public IEnumerable<FluentPart> GetPartsByInvocation(InvocationExpressionSyntax fluentInvocation) 
        {
            return _invocationToPartsContainersMapping.Where(p => p.Key == fluentInvocation)
                                                      .SelectMany(p => p.Value.Parts);
        } 

        /// <summary>
        /// Unlike GetPartsByInvocation, an unregistered invocation makes the indexer throw
        /// KeyNotFoundException.
        /// </summary>
        public SyntaxNode GetFlowTracer(InvocationExpressionSyntax fluentInvocation)
        {
            return _invocationToPartsContainersMapping[fluentInvocation].FlowTracerNode;
        }

        /// <summary>
        /// Cleans the debuggee first, while the flag still reflects earlier serialization. The
        /// mapping is emptied before the selection setters run, so they find no parts and store
        /// null. Clearing the selection then deactivates without raising SelectedPartChanged. Pin
        /// and highlight events fire only if those were set. The two maps become null and must be
        /// set again before the next SetInvocationParts.
        /// </summary>
        public void ClearAll()
        {
            if (_needToCleanDebugee)
            {
                CleanDebugeeData();
            }

            _injector.ClearCache();
            
            _invocationToPartsContainersMapping.Clear();
            _usedNodesForParts.Clear();

            SelectedPart = null;                        
            PinnedPart = null;
            HighlightedPart = null;
            FluentToOriginalQueryMap = null;
            FluentLambdaToOriginalNodeMap = null;
            PartialResultsWindowShownOnce = false;
        }

        /// <summary>
        /// Resets every flag, then flags parts whose operation index lies between the pinned and
        /// hovered indices, inclusive. For example, pinned index 4 and hovered index 1 flag indices
        /// 1 to 4. Nothing is flagged unless both parts belong to the same query.
        /// </summary>
        private void RefreshHighlightedFromHoveredToPinned()
        {
            Parts.ForEach(p => p.IsHighlightedFromHoveredToPinned = false);

            if (PinnedPart == null || HighlightedPart == null)
            {
                return;
            }

            var pinnedOperationIndex = PinnedPart.OperationIndex;
            var highlightedOperationIndex = HighlightedPart.OperationIndex;

            var startIndex = Math.Min(pinnedOperationIndex, highlightedOperationIndex);
            var endIndex = Math.Max(pinnedOperationIndex, highlightedOperationIndex);

            for (var fromIndex = startIndex; fromIndex <= endIndex; fromIndex++)
            {
                // Both query checks are needed, so operators from another chain with the same
                // index are not flagged.
                Parts.Where(p => p.EntireLinqQuery == PinnedPart.EntireLinqQuery &&
                                 p.EntireLinqQuery == HighlightedPart.EntireLinqQuery &&
                                 p.OperationIndex == fromIndex)
                     .ForEach(p => p.IsHighlightedFromHoveredToPinned = true);
            }
        }

        /// <summary>
        /// Same range rule as the hovered range, but between the pinned and selected parts, setting
        /// IsPartFromSelectedToPinned.
        /// </summary>
        private void RefreshPartsFromSelectedToPinned()
        {
            Parts.ForEach(p => p.IsPartFromSelectedToPinned = false);

            if (PinnedPart == null || SelectedPart == null)
            {
                return;
            }

            var pinnedOperationIndex = PinnedPart.OperationIndex;
            var highlightedOperationIndex = SelectedPart.OperationIndex;

            var startIndex = Math.Min(pinnedOperationIndex, highlightedOperationIndex);
            var endIndex = Math.Max(pinnedOperationIndex, highlightedOperationIndex);

            for (var fromIndex = startIndex; fromIndex <= endIndex; fromIndex++)
            {
                Parts.Where(p => p.EntireLinqQuery == PinnedPart.EntireLinqQuery &&
                                 p.EntireLinqQuery == SelectedPart.EntireLinqQuery &&
                                 p.OperationIndex == fromIndex)
                     .ForEach(p => p.IsPartFromSelectedToPinned = true);
            }
        }

        public event EventHandler ExceptionHudUpdated;

        /// <summary>
        /// Reset to false by ClearAll.
        /// </summary>
        public bool PartialResultsWindowShownOnce { get; set; } = false;

        /// <summary>
        /// Parts is a SelectMany result and never null, so the answer is whether any registered
        /// part has SelectedIndexThrowException set; the passed node does not take part in the
        /// check.
        /// </summary>
        public bool IsShowingExceptionOverNode(SyntaxNode syntaxNode)
        {
            var parts = Parts;
            if (parts == null)
            {
                return false;
            }

            return parts.Any(p => p.SelectedIndexThrowException);
        }
    }
}
