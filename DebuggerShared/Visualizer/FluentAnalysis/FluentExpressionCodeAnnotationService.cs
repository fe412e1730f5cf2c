/*
 * Turns recorded execution results of a fluent LINQ chain into code annotations for the part of
 * the chain the user selected. Annotate takes a node identifier and asks the selected part's flow
 * graph analyzer for the default edge path to that node. It fetches the recorded values for those
 * edges from the flow execution service, and for the source node too when the path starts at
 * operator zero. From these it builds one view model per annotated lambda argument or source
 * expression. The view models go into the shared repository under the compact display type, and
 * the one whose expression overlaps the selected invocation becomes active, so a part must be
 * selected before Annotate runs.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.FluentAnalysis;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Roslyn;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.FluentAnalysis;
using DebuggerShared.Visualizer.StatementsVisualization;
using DebuggerShared.Visualizer.StatementsVisualization.Model;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters;
using ProfilingServerShared;
using SafeDebuggerShared.Helpers;

#endregion

namespace DebuggerShared.Visualizer.FluentAnalysis
{
    /// <summary>
    /// The shared creation policy makes MEF hand the same instance to every importer, so all
    /// callers drive the same repository state.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal class FluentExpressionCodeAnnotationService
    {
        /// <summary>
        /// Supplies the selected part, its invocation parts, semantic model and lambda map; every
        /// method below reads from it rather than from arguments.
        /// </summary>
        private readonly IFluentPartState _fluentPartState;
        private readonly IFlowExecutionService _flowExecutionService;
        private readonly CompleteExpressionViewModelRepository _completeExpressionViewModelRepository;
        private readonly LinqCompleteExpressionFactory _completeExpressionFactory;

        [ImportingConstructor]
        public FluentExpressionCodeAnnotationService(IFluentPartState fluentPartState,
            IFlowExecutionService flowExecutionService,
            CompleteExpressionViewModelRepository completeExpressionViewModelRepository,
            LinqCompleteExpressionFactory completeExpressionFactory)
        {
            try
            {
                _fluentPartState = fluentPartState;
                _flowExecutionService = flowExecutionService;
                _completeExpressionViewModelRepository = completeExpressionViewModelRepository;
                _completeExpressionFactory = completeExpressionFactory;
            }
            catch (Exception ex)
            {
                // Any failure here is only logged, without an error dialog, so the part is still
                // created.
                ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor",ex);
            }
        }

        public void Annotate(NodeIdentifier nodeIdentifier)
        {
            // Every later step reads the selected part, so a missing selection is rejected up
            // front.
            if (null == _fluentPartState.SelectedPart)
                throw new NullReferenceException();

            var graphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();

            // Only the compact set is rebuilt; earlier annotations are cleared before the new ones
            // are added.
            _completeExpressionViewModelRepository.Clear(StatementDisplayType.Compact);

            var newCompleteViewModels =
                GetCompleteExpressionViewModelsBySelected(graphAnalyzer,
                    nodeIdentifier.OperatorIndex,
                    nodeIdentifier.LambdaIndex,
                    nodeIdentifier.IndexInOperatorLambda).ToList();

            foreach (var completeExpressionViewModel in newCompleteViewModels)
                _completeExpressionViewModelRepository.AddViewModel(completeExpressionViewModel, 0, StatementDisplayType.Compact);

            // Switching only when needed avoids a redundant display change when compact is already
            // showing.
            if(_completeExpressionViewModelRepository.CurrentDisplayType != StatementDisplayType.Compact)
                _completeExpressionViewModelRepository.SwitchDisplayType(StatementDisplayType.Compact);

            // May set null when no view model overlaps the selection or the lambda index has no
            // match.
            _completeExpressionViewModelRepository.ActiveVisualizationViewModel = 
                FindActiveViewModel(newCompleteViewModels, nodeIdentifier.LambdaIndex);
        }

        /// <summary>
        /// Picks the view model to activate among those whose single shown expression intersects
        /// the selected invocation's name-and-arguments span.
        /// </summary>
        private CompleteExpressionViewModel FindActiveViewModel(IEnumerable<CompleteExpressionViewModel> viewModels, int lambdaIndex)
        {
            TextSpan selectedPartSpan = _fluentPartState.SelectedPart.InvocationNameAndParametersVisualizationTarget.TextSpan;
            // Single assumes each view model carries exactly one value, which holds for both
            // creator methods below since each adds one ExpressionWithValue.
            var matches = viewModels.Where(vm =>
                                    vm.ValuesPresented.Any() &&
                                    selectedPartSpan.IntersectsWith(vm.ValuesPresented.Single().Expression.Span))
                                .ToArray();

            // With no matches this yields null, the default of an empty array.
            if (matches.Length == 0)
                return matches.LastOrDefault();

            if (1 == matches.Length)
                return matches[0];

            // Method with lambda more then once like OfType<IStatementSyntax>(x => x != null).OfType<IStatementSyntax>(x => x != null)
            if (lambdaIndex < matches.Length)
                return matches[lambdaIndex];

            return null;
        }

        /// <summary>
        /// Unlike Annotate, this also hides the display by switching to None instead of Compact.
        /// </summary>
        public void ClearAll()
        {
            _completeExpressionViewModelRepository.Clear(StatementDisplayType.Compact);
            _completeExpressionViewModelRepository.SwitchDisplayType(StatementDisplayType.None);
        }

        #region Private methods

        /// <summary>
        /// Get all complete expressions by selected part
        /// 1. The start of the called part like Select, Where (but also Any() or Count())) has annotions on the last node results
        /// 2. The end of called part like Select, Where (but also Any() or Count())) has annotions on the first node results
        /// </summary>
        private IEnumerable<CompleteExpressionViewModel> GetCompleteExpressionViewModelsBySelected(FlowGraphAnalyzer graphAnalyzer,
            int operationIndex, int lambdaIndex, int indexInOperatorLambda)
        {
            // The graph id keys the recorded results in the flow execution service, so both edge
            // and node lookups need it.
            Guid graphId = graphAnalyzer.Graph.Id;

            var nodeIdentifier = new NodeIdentifier(operationIndex, lambdaIndex, indexInOperatorLambda); 
            var edges = graphAnalyzer.GetDefaultEdgePathByNodeIdentifier(nodeIdentifier).ToArray();

            // No edges means the identifier has no incoming path; only a source node at operator
            // zero can still be annotated, with its own recorded value.
            if(edges.Length == 0)
            {
                var node = graphAnalyzer.GetFlowNodeByNodeIdentifier(nodeIdentifier);
                if (node == null)
                    return Enumerable.Empty<CompleteExpressionViewModel>();    

                return node.OperatorIndex == 0 ?
                    GetExtensionCompleteExpressionViewModelsForSource(node, graphId)
                    : Enumerable.Empty<CompleteExpressionViewModel>();
            }

            // A path starting at operator zero also gets an annotation for the source variable
            // itself, alongside the lambda annotations.
            if (edges.First().Source.OperatorIndex == 0)
            {
                var source = GetExtensionCompleteExpressionViewModelsForSource(edges.First().Source,
                        graphId);
                var lambdas = GetLambdaCompleteExpressionViewModels(graphAnalyzer,
                        edges.ToArray());

                // Union also drops duplicates under the view model's equality.
                return source.Union(lambdas);
            }

            return GetLambdaCompleteExpressionViewModels(graphAnalyzer,
                        edges.ToArray());
        }

        /// <summary>
        /// Builds a single view model showing the recorded value of the source node on its original
        /// syntax.
        /// </summary>
        private IEnumerable<CompleteExpressionViewModel> GetExtensionCompleteExpressionViewModelsForSource(FlowNode node, Guid graphId)
        {
            // The params method is given an explicit array holding just this node.
            var result = GetPayloadsResultsByNodeIndexes(graphId, new FlowNode[] {node});
            if (result == null)
                return Enumerable.Empty<CompleteExpressionViewModel>();
            
            // values[0] requires the result to hold at least one member; the as cast gives null if
            // it is not a DebugValue.
            IDataValue[] values = result.DataMembers.ToArray();

            // First throws if no invocation part has this operation index; the original (not
            // rewritten) syntax is used for the source.
            var syntaxNode = _fluentPartState.SelectedInvocationParts.First(p => p.OperationIndex == node.OperatorIndex)
                                    .OriginalPartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken.AsNode();

            return (CreateCompleteExpressionViewModelForExtension(syntaxNode, values[0] as DebugValue))
                        .Yield();
        }

        /// <summary>
        /// Wraps one syntax node and its value in a succeeded statement result rooted at the
        /// original LINQ query, then lets the factory build and initialize the view model.
        /// </summary>
        private CompleteExpressionViewModel CreateCompleteExpressionViewModelForExtension(SyntaxNode syntaxNode,
            DebugValue debugValue)
        {
            var originalQuery = _fluentPartState.SelectedPart.OriginalLinqQuery;
            var statementResult = new StatementVisualizationResult(originalQuery) {Succeeded = true};
            statementResult.ExpressionValues.Add(new ExpressionWithValue(syntaxNode, debugValue));
            var viewModel = _completeExpressionFactory.Create(originalQuery);
            viewModel.InitializeData(statementResult, true);

            return viewModel;
        }

        private IEnumerable<CompleteExpressionViewModel> GetLambdaCompleteExpressionViewModels
                                (FlowGraphAnalyzer graphAnalyzer, 
                                    FlowEdge[] edges)
        {
            // Values for the whole path are fetched once and then indexed by the running counter.
            Guid graphId = graphAnalyzer.Graph.Id;

            IDataValue[] values;

            // When the service has no results for these edges, nothing is annotated.
            if (!TryGetPathDataValues(edges, out values, graphId))
                return Enumerable.Empty<CompleteExpressionViewModel>();

            // Grouping by target operator lets lambda positions restart at zero for each operator,
            // while edges inside a group are visited by edge index.
            var groupedByOperator = edges.GroupBy(e => e.Target.OperatorIndex); 

            // counter advances once per visited edge, skipped or not, so the k-th data member is
            // read for the k-th edge in this loop's order.
            int counter = 0;
            var list = new List<CompleteExpressionViewModel>();
            foreach (var operator_edges_group in groupedByOperator)
            {
                // The delegate-typed arguments of this operator's invocation, in parameter order;
                // results are matched to them by position.
                var lambadaParameters = GetLambdaParametersByOperationIndex(operator_edges_group.Key);
                // Reset per operator but not per edge, so several edges into the same operator
                // keep advancing through its lambdas.
                int lambdaIndex = 0;
                foreach (var edge in operator_edges_group.OrderBy(e => e.Index))
                {
                    var operatorRepresentation = graphAnalyzer.GetOperatorRepresentation(edge.Target.OperatorIndex);

                    /*
                         The Zeroth operator represents the variable which passed into the pipeline.
                         We want to skip this operator since we do not want to annotate it since the results contain the passed variable.

                         The other operators will be with NumberOfAnnotations greater than 0.
                             If NumberOfAnnotations == 0 which means we don't annotate, we skip it.
                            Else there will be annotated results
                     */
                    if (operatorRepresentation.OperationIndex == 0 ||
                        operatorRepresentation.NumberOfAnnotations == 0)
                    {
                        counter++;
                        continue;
                    }

                    // Each member of this edge's value is one result, meant for successive lambdas
                    // of the operator.
                    IDataValue[] annotationResults = values[counter].DataMembers.ToArray();
                    // More results than delegate arguments cannot be paired, so the mismatch is
                    // raised as an error instead of indexing past the list.
                    if (lambadaParameters.Count < annotationResults.Length)
                    {
                        var exception = new ApplicationException
                            (string.Format
                                ("Numbers of results ({0}) are more than the number of lambdas ({1}) in operator {2}.\r\n",
                                    annotationResults.Length, lambadaParameters.Count, operatorRepresentation.OperationIndex) +
                                    "Check the logic of Getting edge annotation in flow graph for the operator");
                        throw exception;
                    }
        
                    // The analyzer's expected annotation count must also fit within the lambdas
                    // found in the syntax.
                    if (lambadaParameters.Count < operatorRepresentation.NumberOfAnnotations)
                    {
                        // this should take into account the situation where an operator e.g. OfType appear more once in an expression
                        var exception = new ApplicationException(
                            string.Format
                                ("Numbers of expected annotation count ({0}) is greater than the number of number of lambdas ({1}) in operator {2}.\r\n",
                                operatorRepresentation.NumberOfAnnotations, lambadaParameters.Count, operatorRepresentation.OperationIndex) +
                                "Check the logic of Getting edge annotation in flow graph for the operator");
                        throw exception;
                    }

                    // Each lambda can be annotated more than once
                    for (int i = 0; i < annotationResults.Length; i++)
                    {
                        // Results whose concrete type is an Exception are not annotated, but
                        // lambdaIndex still advances so later results stay on their own lambdas;
                        // e.g. with results [exception, 5] only the second lambda is annotated.
                        var debugValue = annotationResults[i] as DebugValue;
                        if(!debugValue.GetConcreteType().IsOrDerivesFrom(typeof(Exception)))
                        {
                            var viewModel = CreateCompleteExpressionViewModelForLambda(lambadaParameters[lambdaIndex], debugValue);
                            // A null view model means the lambda could not be tied to original
                            // syntax and is dropped.
                            if(viewModel != null)
                                list.Add(viewModel);   
                        }

                        lambdaIndex++;
                    }

                    counter++;
                }
            }

            return list;
        }

        /// <summary>
        /// Fetches all edge results in one call and exposes their data members, returning false
        /// with an empty array when the service has none.
        /// </summary>
        private bool TryGetPathDataValues(FlowEdge[] edges, 
                out IDataValue[] edgesDataValues,
                Guid graphId)
        {
            var result = GetPayloadsResultsByEdgeIndexes(edges, graphId);
            if(result == null)
            {
                edgesDataValues = new IDataValue[0];
                return false;
            }

            edgesDataValues = result.DataMembers.ToArray();
            return true;
        }

        /// <summary>
        /// Uses the rewritten part syntax (not the original) as the invocation, because that is
        /// where the flow graph's operators and lambda annotations live.
        /// </summary>
        private System.Collections.Generic.List<ArgumentSyntax> GetLambdaParametersByOperationIndex(int operationIndex)
        {
            var invocationExpression =
                _fluentPartState.SelectedInvocationParts.First(p => p.OperationIndex == operationIndex).PartVisualizationTargetWithEndTextSpan.SyntaxNodeOrToken
                    .AsNode() as InvocationExpressionSyntax;

            return GetLambdaArguments(invocationExpression);
        }

        /// <summary>
        /// Returns the arguments whose parameter has a delegate type, pairing arguments to
        /// parameters by position; empty when the invocation does not resolve to a method symbol.
        /// </summary>
        private List<ArgumentSyntax> GetLambdaArguments(InvocationExpressionSyntax invocationExpression)
        {

            List<ArgumentSyntax> lambdas = new List<ArgumentSyntax>();

            var allArgs = invocationExpression.ArgumentList.ChildNodes().OfType<ArgumentSyntax>().ToList();
            var symbol = _fluentPartState.SemanticModel.GetSymbolInfo(invocationExpression);
            if (symbol.Symbol == null)
            {
                return lambdas;
            }

            var methodSymbol = symbol.Symbol as IMethodSymbol;
            if (methodSymbol == null)
            {
                return lambdas;
            }

            // The original definition keeps generic parameter types such as Func<T, bool>
            // unsubstituted; their type kind is still Delegate.
            ImmutableArray<IParameterSymbol> parameters = methodSymbol.OriginalDefinition.Parameters;

            int index = 0;
            // For example, parameters (int count, Func<T, bool> predicate) with two arguments
            // yield only the second argument.
            foreach (var parameter in parameters)
            {
                if (parameter.Type.TypeKind == TypeKind.Delegate)
                {
                    lambdas.Add(allArgs[index]);
                }
                index++;
            }
            return lambdas;
        }

        /// <summary>
        /// Builds a view model for one lambda result, placing it on the original source node that
        /// the rewritten lambda came from when a lambda map exists.
        /// </summary>
        private CompleteExpressionViewModel CreateCompleteExpressionViewModelForLambda(ArgumentSyntax lambda, DebugValue debugValue)
        {
            SyntaxNode syntaxNode;
            IDataValue viewModelValue;
            // Without a map the lambda argument itself is annotated with the whole recorded value.
            if (null == _fluentPartState.FluentLambdaToOriginalNodeMap)
            {
                syntaxNode = lambda;
                viewModelValue = debugValue;
            }
            else
            {
                // Gets the data annotation that was inserted on the lambda
                var dataAnnotation = lambda.DescendantNodesAndSelf()
                              .Select(node => new
                              {
                                  node,
                                  annotationOpt = node.GetAnnotations("LambdaAnnontation")
                                                                      .FirstOrDefault()
                              })
                              .Where(a => a.annotationOpt != null)
                              .Select(a => a.annotationOpt.Data)
                              .FirstOrDefault();

                // A lambda without the marker cannot be matched to original code, so it is not
                // annotated.
                if (dataAnnotation == null)
                    return null;

                // Finds the map entry whose key subtree carries a marker with the same data,
                // matching on each node's first marker only.
                var nodeInfo = _fluentPartState.FluentLambdaToOriginalNodeMap.Where(
                    kvp => kvp.Key.DescendantNodesAndSelf().Any(
                        node => node.GetAnnotations("LambdaAnnontation").FirstOrDefault() != null && 
                                node.GetAnnotations("LambdaAnnontation").FirstOrDefault().Data == dataAnnotation)).Select(kvp => kvp.Value).FirstOrDefault();

                if (nodeInfo == null)
                    return null;

                syntaxNode = nodeInfo.Node;

                string memberNameToCompare = null; 
                if(nodeInfo.MemberToEvaluate.HasValue)
                {
                    // Keywords used as member names need the verbatim @ prefix for the member
                    // lookup to match.
                    memberNameToCompare = nodeInfo.MemberToEvaluate.Value.IsCSharpKeyword() ? "@" + nodeInfo.MemberToEvaluate.Value.ValueText : nodeInfo.MemberToEvaluate.Value.ValueText;
                }

                // Get the relevant data value from the syntaxNode nextExpression
                viewModelValue = 
                    (memberNameToCompare != null)?
                    debugValue.GetMemberForComparison(memberNameToCompare) :
                    (IDataValue) debugValue;
            }

            // The result is marked succeeded and holds the single expression-value pair that
            // FindActiveViewModel later reads.
            var statementResult = new StatementVisualizationResult(syntaxNode) {Succeeded = true};
            statementResult.ExpressionValues.Add(new ExpressionWithValue(syntaxNode, viewModelValue));

            var viewModel = _completeExpressionFactory.Create(syntaxNode);
            viewModel.InitializeData(statementResult, true);

            return viewModel;
        }

        /// <summary>
        /// Delegates to the flow execution service; a null return means no recorded results for
        /// these edges.
        /// </summary>
        private DebugValue GetPayloadsResultsByEdgeIndexes(IEnumerable<FlowEdge> edges, Guid graphId)
        {
            return _flowExecutionService.GetResultsByEdges(edges, graphId);
        }

        /// <summary>
        /// Delegates to the flow execution service; a null return means no recorded results for
        /// these nodes.
        /// </summary>
        private DebugValue GetPayloadsResultsByNodeIndexes(Guid graphId, params FlowNode[] nodes)
        {
            return _flowExecutionService.GetResultsByNodes(nodes, graphId);
        }

        #endregion
    }
}
