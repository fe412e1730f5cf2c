/*
 * Gets the runtime results of a fluent query from the debugged process and caches each result per
 * graph. It builds C# expression strings that look up the graph by its Guid through
 * GetExistingFlowGraph, then evaluates them with VsSDKExpressionEvaluator. GetPartExecutionResult
 * decides which payloads to fetch from the operator's representation type. GetResultsByEdges and
 * GetResultsByNodes fetch results for lists of indexes and also key them by the selected part's
 * build-graph expression. GetCacheForPart creates caches lazily per Guid, and ClearCache drops all
 * of them at once. An error value from the evaluator becomes an ApplicationException carrying the
 * expression and the stack trace. A result that is not a DebugValue comes back as null and is not
 * cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Text;
using GALTEZA;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer.ExpressionEvaluation;
using ProfilingServerShared;
using DebuggerShared.Visualizer.FluentAnalysis;

namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
    /// <summary>
    /// A shared MEF part, so there is one instance, and one set of caches, per composition
    /// container for both export contracts.
    /// </summary>
    [Export,Export(typeof(IFlowExecutionService)),PartCreationPolicy(CreationPolicy.Shared)]
    internal class FlowExecutionService : IFlowExecutionService
    {
        private readonly IFluentPartState _fluentPartState;
        private readonly FluentAnalysisGraphInjector _injector;

        /// <summary>
        /// Maps a graph Guid to its cache. It is not readonly because ClearCache swaps in a new
        /// map.
        /// </summary>
        private Dictionary<Guid, FlowExecutionCachePerPart> _cachePerPart =
            new Dictionary<Guid, FlowExecutionCachePerPart>();
        /// <summary>
        /// Taken only while a missing cache is created. Reads of the per-graph dictionaries happen
        /// outside it.
        /// </summary>
        private object _getCacheLock = new object();

        [ImportingConstructor]
        public FlowExecutionService(IFluentPartState fluentPartState, FluentAnalysisGraphInjector injector)
        {
            // A failure here is logged without showing the error UI and is not rethrown, so
            // composition can still produce the instance.
            try
            {
                _fluentPartState = fluentPartState;
                _injector = injector;
            }
            catch (Exception ex)
            {
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
            }
        }

        /// <summary>
        /// The first check reads without the lock. On a miss it locks and checks again with
        /// TryGetValue, so two callers asking for the same new Guid share one instance and Add
        /// never sees a duplicate key.
        /// </summary>
        public FlowExecutionCachePerPart GetCacheForPart(Guid graphId)
        {
            if (_cachePerPart.ContainsKey(graphId))
            {
                return _cachePerPart[graphId];
            }

            lock (_getCacheLock)
            {
                FlowExecutionCachePerPart cachePerPart;
                if (!_cachePerPart.TryGetValue(graphId, out cachePerPart))
                {
                    cachePerPart = new FlowExecutionCachePerPart();
                    _cachePerPart.Add(graphId, cachePerPart);
                }

                return cachePerPart;
            }
        }

        /// <summary>
        /// Returns an array whose layout depends on the operator's representation type.
        /// ValueProvider gives [input]. SingleValue gives [input, output]. NodesDictionary gives
        /// [input, input edges by source, output]. EdgesDictionary gives [input, edges by source,
        /// edges by target, output]. Optimizable gives [input, optimization, output]. Any other
        /// type gives an empty array. Identifiers are only looked up once a branch needs them.
        /// </summary>
        public DebugValue[] GetPartExecutionResult(FluentPart fluentPart)
        {

            var flowGraph = _fluentPartState.GetOrCeateSpecificLinqGraphAnalyzer(fluentPart).Graph;
            var inputIdentifier = flowGraph.GetConsumedIdentifier(fluentPart.OperationIndex);
            // If the operator has no behavior, the enum's default value is used and goes through
            // the same comparisons as any other value.
            var extensionRepresentationType = flowGraph.GetOperatorBehavior(fluentPart.OperationIndex)?.Representation ??
                                              default(ExtensionRepresentationType);
            if (extensionRepresentationType == ExtensionRepresentationType.ValueProviderExtension)
            {
                return new[] { GetPayloadByOperationAndLambdaIndex(inputIdentifier.OperationIndex, inputIdentifier.LambdaIndex, flowGraph.Id) };
            }
            // Looked up only after the value-provider case, which needs no output.
            var outputIdentifier = flowGraph.GetProducedIdentifier(fluentPart.OperationIndex);
            if (extensionRepresentationType == ExtensionRepresentationType.SingleValueExtension)
            {
                return new[] { GetPayloadByOperationAndLambdaIndex(inputIdentifier.OperationIndex, inputIdentifier.LambdaIndex, flowGraph.Id), GetPayloadByOperationAndLambdaIndex(outputIdentifier.OperationIndex, outputIdentifier.LambdaIndex, flowGraph.Id) };
            }
            // The edge payload is requested with the input identifier, not the output one.
            if (extensionRepresentationType == ExtensionRepresentationType.NodesDictionaryExtension)
            {
                return new[]
                {
                    GetPayloadByOperationAndLambdaIndex(inputIdentifier.OperationIndex, inputIdentifier.LambdaIndex, flowGraph.Id),
                    GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex(inputIdentifier.OperationIndex, inputIdentifier.LambdaIndex, flowGraph.Id),
                    GetPayloadByOperationAndLambdaIndex(outputIdentifier.OperationIndex, outputIdentifier.LambdaIndex, flowGraph.Id)
                };
            }
            if (extensionRepresentationType == ExtensionRepresentationType.EdgesDictionaryExtension)
            {
                return new[]
                {
                    GetPayloadByOperationAndLambdaIndex(inputIdentifier.OperationIndex, inputIdentifier.LambdaIndex, flowGraph.Id),
                    GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex(inputIdentifier.OperationIndex, inputIdentifier.LambdaIndex, flowGraph.Id),
                    GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex(inputIdentifier.OperationIndex, inputIdentifier.LambdaIndex, flowGraph.Id),
                    GetPayloadByOperationAndLambdaIndex(outputIdentifier.OperationIndex, outputIdentifier.LambdaIndex, flowGraph.Id)
                };
            }
            // Needed only by the optimizable case, so it is resolved after all the dictionary
            // cases have returned.
            var optimizationIdentifier = flowGraph.GetLambdaIdentifier(fluentPart.OperationIndex, LambdaIdentifier.Optimization);
            if (extensionRepresentationType == ExtensionRepresentationType.OptimizableExtension)
            {
                return new[] { GetPayloadByOperationAndLambdaIndex(inputIdentifier.OperationIndex, inputIdentifier.LambdaIndex, flowGraph.Id), GetPayloadByOperationAndLambdaIndex(optimizationIdentifier.OperationIndex, optimizationIdentifier.LambdaIndex, flowGraph.Id), GetPayloadByOperationAndLambdaIndex(outputIdentifier.OperationIndex, outputIdentifier.LambdaIndex, flowGraph.Id) };
            }
            // Any other representation type yields an empty array rather than null.
            return new DebugValue[0];
        }


        /// <summary>
        /// Cache-first lookup of one payload. On a miss it evaluates the expression in the debugger
        /// and stores the value under the (operationIndex, lambdaIndex) key of this graph's cache.
        /// </summary>
        private DebugValue GetPayloadByOperationAndLambdaIndex(int operationIndex, int lambdaIndex, Guid graphId)
        {
            var cacheForPart = GetCacheForPart(graphId);
            var payloadsByOperationAndLambdaIndexKey = new FlowExecutionCachePerPart.PayloadsByOperationAndLambdaIndexKey(operationIndex, lambdaIndex);
            DebugValue result;
            if (!cacheForPart.PayloadsByOperationAndLambdaIndexCache.TryGetValue(payloadsByOperationAndLambdaIndexKey,
                out result))
            {
                // For operation 3 and lambda 1 this gives the GetExistingFlowGraph(new
                // global::System.Guid("…")) prefix followed by
                // ".GetPayloadsByOperationAndLambdaIndex(3, 1)".
                var exp = ParseGetExistingGraphMethod(graphId)+ string.Format(
                       ".GetPayloadsByOperationAndLambdaIndex({0}, {1})",
                       operationIndex, lambdaIndex);
                var evaluateResult = new VsSDKExpressionEvaluator().EvaluateExpression(exp, true);
                var errorResult = evaluateResult as InvalidDataValue;
                // This method also fails when the evaluated value represents an exception thrown
                // in the debuggee, not only on InvalidDataValue. The stack trace is read from the
                // evaluated value itself.
                if (evaluateResult is InvalidDataValue || evaluateResult.RepresentsThrownException)
                {
                    var stackTrace = evaluateResult.GetMemberForComparison("StackTrace");
                    throw new ApplicationException(string.Format("Cannot get LINQ GetPayloadsByOperationAndLambdaIndex for query index {0} lambda index {1} because an error has occured in the debugger: \r\n{2} \r\n", operationIndex, lambdaIndex, errorResult) + string.Format("when evaluating: {0}. \r\n{1}", exp, stackTrace)); 
                }
                // Only non-null DebugValue results are cached. Otherwise result stays at the
                // default from TryGetValue (null), and the next call evaluates again.
                var results = evaluateResult as DebugValue;
                if (results != null)
                {
                    result = results;
                    cacheForPart.PayloadsByOperationAndLambdaIndexCache.Add(payloadsByOperationAndLambdaIndexKey,
                        result);
                }
            }

            return result;
        }

        /// <summary>
        /// Works the same way as the single-payload lookup but calls the graph's source-ordered
        /// edge method and uses its own cache. Here only an InvalidDataValue raises an error.
        /// </summary>
        private DebugValue GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex(int operationIndex, int lambdaIndex, Guid graphId)
        {
            var payloadsByOperationAndLambdaIndexKey = new FlowExecutionCachePerPart.PayloadsByOperationAndLambdaIndexKey(operationIndex, lambdaIndex);
            var cacheForPart = GetCacheForPart(graphId);
            DebugValue result;
            if (!cacheForPart.EdgePayloadsByOperationAndLambdaIndexOrderedBySourceCache.TryGetValue(payloadsByOperationAndLambdaIndexKey, out result))
            {
                var exp = ParseGetExistingGraphMethod(graphId) + string.Format(
                    ".GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex({0}, {1})",
                    operationIndex, lambdaIndex);
                var evaluateResult = new VsSDKExpressionEvaluator().EvaluateExpression(exp, true);
                var errorResult = evaluateResult as InvalidDataValue;
                if (errorResult != null)
                {
                    var stackTrace = errorResult.GetMemberForComparison("StackTrace");
                    throw new ApplicationException(string.Format("Cannot get LINQ GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex for query index {0} lambda index {1} because an error has occured in the debugger: \r\n{2} \r\n", operationIndex, lambdaIndex, errorResult) + string.Format("when evaluating: {0}. \r\n{1}", exp, stackTrace));
                }
                var results = evaluateResult as DebugValue;
                if (results != null)
                {
                    result = results;
                    cacheForPart.EdgePayloadsByOperationAndLambdaIndexOrderedBySourceCache.Add(payloadsByOperationAndLambdaIndexKey, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Mirror of the source-ordered lookup for target-ordered edges. It keeps results in the
        /// separate target cache, so the same key can hold different values in the two caches.
        /// </summary>
        private DebugValue GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex(int operationIndex, int lambdaIndex, Guid graphId)
        {
            var payloadsByOperationAndLambdaIndexKey = new FlowExecutionCachePerPart.PayloadsByOperationAndLambdaIndexKey(operationIndex, lambdaIndex);
            var cacheForPart = GetCacheForPart(graphId);
            DebugValue result;
            if (!cacheForPart.EdgePayloadsByOperationAndLambdaIndexOrderedByTargeteCache.TryGetValue(payloadsByOperationAndLambdaIndexKey, out result))
            {
                var exp = ParseGetExistingGraphMethod(graphId) + string.Format(
                    ".GetEdgesPayloadByOperationAndLambdaIndexOrderedByTargetIndex({0}, {1})",
                    operationIndex, lambdaIndex);
                var evaluateResult = new VsSDKExpressionEvaluator().EvaluateExpression(exp, true);
                var errorResult = evaluateResult as InvalidDataValue;
                if (errorResult != null)
                {
                    var stackTrace = errorResult.GetMemberForComparison("StackTrace");
                    throw new ApplicationException(string.Format("Cannot get LINQ GetEdgesPayloadByOperationAndLambdaIndexOrderedBySourceIndex for query index {0} lambda index {1} because an error has occured in the debugger: \r\n{2} \r\n", operationIndex, lambdaIndex, errorResult) + string.Format("when evaluating: {0}. \r\n{1}", exp, stackTrace));
                }
                var results = evaluateResult as DebugValue;
                if (results != null)
                {
                    result = results;
                    cacheForPart.EdgePayloadsByOperationAndLambdaIndexOrderedByTargeteCache.Add(payloadsByOperationAndLambdaIndexKey, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when no build-graph expression is available. The cache has two levels:
        /// build-graph expression, then index string. For edges with indexes 2, 5, 7 it evaluates
        /// "&lt;graph&gt;.GetPayloadsResultsByEdgeIndexes(2, 5, 7)". Index order matters, so [5, 2]
        /// and [2, 5] are cached separately. An empty sequence produces an empty argument list.
        /// </summary>
        public DebugValue GetResultsByEdges(IEnumerable<FlowEdge> edges, Guid graphId)
        {
            var buildGraph = GetBuildGraphNode();
            if (buildGraph == null)
            {
                return null;
            }
            var cache = GetCacheForPart(graphId);
            Dictionary<string, DebugValue> resultsOfTheBuildGraph;
            // Creates the inner dictionary the first time a build-graph expression is seen for
            // this graph.
            if (!cache.EdgesValueResults.TryGetValue(buildGraph, out resultsOfTheBuildGraph))
            {
                resultsOfTheBuildGraph = new Dictionary<string, DebugValue>();
                cache.EdgesValueResults.Add(buildGraph, resultsOfTheBuildGraph);
            }
            var indexesAsString = FormatNodesAsString(edges.Select(e=>e.Index));
            DebugValue result;
            if (!resultsOfTheBuildGraph.TryGetValue(indexesAsString, out result))
            {
                var graphGuidString = ParseGetExistingGraphMethod(graphId);
                var exp = string.Format("{0}.GetPayloadsResultsByEdgeIndexes({1})", graphGuidString, indexesAsString);
                var evaluateResult = new VsSDKExpressionEvaluator().EvaluateExpression(exp, true);
                var errorResult = evaluateResult as InvalidDataValue;
                if (errorResult != null)
                {
                    var stackTrace = errorResult.GetMemberForComparison("StackTrace");
                    throw new ApplicationException(string.Format("Cannot get LINQ results for edges because an error has occured in the debugger: \r\n{0} \r\n", errorResult) + string.Format("when evaluating: {0}. \r\n{1}", exp, stackTrace));
                }
                var results = evaluateResult as DebugValue;
                if (results != null)
                {
                    result = results;
                    resultsOfTheBuildGraph.Add(indexesAsString, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Node counterpart of GetResultsByEdges. It uses the separate NodesDebugValueResults map,
        /// so a node list and an edge list with the same indexes never share a cache entry.
        /// </summary>
        public DebugValue GetResultsByNodes(IEnumerable<FlowNode> nodes, Guid graphId)
        {
            var buildGraph = GetBuildGraphNode();
            if (buildGraph == null)
            {
                return null;
            }
            var cache = GetCacheForPart(graphId);
            Dictionary<string, DebugValue> resultsOfTheBuildGraph;
            if (!cache.NodesDebugValueResults.TryGetValue(buildGraph, out resultsOfTheBuildGraph))
            {
                resultsOfTheBuildGraph = new Dictionary<string, DebugValue>();
                cache.NodesDebugValueResults.Add(buildGraph, resultsOfTheBuildGraph);
            }
            var indexesAsString = FormatNodesAsString(nodes.Select(e => e.Index));
            DebugValue result;
            if (!resultsOfTheBuildGraph.TryGetValue(indexesAsString, out result))
            {
                var graphGuidString = ParseGetExistingGraphMethod(graphId);
                var exp = string.Format("{0}.GetPayloadsResultsByNodeIndexes({1})", graphGuidString, indexesAsString);
                var evaluateResult = new VsSDKExpressionEvaluator().EvaluateExpression(exp, true);
                var errorResult = evaluateResult as InvalidDataValue;
                if (errorResult != null)
                {
                    var stackTrace = errorResult.GetMemberForComparison("StackTrace");
                    throw new ApplicationException(string.Format("Cannot get LINQ results for nodes because an error has occured in the debugger: \r\n{0} \r\n", errorResult) + string.Format("when evaluating: {0}. \r\n{1}", exp, stackTrace));
                }
                var results = evaluateResult as DebugValue;
                if (results != null)
                {
                    result = results;
                    resultsOfTheBuildGraph.Add(indexesAsString, result);
                }
            }
            return result;
        }

        /// <summary>
        /// Builds the expression prefix that looks up the live graph in the debuggee. string.Format
        /// writes the Guid in its default hyphenated form, which the Guid(string) constructor
        /// parses back.
        /// </summary>
        private string ParseGetExistingGraphMethod(Guid graphGuid)
        {
           return string.Format(
                      "GALTEZA.EnumerableWrapperExtensions.GetExistingFlowGraph(new global::System.Guid(\"{0}\"))", graphGuid);
        }

        /// <summary>
        /// Requires _fluentPartState.SelectedPart to be set. It passes that part's BuildGraphNode
        /// to the injector and returns the injector's InvocationExpression, and callers treat a
        /// null return as "no results".
        /// </summary>
        private string GetBuildGraphNode()
        {
            var invocationExpression = _fluentPartState.SelectedPart.BuildGraphNode;
            var completeInjector = _injector.GetOrBuildGraphInjector(invocationExpression);
            return completeInjector.InvocationExpression;
        }

        /// <summary>
        /// Enumerates the indexes once through ToArray, writes each index except the last followed
        /// by ", ", then writes the last. For example [2, 5, 7] gives "2, 5, 7", [4] gives "4", and
        /// an empty input gives "".
        /// </summary>
        private string FormatNodesAsString(IEnumerable<int> indexes)
        {
            var indexesArray = indexes.ToArray();
            if (indexesArray.Length == 0)
            {
                return string.Empty;
            }
            var strB = new StringBuilder();
            for (int i = 0; i < indexesArray.Length - 1; i++)
            {
                strB.Append(indexesArray[i]);
                strB.Append(", ");
            }
            strB.Append(indexesArray.Last());
            return strB.ToString();
        }

        /// <summary>
        /// Replaces the whole map rather than clearing it, so any cache object a caller already
        /// holds keeps its contents but can no longer be reached through this service.
        /// </summary>
        public void ClearCache()
        {
             _cachePerPart =  new Dictionary<Guid, FlowExecutionCachePerPart>();
        }
    }
}
