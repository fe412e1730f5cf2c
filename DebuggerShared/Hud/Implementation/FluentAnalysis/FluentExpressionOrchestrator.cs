/*
 * Analyses the LINQ chains in the statement the debugger will run next and keeps the HUD's part
 * selection, counters, reachability and code highlights in step with them. Update takes the parsed
 * break data and a value-precognition result and finds the reachable topmost LINQ expressions. It
 * rewrites query comprehensions and IQueryable chains into fluent syntax on a fresh compilation,
 * stores each invocation's parts in the shared FluentPartState, then starts one
 * InvocationPartsEvaluator per invocation to fetch trace counters from the debuggee. Selection
 * calls then spread source and destination indexes along the chain, recompute reachability and
 * exceptions, and refresh colorizers and annotations.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DebuggerShared.Extension_Methods;
using DebuggerShared.Extension_Methods.Helpers;
using DebuggerShared.Helpers;
using DebuggerShared.Hud.Implementation.FluentAnalysis.Colorizer;
using DebuggerShared.Hud.Implementation.FluentAnalysis.Hover;
using DebuggerShared.Hud.Implementation.Precognition.BooleanPrecognition;
using DebuggerShared.Hud.Implementation.Simplify;
using DebuggerShared.Hud.PartDataTip;
using DebuggerShared.Package;
using DebuggerShared.Roslyn;
using DebuggerShared.Services;
using DebuggerShared.Services.ErrorNotification;
using DebuggerShared.Visualizer;
using DebuggerShared.Visualizer.FluentAnalysis;
using DebuggerShared.Visualizer.WatchTree.Model;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis;
using SolvaVex.DebuggerShared.Pro.Visualizer.FluentAnalysis.QueryRewriters;
using SolvaVex.Infrastructure.Common;
using SolvaVex.Infrastructure.Common.Services;
using SolvaVex.Infrastructure.Common.UI.Controls.Toast;
using GALTEZA;


namespace DebuggerShared.Hud.Implementation.FluentAnalysis
{
	/// <summary>
	/// With the shared creation policy the MEF container gives every importer the same instance, so
	/// the evaluator map and flags below are seen by every caller in that container.
	/// </summary>
	[Export(typeof(IFluentExpressionOrchestrator))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	class FluentExpressionOrchestrator : IFluentExpressionOrchestrator
	{
		/// <summary>
		/// Null until LoadProbe has run, then true on a successful load and false on any failure.
		/// It is not reset by ClearAll.
		/// </summary>
		bool? _succeedLoadingProb;
		/// <summary>
		/// Set to true only when the probe load fails with BadImageFormatException. Together with
		/// _succeedLoadingProb == false it puts evaluators into error-message mode and makes
		/// UpdateSelectedPart show a toast instead of selecting.
		/// </summary>
		bool? _tryToLoadLinqProbInFrameworkUnder40;

		/// <summary>
		/// Shown on every part and in the toast when the probe failed to load with a bad image
		/// format.
		/// </summary>
		static readonly string _linqFeatureIsNotSupportedForProjectWithTargetFrameworkAndAboveTextMessage = "Linq feature is supported for project with target framework 4.0 and above";

		readonly ProbeInjector _probeInjector;

		readonly FluentAnalysisGraphInjector _injector;
		readonly FluentPartState _fluentPartState;
		readonly FlowExecutionService _flowExecutionService;
		readonly FluentPartDataTipSharedState _fluentPartDataTipSharedState;
		readonly IFluentExceptionAnnotator _fluentExceptionAnnotator;
		readonly FluentExpressionCodeAnnotationService _codeAnnotationService;
		readonly IFluentColorizer _fluentColorizer;
		readonly IHighlightColorizer _highlightColorizer;
		readonly CompleteExpressionViewModelRepository _compleatExpressionViewModelRepository;
		readonly ExpressionValuesObtainerFactory _expressionValuesObtainerFactory;

		/// <summary>
		/// Rebuilt on each SetSyntaxNodeMapping call. It links the annotated copies in the
		/// rewritten trees back to the nodes of the user's source.
		/// </summary>
		MappingToOriginalNodes _mappingToOriginal;
		/// <summary>
		/// Maps produced by the rewriter for the LINQ collection being processed. Both are reset to
		/// null before each collection, so null means no rewrite happened for it.
		/// </summary>
		Dictionary<SyntaxNode, NodeInfo> _currentFluentToOriginalQueryMap;
		Dictionary<SyntaxNode, NodeInfo> _currentFluentLambdaToOriginalNodeMap;
		/// <summary>
		/// One evaluator per fluent invocation. Dictionary.Add throws on a duplicate key, so the
		/// map must be emptied by ClearAll before a new round of evaluators is created.
		/// </summary>
		readonly Dictionary<InvocationExpressionSyntax, InvocationPartsEvaluator> _invocationToEvaluatorsMapping = new Dictionary<InvocationExpressionSyntax, InvocationPartsEvaluator>();
		/// <summary>
		/// Starts true. The public update methods return at once while it reads false, and the
		/// ToggleIfDefault scopes wrap the work that must not be re-entered through those methods.
		/// </summary>
		readonly DisposableBooleanFlag _listenToChanges = true;
		/// <summary>
		/// Starts false and is toggled around selection changes. UpdatingSelectedPart exposes it so
		/// other components can tell that a selection is being applied.
		/// </summary>
		readonly DisposableBooleanFlag _updatingSelectedPartFlag = false;

		/// <summary>
		/// Every failure is logged rather than rethrown, so composition still yields an instance.
		/// Inner failures go through the notifying logger and outer ones are only logged. If
		/// subscription fails, debugging commands will not clear the state.
		/// </summary>
		[ImportingConstructor]
		public FluentExpressionOrchestrator(ExpressionValuesObtainerFactory expressionValuesObtainerFactory, FluentAnalysisGraphInjector injector, FluentPartState fluentPartState,
			FlowExecutionService flowExecutionService, FluentPartDataTipSharedState fluentPartDataTipSharedState,
			IFluentExceptionAnnotator fluentExceptionAnnotator, FluentExpressionCodeAnnotationService codeAnnotationService,
			IFluentColorizer fluentColorizer, IHighlightColorizer highlightColorizer, ProbeInjector probeInjector,
			CompleteExpressionViewModelRepository compleatExpressionViewModelRepository)
		{
			try
			{
				_probeInjector = probeInjector;

				try
				{
					_expressionValuesObtainerFactory = expressionValuesObtainerFactory;
					_injector = injector;
					_fluentPartState = fluentPartState;
					_flowExecutionService = flowExecutionService;
					_fluentPartDataTipSharedState = fluentPartDataTipSharedState;
					_fluentExceptionAnnotator = fluentExceptionAnnotator;
					_codeAnnotationService = codeAnnotationService;
					_fluentColorizer = fluentColorizer;
					_highlightColorizer = highlightColorizer;
					_compleatExpressionViewModelRepository = compleatExpressionViewModelRepository;

					// Subscribes only after all services are stored, so ClearAll can use them as
					// soon as a command fires.
					RegisterBeforeCommandExecutedBindings();
				}
				catch (Exception ex)
				{
					ErrorNotificationLogger.LogException(ex);
				}
			}
			catch (Exception ex)
			{
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Error in MEF ctor", ex);
			}
		}

		/// <summary>
		/// Hooks step over, step into, start, run to cursor, set next statement and stop debugging.
		/// Each of them moves or ends execution, which makes the current results stale.
		/// </summary>
		void RegisterBeforeCommandExecutedBindings()
		{
			VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStepOver).BeforeCommandExecuted += BeforeDebuggingCommand;
			VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStepInto).BeforeCommandExecuted += BeforeDebuggingCommand;
			VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStartDebugging).BeforeCommandExecuted += BeforeDebuggingCommand;
			VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdRunToCursor).BeforeCommandExecuted += BeforeDebuggingCommand;
			VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdSetNextStatement).BeforeCommandExecuted += BeforeDebuggingCommand;
			VisualStudioEvents.GetCommandEventsSubscription(Consts.CmdStopDebugging).BeforeCommandExecuted += BeforeDebuggingCommand;
		}

		/// <summary>
		/// Results describe the current break position, so everything is discarded before the
		/// command runs.
		/// </summary>
		void BeforeDebuggingCommand(object sender, BeforeCommandExecutionEventArg e)
		{
			ClearAll();
		}

		public bool UpdatingSelectedPart => (bool)_updatingSelectedPartFlag;

		/// <summary>
		/// Clears instead of updating when the analysis is missing, failed or has no expression
		/// values, or when the parse data lacks its tree, model or next statement.
		/// </summary>
		public void Update(DebuggerBreakParseData parseData, ValuePrecognitionAnalysis valuePrecognitionAnalysis)
		{
			if (valuePrecognitionAnalysis?.Result == null || !valuePrecognitionAnalysis.Result.Succeeded ||
				!valuePrecognitionAnalysis.Result.ExpressionValues.Any() || !IsDebuggerBreakParseDataValid(parseData))
			{
				ClearAll();
				return;
			}

			UpdateInternal(parseData, valuePrecognitionAnalysis);
		}

		bool IsDebuggerBreakParseDataValid(DebuggerBreakParseData parseData)
		{
			if (parseData == null || parseData.SyntaxTree == null || parseData.SemanticModel == null || parseData.NextStatementToExecute == null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// ClearAll comes first so old evaluators are disposed and the evaluator map is empty
		/// before new ones are added. The probe is loaded only if the mapping found at least one
		/// fluent invocation.
		/// </summary>
		void UpdateInternal(DebuggerBreakParseData parseData, ValuePrecognitionAnalysis valuePrecognitionAnalysis)
		{
			ClearAll();

			SetSyntaxNodeMapping(parseData.NextStatementToExecute, parseData.SemanticModel, valuePrecognitionAnalysis);

			if (!_fluentPartState.FluentInvocations.Any())
			{
				return;
			}

			// Must run before UpdatePartsCountersAsync, which reads the load flags to choose how
			// each evaluator is built.
			LoadProbe();

			UpdatePartsCountersAsync(parseData);
		}

		/// <summary>
		/// The BadImageFormatException handler has to come before the general one, because it alone
		/// marks the bad-image case.
		/// </summary>
		void LoadProbe()
		{
			try
			{
				_probeInjector.LoadProbe();
				_succeedLoadingProb = true;
			}
			catch (BadImageFormatException e)
			{
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to load Prob dll, try to use linq feature with target framework under 4.0", e);
				_succeedLoadingProb = false;
				_tryToLoadLinqProbInFrameworkUnder40 = true;
			}
			catch (Exception e)
			{
				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI("Failed to load Prob dll", e);
				_succeedLoadingProb = false;
				// Any other failure leaves the bad-image flag null, so evaluators are still
				// created in normal mode.
				_tryToLoadLinqProbInFrameworkUnder40 = null;
			}
		}

		/// <summary>
		/// Works in two passes. The first pass maps the next statement to an annotated copy, swaps
		/// it into a new compilation, and rewrites each reachable LINQ collection to fluent
		/// IEnumerable form while merging the node maps. The second pass finds each resulting
		/// invocation in the final tree and records its parts.
		/// </summary>
		void SetSyntaxNodeMapping(SyntaxNode nextSyntaxNode, SemanticModel semanticModel, ValuePrecognitionAnalysis valuePrecognitionAnalysis)
		{
			// Taken from the unmapped node, before any rewrite, so parts keep a reference to the
			// user's own query expression.
			var initialQueryExpression = GetQueryExpression(nextSyntaxNode);
			_mappingToOriginal = new MappingToOriginalNodes();
			var mappedSyntaxNode = _mappingToOriginal.MapNodesToOriginalNodes(nextSyntaxNode);
			// Every rewrite replaces the tree. Later lookups therefore always go through the root
			// of _fluentPartState.SemanticModel's tree rather than the tree of an older node.
			var compilationSemanticModelTuple = UpdateCompilationAndSemanticModel(nextSyntaxNode, mappedSyntaxNode, semanticModel);
			nextSyntaxNode = compilationSemanticModelTuple.Item1;
			_fluentPartState.SemanticModel = compilationSemanticModelTuple.Item2;

			var reachableExpressionsWithTopMostLinqCollectionAnalyzer = FindReachableTopmostLinqExpressions(nextSyntaxNode, valuePrecognitionAnalysis);

			var newFluentInvocationExpressionList = new List<InvocationExpressionSyntax>();

			foreach (var linqCollection in reachableExpressionsWithTopMostLinqCollectionAnalyzer)
			{
				// The root is re-read on each iteration because the previous collection's rewrite
				// may already have replaced the tree.
				var equivalentLinqCollectionInNewRoot = _mappingToOriginal.FindSameAnnotationNodeInNewParent(linqCollection, _fluentPartState.SemanticModel.SyntaxTree.GetRoot());

				// Reset so that, when neither rewriter runs for this collection, null maps are
				// passed to the merge below.
				_currentFluentToOriginalQueryMap = null;
				_currentFluentLambdaToOriginalNodeMap = null;

				var linqCollectionAsFluentSyntax = SetFluentStateAndGetExpressionAsFluentSyntax(equivalentLinqCollectionInNewRoot);
				linqCollectionAsFluentSyntax = TransformIQueryableToIEnumerable(linqCollectionAsFluentSyntax);
				// Merges this collection's maps into the shared ones. The lambda map is merged
				// with the extra true argument.
				_fluentPartState.FluentToOriginalQueryMap = _mappingToOriginal.UpdateOrCreateNodeInfoMappingToOriginalNodes(linqCollectionAsFluentSyntax, _fluentPartState.FluentToOriginalQueryMap, _currentFluentToOriginalQueryMap);
				_fluentPartState.FluentLambdaToOriginalNodeMap = _mappingToOriginal.UpdateOrCreateNodeInfoMappingToOriginalNodes(linqCollectionAsFluentSyntax, _fluentPartState.FluentLambdaToOriginalNodeMap, _currentFluentLambdaToOriginalNodeMap, true);

				// Only invocation results are kept. A rewrite that yields another node shape gets
				// no parts.
				if (linqCollectionAsFluentSyntax is InvocationExpressionSyntax invocationExpressionSyntax)
				{
					newFluentInvocationExpressionList.Add(invocationExpressionSyntax);
				}
			}

			foreach (var invocationExpression in newFluentInvocationExpressionList)
			{
				// Rewrites of later collections may have replaced the tree again, so each
				// invocation is located anew by its annotation.
				var equivalentInvocationExpressionInNewRoot =
					_mappingToOriginal.FindSameAnnotationNodeInNewParent(invocationExpression, _fluentPartState.SemanticModel.SyntaxTree.GetRoot()) as InvocationExpressionSyntax;

				if (equivalentInvocationExpressionInNewRoot == null)
				{
					// Fallback when the annotation is not found: search the mapped parent's
					// descendants for a node equivalent to the invocation.
					equivalentInvocationExpressionInNewRoot = _mappingToOriginal.FindSameAnnotationNodeInNewParent(_mappingToOriginal.InitialParentAfterMapping,
						_fluentPartState.SemanticModel.SyntaxTree.GetRoot()).FindEquivalentNodesInDescendantsOrSelf(invocationExpression) as InvocationExpressionSyntax;
				}

				_fluentPartState.SetInvocationParts(equivalentInvocationExpressionInNewRoot, initialQueryExpression);
			}
		}

		/// <summary>
		/// Maps the original unevaluated nodes and valued expressions onto the new tree and keeps
		/// the outermost valued expressions. It collects the topmost LINQ expressions inside each
		/// one and drops any that lie inside an unevaluated node.
		/// </summary>
		IEnumerable<SyntaxNode> FindReachableTopmostLinqExpressions(SyntaxNode nextSyntaxNode, ValuePrecognitionAnalysis valuePrecognitionAnalysis)
		{
			var unevaluatedNodes = _mappingToOriginal.FindNewNodesByOriginals(valuePrecognitionAnalysis.Result.UnevaluatedNodes, nextSyntaxNode);
			var allExpressions = _mappingToOriginal.FindNewExpressionsByOriginals(valuePrecognitionAnalysis.Result.ExpressionValues, nextSyntaxNode);
			var topmostExpressions = GetNodesWithTopmostSpans(allExpressions);
			var topMostLinqExpressionFinder = new TopMostLinqExpressionFinder();
			var invocationExpressionCollection = new List<SyntaxNode>();

			foreach (var topmostExpression in topmostExpressions)
			{
				invocationExpressionCollection.AddRange(topMostLinqExpressionFinder.FindTopMostLinqExpressions(topmostExpression, _fluentPartState.SemanticModel));
			}

			return GetReachableInvocationsUsingValuePrecognitionAnalysis(unevaluatedNodes, invocationExpressionCollection);
		}

		/// <summary>
		/// Keeps an expression only if no other entry's span contains it. For example, spans [0,20)
		/// and [5,10) leave just [0,20). Two distinct entries with the same span contain each
		/// other, so both are dropped. The check is quadratic in the count.
		/// </summary>
		List<SyntaxNode> GetNodesWithTopmostSpans(IList<ExpressionWithValue> expressionValues)
		{
			return expressionValues.Where(expr => !expressionValues.Any(inner => inner != expr && inner.Expression.Span.Contains(expr.Expression.Span))).Select(expressionValue => expressionValue.Expression).ToList();
		}

		/// <summary>
		/// For a variable declarator it returns the initializer value, and for a return statement
		/// the returned expression. Any other node is returned as is.
		/// </summary>
		SyntaxNode GetQueryExpression(SyntaxNode node)
		{
			var variableDeclaratorSyntax = node as VariableDeclaratorSyntax;
			if (variableDeclaratorSyntax != null)
			{
				return variableDeclaratorSyntax.Initializer.Value;
			}

			var returnStatementSyntax = node as ReturnStatementSyntax;
			if (returnStatementSyntax != null)
			{
				return returnStatementSyntax.Expression;
			}

			return node;
		}

		/// <summary>
		/// Replaces the original node in its tree and updates the compilation through the ref
		/// parameter. It returns the node that comes back in newNode together with a semantic model
		/// bound to the new tree.
		/// </summary>
		Tuple<SyntaxNode, SemanticModel> UpdateCompilationAndSemanticModel(SyntaxNode originalNode, SyntaxNode newNode, SemanticModel originalSemanticModel)
		{
			var originalTree = originalNode.SyntaxTree;
			var currentCompilation = originalSemanticModel.Compilation;
			var newTree = originalTree.ReplaceNode(originalNode, ref newNode).UpdateCompilation(originalTree, ref currentCompilation);
			var semanticModel = currentCompilation.GetSemanticModel(newTree);
			return new Tuple<SyntaxNode, SemanticModel>(newNode, semanticModel);
		}

		/// <summary>
		/// Non-query syntax is returned unchanged and the maps stay null. Query comprehensions are
		/// rewritten to method syntax, the tree and semantic model are replaced, and the rewriter's
		/// maps become the current ones.
		/// </summary>
		SyntaxNode SetFluentStateAndGetExpressionAsFluentSyntax(SyntaxNode node)
		{
			SyntaxNode fluentSyntax;

			if (!node.IsQueryComprehensionSyntax())
			{
				fluentSyntax = node;
			}
			else
			{
				var semanticModel = _fluentPartState.SemanticModel;
				var originalTree = node.SyntaxTree;
				var currentCompilation = semanticModel.Compilation;
				var queryComprehensionToFluentRewriter = new QueryComprehensionToFluentRewriter(semanticModel, _mappingToOriginal);
				fluentSyntax = queryComprehensionToFluentRewriter.Visit(node);
				var newTree = originalTree.ReplaceNode(node, ref fluentSyntax).UpdateCompilation(originalTree, ref currentCompilation);
				_fluentPartState.SemanticModel = currentCompilation.GetSemanticModel(newTree);
				_currentFluentToOriginalQueryMap = queryComprehensionToFluentRewriter.FluentToComprehensionMap;
				_currentFluentLambdaToOriginalNodeMap = queryComprehensionToFluentRewriter.FluentLambdaToComprehensionNodeMap;
			}

			return fluentSyntax;
		}

		/// <summary>
		/// Runs only when the rewriter reports a rewrite is needed. It passes in the current maps
		/// and replaces them with the ones the rewriter returns, so comprehension mappings from the
		/// step above carry through.
		/// </summary>
		SyntaxNode TransformIQueryableToIEnumerable(SyntaxNode node)
		{
			var semanticModel = _fluentPartState.SemanticModel;
			var iqueryableToIEnumerableRewriter = new IQueryableToIEnumerableRewriter(semanticModel);

			if (!iqueryableToIEnumerableRewriter.IsRewriteRequired(node))
			{
				return node;
			}

			var originalTree = node.SyntaxTree;
			var currentCompilation = semanticModel.Compilation;
			var replacedNodeByFluent = iqueryableToIEnumerableRewriter.Rewrite(node, _currentFluentToOriginalQueryMap, _currentFluentLambdaToOriginalNodeMap);
			var newTree = originalTree.ReplaceNode(node, ref replacedNodeByFluent).UpdateCompilation(originalTree, ref currentCompilation);
			_fluentPartState.SemanticModel = currentCompilation.GetSemanticModel(newTree);
			_currentFluentToOriginalQueryMap = iqueryableToIEnumerableRewriter.FluentToComprehensionMap;
			_currentFluentLambdaToOriginalNodeMap = iqueryableToIEnumerableRewriter.FluentLambdaToComprehensionNodeMap;
			return replacedNodeByFluent;
		}

		/// <summary>
		/// A LINQ expression is reachable unless some unevaluated node's span contains it. For
		/// example, an unevaluated [10,40) excludes an invocation at [15,30).
		/// </summary>
		static IEnumerable<SyntaxNode> GetReachableInvocationsUsingValuePrecognitionAnalysis(IEnumerable<SyntaxNode> unevaluatedNodes, IEnumerable<SyntaxNode> invocationExpressionCollection) =>
			invocationExpressionCollection.Where(i => !unevaluatedNodes.Any(uen => uen.Span.Contains(i.Span)));

		/// <summary>
		/// Walks the list from the end and keeps an entry only when it is not inside the full span
		/// of the entry kept last. For [a 0–5, b 6–8, c 0–10] it keeps c and skips b and a. It
		/// assumes containers come after the expressions they contain.
		/// </summary>
		IEnumerable<ExpressionWithValue> GetTopMostExpressionWithValues(IList<ExpressionWithValue> expressionWithValues)
		{
			var topmostExpressions = new List<ExpressionWithValue>();

			if (expressionWithValues.Count == 0)
			{
				return Enumerable.Empty<ExpressionWithValue>();
			}

			if (expressionWithValues.Count == 1)
			{
				return expressionWithValues;
			}

			var currentExpression = expressionWithValues[expressionWithValues.Count - 1];
			topmostExpressions.Add(currentExpression);

			foreach (var expressionWithValue in expressionWithValues.Reverse().Skip(1))
			{
				if (!currentExpression.Expression.FullSpan.Contains(expressionWithValue.Expression.FullSpan))
				{
					currentExpression = expressionWithValue;
					topmostExpressions.Add(currentExpression);
				}
			}

			return topmostExpressions;
		}

		/// <summary>
		/// Builds and starts one evaluator per fluent invocation and returns without waiting.
		/// Counters reach the parts later, through each evaluator's event handler.
		/// </summary>
		void UpdatePartsCountersAsync(DebuggerBreakParseData parseData)
		{
			foreach (var invocationExpressionSyntax in _fluentPartState.FluentInvocations)
			{
				var operationCounterSyntaxNode = _fluentPartState.GetFlowTracer(invocationExpressionSyntax);

				InvocationPartsEvaluator evaluator = null;
				// The bad-image case: this evaluator gets the unsupported-framework message, so it
				// marks its parts with that error instead of evaluating.
				if (_succeedLoadingProb != null && _succeedLoadingProb == false && _tryToLoadLinqProbInFrameworkUnder40 != null && _tryToLoadLinqProbInFrameworkUnder40 == true)
				{
					evaluator = new InvocationPartsEvaluator(operationCounterSyntaxNode, _expressionValuesObtainerFactory,
						_fluentExceptionAnnotator, _compleatExpressionViewModelRepository,
						_fluentPartState.GetPartsByInvocation(invocationExpressionSyntax), _linqFeatureIsNotSupportedForProjectWithTargetFrameworkAndAboveTextMessage);
				}
				else
				{
					evaluator = new InvocationPartsEvaluator(operationCounterSyntaxNode, _expressionValuesObtainerFactory,
						_fluentExceptionAnnotator, _compleatExpressionViewModelRepository,
						_fluentPartState.GetPartsByInvocation(invocationExpressionSyntax));
				}

				// Registered before Evaluate so ClearAll can dispose it even while its evaluation
				// is still pending.
				_invocationToEvaluatorsMapping.Add(invocationExpressionSyntax, evaluator);
				evaluator.Evaluate(parseData.ParsedFilePath);
			}
		}

		/// <summary>
		/// Ignored while another update holds _listenToChanges. Otherwise it toasts in the
		/// bad-image case, deselects on null, does nothing for the part already selected, and
		/// switches to a new part only when CanSetDifferentNotNullPart allows it.
		/// </summary>
		public void UpdateSelectedPart(FluentPart partToSelect)
		{
			if (!(bool)_listenToChanges)
			{
				return;
			}

			// Both flags stay toggled for the whole change, so nested calls to UpdateSelectedPart,
			// UpdateSelectedIndexes or UpdateDestinationIndex return at once.
			using (_updatingSelectedPartFlag.ToggleIfDefault())
			{
				using (_listenToChanges.ToggleIfDefault())
				{
					if (_succeedLoadingProb != null && _succeedLoadingProb == false && _tryToLoadLinqProbInFrameworkUnder40 != null && _tryToLoadLinqProbInFrameworkUnder40 == true)
					{
						// Shows the toast and leaves the selection as it was.
						ToastManager.Toast(_linqFeatureIsNotSupportedForProjectWithTargetFrameworkAndAboveTextMessage, partToSelect);
						return;
					}

					if (partToSelect == null)
					{
						// Deselecting also clears every part's location and refreshes the
						// annotations.
						_fluentPartState.SelectedPart = null;
						ClearCodeAnnotation();
						return;
					}

					if (partToSelect.Equals(_fluentPartState.SelectedPart))
					{
						return;
					}

					if (CanSetDifferentNotNullPart(partToSelect))
					{
						SetDifferentNotNullPart(partToSelect);
					}
				}
			}
		}

		/// <summary>
		/// When the part's graph exists, only parts whose operation has a recorded behavior can be
		/// selected. Without a graph, selection is allowed only when nothing is selected yet.
		/// </summary>
		bool CanSetDifferentNotNullPart(FluentPart partToSelect)
		{
			var flowGraphAnalyzer = _fluentPartState.GetOrCeateSpecificLinqGraphAnalyzer(partToSelect);
			if (flowGraphAnalyzer?.Graph != null)
			{
				return flowGraphAnalyzer.Graph.GetOperatorBehavior(partToSelect.OperationIndex) != null;
			}

			if (_fluentPartState.SelectedPart != null)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Chooses the starting indexes for the new part and applies them with a forced update. In
		/// the multi-part case they come from the nodes selected in the results trees. Otherwise
		/// they come from the part itself, with fallbacks for throwing parts and for parts with no
		/// destination.
		/// </summary>
		void SetDifferentNotNullPart(FluentPart newPart)
		{
			// The source defaults to 0 and the destination to null. The branches below overwrite
			// these defaults.
			int? selectedSourceIndex = 0;
			int? selectedDestinationIndex = null;
			NodeIdentifier selectedNodeIdentifier = null;
			var clearSelectedNodeIdentifier = false;

			if (IsMultiPartScenario())
			{
				var expressionResultsViewModel = VisualStudioServices.ComponentModel.GetService<FluentExpressionResultsViewModel>();
				var lhsTreeViewModel = expressionResultsViewModel.SourceTreeViewModel;
				var rhsTreeViewModel = expressionResultsViewModel.DestinationTreeViewModel;
				var selectedLhsValueNode = lhsTreeViewModel.SelectedTreeNodes ?? new WatchTreeNode[0];
				var selectedRhsValueNode = rhsTreeViewModel.SelectedTreeNodes ?? new WatchTreeNode[0];

				// IndexWithinRoot of the first selected node in each results tree, or null when
				// nothing is selected there.
				var basePartSourceIndexForMultiPart = (selectedLhsValueNode.FirstOrDefault() as ExpressionTreeNode)?.IndexWithinRoot;
				var basePartDestinationIndexForMultiPart = (selectedRhsValueNode.FirstOrDefault() as ExpressionTreeNode)?.IndexWithinRoot;

				// SelectedPart still holds the previous selection here, so this is the old part's
				// operation index, not newPart's.
				var newPartOperationIndex = _fluentPartState.SelectedPart.OperationIndex;
				var operationIndexForMultiPart = newPart.OperationIndex;
				var pinnedPartOperationIndex = _fluentPartState.PinnedPart.OperationIndex;
				selectedNodeIdentifier = _fluentPartState.PinnedPart.SelectedNodeIdentifier;
				var newSelectedLatestPart = newPartOperationIndex > pinnedPartOperationIndex;

				// Chooses which tree index carries over and to which side. For example, with
				// pinned 2, previous 3 and new 1: 1 is not above 2, so the else branch runs, and 3
				// > 2 makes the destination the source tree's index.
				if (operationIndexForMultiPart > pinnedPartOperationIndex)
				{
					selectedSourceIndex = newSelectedLatestPart ? basePartSourceIndexForMultiPart : basePartDestinationIndexForMultiPart;
				}
				else
				{
					selectedDestinationIndex = newSelectedLatestPart ? basePartSourceIndexForMultiPart : basePartDestinationIndexForMultiPart;
				}
			}
			else
			{
				selectedSourceIndex = newPart.SourceIndex;
				selectedDestinationIndex = newPart.DestinationIndex;
				selectedNodeIdentifier = newPart.SelectedNodeIdentifier;
				// True only when something was already selected and the new part has both a source
				// and a destination index. The node identifier is then rebuilt from the
				// destination index rather than reused.
				clearSelectedNodeIdentifier = _fluentPartState.SelectedPart != null && newPart.SourceIndex != null && newPart.DestinationIndex != null;
			}

			_fluentPartState.SelectedPart = newPart;

			if (_fluentPartState.SelectedPart == null)
			{
				ClearCodeAnnotation();
				return;
			}

			if (clearSelectedNodeIdentifier)
			{
				// Assumes selectedDestinationIndex has a value, which the condition above
				// guarantees in this branch.
				var nodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(newPart.OperationIndex, selectedDestinationIndex.Value);
				UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart, selectedSourceIndex, nodeIdentifier, nodeIdentifier?.IndexInOperatorLambda, true);
			}
			else
			{
				// A part flagged as throwing with a known count selects its last produced item. A
				// count of 5 selects destination 4, the item whose production threw.
				if (newPart.SelectedIndexThrowException && newPart.DestinationCount != null)
				{
					var destinationIndex = newPart.DestinationCount.Value - 1;
					var nodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(newPart.OperationIndex, destinationIndex);

					if (nodeIdentifier == null)
					{
						// No node for that item: the location is cleared but still forced through,
						// so other parts and annotations refresh.
						UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart, null, null, null, true);

						return;
					}

					var sourceIndex = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetOperationFirstSourceIdentifier(nodeIdentifier);
					UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart, sourceIndex?.IndexInOperatorLambda, nodeIdentifier, nodeIdentifier?.IndexInOperatorLambda, true);
				}
				else if (selectedNodeIdentifier != null && (selectedSourceIndex != null || selectedDestinationIndex != null))
				{
					// A stored node identifier with at least one index is reused as is.
					UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart, selectedSourceIndex, selectedNodeIdentifier, selectedDestinationIndex, true);
				}
				else
				{
					// Defaults to the first item when the count is positive. When the part has no
					// count, it asks the graph, caches a positive result in DestinationCount, and
					// then also picks 0.
					if (selectedDestinationIndex == null && newPart.DestinationCount != null && 0 < newPart.DestinationCount)
					{
						selectedDestinationIndex = 0;
					}
					else if (selectedDestinationIndex == null && null != _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetResultsCount(_fluentPartState.SelectedPart.OperationIndex))
					{
						var notNullResultsCount = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetResultsCount(_fluentPartState.SelectedPart.OperationIndex);
						if (notNullResultsCount > 0)
						{
							_fluentPartState.SelectedPart.DestinationCount = notNullResultsCount;
							selectedDestinationIndex = 0;
						}
					}

					NodeIdentifier selectedNode = null;
					if (selectedDestinationIndex != null)
					{
						selectedNode = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(newPart.OperationIndex, selectedDestinationIndex.Value);
					}

					NodeIdentifier sourceNode = null;
					if (selectedNode != null)
					{
						sourceNode = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetOperationFirstSourceIdentifier(selectedNode);
					}

					// Any of these may be null, which leaves the part without a location while
					// still forcing a refresh.
					UpdateSelectedIndexesInternal(_fluentPartState.SelectedPart, sourceNode?.IndexInOperatorLambda, selectedNode, selectedNode?.IndexInOperatorLambda, true);
				}
			}

			ShowIQueryablePartialResultsWindowIfNecessary();
		}

		/// <summary>
		/// Runs at most once per state, until FluentPartState resets PartialResultsWindowShownOnce.
		/// It shows the window when any selected-invocation part has 100000 or more destinations. A
		/// part with 150000 triggers it, one with 99999 does not.
		/// </summary>
		void ShowIQueryablePartialResultsWindowIfNecessary()
		{
			if (_fluentPartState.PartialResultsWindowShownOnce)
			{
				return;
			}

			var invocationParts = _fluentPartState.SelectedInvocationParts;
			const int maxDestinationCountConsideredFastEvaluation = 100000;

			if (invocationParts?.Any(part => part.DestinationCount >= maxDestinationCountConsideredFastEvaluation) == true)
			{
				PartDataTipService.ShowIQueryablePartialResultsWindow();
				_fluentPartState.PartialResultsWindowShownOnce = true;
			}
		}

		/// <summary>
		/// Highlighting needs a current selection. Otherwise the highlight is cleared.
		/// </summary>
		public void HighlightPart(FluentPart partToHighlight)
		{
			if (_fluentPartState.SelectedPart == null || partToHighlight == null)
			{
				_fluentPartState.HighlightedPart = null;
				_highlightColorizer.ClearAnnotation();
				return;
			}

			_fluentPartState.HighlightedPart = partToHighlight;
			_highlightColorizer.Highlight(partToHighlight);
		}

		public void UpdateSelectedIndexesForSelectedPart(int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex)
		{
			UpdateSelectedIndexes(_fluentPartState.SelectedPart, sourceIndex, selectedNodeIdentifier, destinationIndex);
		}

		/// <summary>
		/// Selects the part first if needed; selecting an unselected part also forces the update.
		/// Then it applies the indexes. For the chain's first operation the destination is set to
		/// the source, so source 3 with destination 5 becomes 3 and 3.
		/// </summary>
		public void UpdateSelectedIndexes(FluentPart fluentPart, int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex)
		{
			if (!(bool)_listenToChanges)
			{
				return;
			}

			UpdateSelectedPartIfNecessary(fluentPart);

			// Stops if selecting failed, for example because CanSetDifferentNotNullPart refused
			// the part.
			if (!_fluentPartState.SelectedInvocationParts.Contains(fluentPart))
			{
				return;
			}

			var forceUpdate = false;
			if (!fluentPart.IsSelected)
			{
				forceUpdate = true;
				UpdateSelectedPart(fluentPart);
			}

			using (_updatingSelectedPartFlag.ToggleIfDefault())
			{
				using (_listenToChanges.ToggleIfDefault())
				{
					if (fluentPart.OperationIndex == 0 && destinationIndex != sourceIndex)
					{
						destinationIndex = sourceIndex;
					}

					UpdateSelectedIndexesInternal(fluentPart, sourceIndex, selectedNodeIdentifier, destinationIndex, forceUpdate);
				}
			}
		}

		/// <summary>
		/// Without forceUpdate, indexes that match the selected part's current location only
		/// re-show the colorizers. Otherwise the part is moved, the other parts are updated around
		/// it, and all annotations are refreshed.
		/// </summary>
		public void UpdateSelectedIndexesInternal(FluentPart fluentPart, int? sourceIndex, NodeIdentifier selectedNodeIdentifier, int? destinationIndex, bool forceUpdate)
		{
			if (!forceUpdate)
			{
				if (_fluentPartState.SelectedPart.SourceIndex == sourceIndex && _fluentPartState.SelectedPart.SelectedNodeIdentifier == selectedNodeIdentifier && _fluentPartState.SelectedPart.DestinationIndex == destinationIndex)
				{
					ShowColorizers();
					return;
				}
			}

			fluentPart.UpdateLocation(sourceIndex, selectedNodeIdentifier, destinationIndex);
			UpdateDisplayedPartsBasedOnSelectedPart(fluentPart);
			UpdateAnnotations();
		}

		/// <summary>
		/// Selects the part when it does not belong to the currently selected invocation.
		/// </summary>
		public void UpdateSelectedPartIfNecessary(FluentPart fluentPart)
		{
			if (!_fluentPartState.SelectedInvocationParts.Contains(fluentPart))
			{
				UpdateSelectedPart(fluentPart);
			}
		}

		public void UpdateDestinationIndexForSelectedPart(int producedIndex)
		{
			UpdateDestinationIndex(_fluentPartState.SelectedPart, producedIndex);
		}

		/// <summary>
		/// Unlike UpdateSelectedIndexes, it does nothing for a part outside the selected
		/// invocation. It checks again after selecting, because selecting may have failed or
		/// changed which invocation's parts are selected.
		/// </summary>
		public void UpdateDestinationIndex(FluentPart fluentPart, int producedIndex)
		{
			if (!(bool)_listenToChanges)
			{
				return;
			}

			if (!_fluentPartState.SelectedInvocationParts.Contains(fluentPart))
			{
				return;
			}

			if (!fluentPart.IsSelected)
			{
				UpdateSelectedPart(fluentPart);
			}

			if (!_fluentPartState.SelectedInvocationParts.Contains(fluentPart))
			{
				return;
			}

			using (_listenToChanges.ToggleIfDefault())
			{
				// Resolves the produced item to its node, then to the first source node that fed
				// it. Those give the part's source index, node and destination index.
				var nodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(fluentPart.OperationIndex, producedIndex);
				var sourceNode = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetOperationFirstSourceIdentifier(nodeIdentifier);
				fluentPart.UpdateLocation(sourceNode?.IndexInOperatorLambda, nodeIdentifier, nodeIdentifier?.IndexInOperatorLambda);
				UpdateDisplayedPartsBasedOnSelectedPart(fluentPart);
				UpdateAnnotations();
			}
		}

		/// <summary>
		/// Order matters. CanNavigateBack is read by the reachability steps, and reachability is
		/// reset to Reachable before being recomputed. Counts are set before the reachability
		/// checks that read DestinationCount. The exception pass runs last so it can still mark
		/// parts NotReachable.
		/// </summary>
		void UpdateDisplayedPartsBasedOnSelectedPart(FluentPart selectedPart)
		{
			UpdateCanNavigateBackProperty();
			ResetReachabilityProperty();
			UpdatePartsCount();

			if (selectedPart != null)
			{
				UpdateNotSelectedPartsIndexes(selectedPart);
				UpdateReachabilityForSelectedPart(selectedPart);
				UpdateErrorInfoForSelectedPart(selectedPart);
				UpdateReachabilityForNotSelectedParts(selectedPart);
			}

			UpdateExceptionInfoAndReachability();
		}

		/// <summary>
		/// Multi-part means a pinned part and a selected part at different operation indexes.
		/// </summary>
		bool IsMultiPartScenario() => _fluentPartState.PinnedPart != null && _fluentPartState.SelectedPart != null && _fluentPartState.PinnedPart.OperationIndex != _fluentPartState.SelectedPart.OperationIndex;

		void UpdateCanNavigateBackProperty()
		{
			var flowGraphAnalyzer = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer();

			foreach (var fluentPart in _fluentPartState.SelectedInvocationParts)
			{
				var operatorBehavior = flowGraphAnalyzer.Graph.GetOperatorBehavior(fluentPart.OperationIndex);
				// Parts without a recorded operator behavior cannot navigate back.
				fluentPart.CanNavigateBack = operatorBehavior?.CanNavigateBack ?? false;
			}
		}

		void ResetReachabilityProperty()
		{
			foreach (var fluentPart in _fluentPartState.SelectedInvocationParts)
			{
				fluentPart.Reachability = FluentPartReachability.Reachable;
			}
		}

		void UpdatePartsCount()
		{
			foreach (var fluentPart in _fluentPartState.SelectedInvocationParts)
			{
				// A null count from the graph is stored as 0, so later checks treat the part as
				// producing nothing.
				fluentPart.DestinationCount = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetResultsCount(fluentPart.OperationIndex);

				if (fluentPart.DestinationCount == null)
				{
					fluentPart.DestinationCount = 0;
				}
			}
		}

		/// <summary>
		/// Spreads the selected location outward in both directions, one neighbour at a time,
		/// recursing until the chain ends.
		/// </summary>
		void UpdateNotSelectedPartsIndexes(FluentPart selectedPart)
		{
			UpdatePreviousNotSelectedPartIndexes(selectedPart);
			UpdateNextNotSelectedPartIndexes(selectedPart);
		}

		/// <summary>
		/// Walks backwards from the selected part. Without a source index, every earlier part is
		/// cleared. Otherwise the previous part's destination becomes that source index and its
		/// source becomes the first index it consumed. Source 4 with consumed [2,3] gives the
		/// previous part source 2 and destination 4.
		/// </summary>
		void UpdatePreviousNotSelectedPartIndexes(FluentPart nextPart)
		{
			var previousPart = _fluentPartState.GetPreviousPart(nextPart);

			if (previousPart == null)
			{
				return;
			}

			if (nextPart.SourceIndex == null)
			{
				previousPart.UpdateLocation(null, null, null);
				UpdatePreviousNotSelectedPartIndexes(previousPart);
			}
			else
			{
				var intSourceIndex = nextPart.SourceIndex.Value;
				int? destinationIndex = null;
				var consumedIndexes = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetConsumedIndexes(previousPart.OperationIndex, intSourceIndex);

				if (consumedIndexes.Any())
				{
					destinationIndex = consumedIndexes.First();
				}

				var nodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(previousPart.OperationIndex, intSourceIndex);
				previousPart.UpdateLocation(destinationIndex, nodeIdentifier, intSourceIndex);
				UpdatePreviousNotSelectedPartIndexes(previousPart);
			}
		}

		/// <summary>
		/// Walks forwards. The next part's source is the previous part's destination, and its
		/// destination is the first index produced from it. Destination 4 with produced [7,8] gives
		/// the next part source 4 and destination 7. A null destination clears all later parts.
		/// </summary>
		void UpdateNextNotSelectedPartIndexes(FluentPart previousPart)
		{
			var nextPart = _fluentPartState.GetNextPart(previousPart);

			if (nextPart == null)
			{
				return;
			}

			if (previousPart.DestinationIndex == null)
			{
				nextPart.UpdateLocation(null, null, null);
				UpdateNextNotSelectedPartIndexes(nextPart);
			}
			else
			{
				var producedIndexes = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedIndexes(previousPart.OperationIndex, previousPart.DestinationIndex.Value).ToArray();
				int? firstProducedIndex = null;
				if (producedIndexes.Length > 0)
				{
					firstProducedIndex = producedIndexes[0];
				}

				var nextPartSourceIndex = previousPart.DestinationIndex.Value;
				var nodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetConsumedNodeIdentifier(nextPart.OperationIndex, nextPartSourceIndex);
				nextPart.UpdateLocation(nextPartSourceIndex, nodeIdentifier, firstProducedIndex);
				UpdateNextNotSelectedPartIndexes(nextPart);
			}
		}

		/// <summary>
		/// Only a selected part without a destination gets a new reachability here. A part with a
		/// destination stays Reachable from the reset.
		/// </summary>
		void UpdateReachabilityForSelectedPart(FluentPart selectedPart)
		{
			if (selectedPart.DestinationIndex != null)
			{
				return;
			}

			// Unknown when the operator cannot navigate back, or the part already has a source,
			// node or produced items. Only an empty part that can navigate back is checked against
			// its predecessor.
			if (!selectedPart.CanNavigateBack || selectedPart.SourceIndex != null || selectedPart.SelectedNodeIdentifier != null || 0 < selectedPart.DestinationCount)
			{
				selectedPart.Reachability = FluentPartReachability.Unknown;
			}
			else
			{
				var previousPart = _fluentPartState.GetPreviousPart(selectedPart);

				if (previousPart == null)
				{
					// NotReachable when there is no earlier part, or the earlier part has no
					// location and a zero or null count.
					selectedPart.Reachability = FluentPartReachability.NotReachable;
				}
				else if (previousPart.DestinationIndex == null && previousPart.SourceIndex == null && previousPart.SelectedNodeIdentifier == null && (previousPart.DestinationCount ?? 0) == 0)
				{
					selectedPart.Reachability = FluentPartReachability.NotReachable;
				}
				else
				{
					selectedPart.Reachability = FluentPartReachability.Unknown;
				}
			}
		}

		/// <summary>
		/// Flags the selected part as throwing only when its current destination resolves to the
		/// flow node where its operator recorded the exception. Otherwise it clears the error
		/// fields.
		/// </summary>
		void UpdateErrorInfoForSelectedPart(FluentPart selectedPart)
		{
			var operatorBehavior = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetOperatorBehavior(selectedPart.OperationIndex);

			if (selectedPart.DestinationIndex == null)
			{
				ResetErrorInfo(selectedPart);
			}
			else
			{
				var nodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(selectedPart.OperationIndex, selectedPart.DestinationIndex.Value);
				var lastProducedFlowNodeInLambda = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetFlowNodeByNodeIdentifier(nodeIdentifier);

				if (operatorBehavior.ExceptionThrown && lastProducedFlowNodeInLambda.Index == operatorBehavior.ExceptionNodeIndex)
				{
					selectedPart.SelectedIndexThrowException = true;
					selectedPart.ExceptionFullName = operatorBehavior.ExceptionFullName;
				}
				else
				{
					ResetErrorInfo(selectedPart);
				}
			}
		}

		void ResetErrorInfo(FluentPart fluentPart)
		{
			fluentPart.SelectedIndexThrowException = false;
			fluentPart.ExceptionFullName = null;
			fluentPart.ExceptionMessage = null;
		}

		/// <summary>
		/// A part that can navigate back starts the backward pass as known. Otherwise earlier parts
		/// are unknown when the selected part has no source index. The forward pass always starts
		/// as known.
		/// </summary>
		void UpdateReachabilityForNotSelectedParts(FluentPart selectedPart)
		{
			if (selectedPart.CanNavigateBack)
			{
				UpdateReachabilityForPreviousNotSelectedParts(selectedPart, false);
			}
			else
			{
				UpdateReachabilityForPreviousNotSelectedParts(selectedPart, selectedPart.SourceIndex == null);
			}

			UpdateReachabilityForNextNotSelectedParts(selectedPart, false);
		}

		/// <summary>
		/// Recurses backwards. reachabilityUnknown makes a previous part without a destination
		/// Unknown. When reachability is known, an empty previous part is NotReachable if the part
		/// before it is missing or empty, and Unknown otherwise. The result decides how the next
		/// step back is treated.
		/// </summary>
		void UpdateReachabilityForPreviousNotSelectedParts(FluentPart nextPart, bool reachabilityUnknown)
		{
			var previousPart = _fluentPartState.GetPreviousPart(nextPart);

			if (previousPart == null)
			{
				return;
			}

			var previousReachabilityUnknown = reachabilityUnknown && previousPart.DestinationIndex == null;
			// Also passed on when the previous part cannot navigate back and has no source,
			// because nothing beyond it can then be traced.
			var updateNextReachability = previousReachabilityUnknown || (!previousPart.CanNavigateBack && previousPart.SourceIndex == null);

			if (previousReachabilityUnknown)
			{
				previousPart.Reachability = FluentPartReachability.Unknown;
			}
			else if (!reachabilityUnknown && previousPart.DestinationIndex == null && previousPart.SourceIndex == null && previousPart.SelectedNodeIdentifier == null && (previousPart.DestinationCount ?? 0) == 0)
			{
				// Two empty parts in a row, or an empty first part, mean nothing flowed through,
				// so the parts before them are treated as known.
				var partBeforePreviousPart = _fluentPartState.GetPreviousPart(previousPart);

				if (partBeforePreviousPart == null)
				{
					previousPart.Reachability = FluentPartReachability.NotReachable;
					updateNextReachability = false;
				}
				else if (partBeforePreviousPart.DestinationIndex == null && partBeforePreviousPart.SourceIndex == null && partBeforePreviousPart.SelectedNodeIdentifier == null && (partBeforePreviousPart.DestinationCount ?? 0) == 0)
				{
					previousPart.Reachability = FluentPartReachability.NotReachable;
					updateNextReachability = false;
				}
				else
				{
					previousPart.Reachability = FluentPartReachability.Unknown;
					updateNextReachability = true;
				}
			}

			UpdateReachabilityForPreviousNotSelectedParts(previousPart, updateNextReachability);
		}

		/// <summary>
		/// Recurses forwards. A part without a destination is Unknown when it cannot navigate back
		/// or when an earlier part was Unknown. When reachability is known, a part with no location
		/// at all is NotReachable.
		/// </summary>
		void UpdateReachabilityForNextNotSelectedParts(FluentPart previousPart, bool reachabilityUnknown)
		{
			var nextPart = _fluentPartState.GetNextPart(previousPart);

			if (nextPart == null)
			{
				return;
			}

			var updateNextReachability = false;

			if ((!nextPart.CanNavigateBack || reachabilityUnknown) && nextPart.DestinationIndex == null)
			{
				updateNextReachability = true;
			}

			if (updateNextReachability)
			{
				nextPart.Reachability = FluentPartReachability.Unknown;
			}
			else if (!reachabilityUnknown)
			{
				if (nextPart.DestinationIndex == null && nextPart.SourceIndex == null && nextPart.SelectedNodeIdentifier == null)
				{
					nextPart.Reachability = FluentPartReachability.NotReachable;
					updateNextReachability = false;
				}
			}

			UpdateReachabilityForNextNotSelectedParts(nextPart, updateNextReachability);
		}

		/// <summary>
		/// Visits the selected invocation's parts in operation order. The first part whose produced
		/// node is its operator's exception node is flagged. Every later part, and any part whose
		/// destination resolves to no node, becomes NotReachable. With parts 0, 1 and 2 and part 1
		/// throwing, part 2 is NotReachable.
		/// </summary>
		void UpdateExceptionInfoAndReachability()
		{
			FluentPart partWithException = null;

			foreach (var fluentPart in _fluentPartState.SelectedInvocationParts.OrderBy(p => p.OperationIndex))
			{
				if (fluentPart.DestinationIndex == null)
				{
					if (partWithException == null)
					{
						ResetErrorInfo(fluentPart);
					}
					else
					{
						fluentPart.SelectedIndexThrowException = false;
						fluentPart.ExceptionFullName = null;
						fluentPart.Reachability = FluentPartReachability.NotReachable;
					}

					continue;
				}

				var lastProducedNodeIdentifier = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetProducedNodeIdentifier(fluentPart.OperationIndex, fluentPart.DestinationIndex.Value);

				if (lastProducedNodeIdentifier == null)
				{
					fluentPart.Reachability = FluentPartReachability.NotReachable;
					continue;
				}

				var lastProducedFlowNodeInLambda = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().GetFlowNodeByNodeIdentifier(lastProducedNodeIdentifier);
				var operatorBehavior = _fluentPartState.GetOrCeateSelectedLinqGraphAnalyzer().Graph.GetOperatorBehavior(fluentPart.OperationIndex);

				if (operatorBehavior.ExceptionThrown && lastProducedFlowNodeInLambda.Index == operatorBehavior.ExceptionNodeIndex)
				{
					partWithException = fluentPart;
					fluentPart.SelectedIndexThrowException = true;
					fluentPart.ExceptionFullName = operatorBehavior.ExceptionFullName;
				}
				else if (partWithException != null)
				{
					fluentPart.Reachability = FluentPartReachability.NotReachable;
					ResetErrorInfo(fluentPart);
				}
				else
				{
					ResetErrorInfo(fluentPart);
				}
			}

			// Shows the exception annotation if some part threw, and clears it otherwise.
			AnnotateFluentPartException(partWithException);
		}

		/// <summary>
		/// Removes every part's location, not just the selected invocation's, then refreshes all
		/// annotations.
		/// </summary>
		void ClearCodeAnnotation()
		{
			foreach (var fluentPart in _fluentPartState.Parts)
			{
				fluentPart.UpdateLocation(null, null, null);
			}

			UpdateAnnotations();
		}

		/// <summary>
		/// Parts refresh first so the colorizers and code annotation read their current locations.
		/// </summary>
		public void UpdateAnnotations()
		{
			RefreshAllParts();
			ShowColorizers();
			AnnotateCode();
		}

		void RefreshAllParts()
		{
			foreach (var part in _fluentPartState.Parts)
			{
				part.Refresh();
			}
		}

		void AnnotateFluentPartException(FluentPart partWithException)
		{
			if (partWithException != null)
			{
				_fluentPartState.SelectedInvocationParts?.FirstOrDefault(p => p.OperationIndex == partWithException.OperationIndex + 1);
				_fluentExceptionAnnotator.Annotate();
			}
			else
			{
				_fluentExceptionAnnotator.ClearAnnotation();
			}
		}

		void ShowColorizers()
		{
			if (_fluentPartState.SelectedPart == null)
			{
				_fluentColorizer.ClearAnnotation();
			}
			else
			{
				_fluentColorizer.Annotate();
			}
		}

		/// <summary>
		/// Code is annotated only when the selected part has a node identifier. In every other case
		/// existing annotations are removed.
		/// </summary>
		void AnnotateCode()
		{
			var selectedFluentPart = _fluentPartState.SelectedPart;

			if (selectedFluentPart == null)
			{
				_codeAnnotationService.ClearAll();
				return;
			}

			if (selectedFluentPart.SelectedNodeIdentifier == null)
			{
				_codeAnnotationService.ClearAll();
				return;
			}

			_codeAnnotationService.Annotate(selectedFluentPart.SelectedNodeIdentifier);
		}

		/// <summary>
		/// Deselects first, through the normal path, then deactivates the state while the updating
		/// flag is toggled.
		/// </summary>
		public void Mute()
		{
			UpdateSelectedPart(null);

			using (_updatingSelectedPartFlag.ToggleIfDefault())
			{
				_fluentPartState.Deactivate();
			}
		}

		/// <summary>
		/// Evaluators are disposed before the map is cleared so no pending evaluation survives. The
		/// probe-load flags are left untouched.
		/// </summary>
		public void ClearAll()
		{
			foreach (var invocationPartsEvaluator in _invocationToEvaluatorsMapping.Values)
			{
				invocationPartsEvaluator.Dispose();
			}

			_fluentPartDataTipSharedState.Clear();
			_invocationToEvaluatorsMapping.Clear();
			_fluentPartState.ClearAll();
			_fluentExceptionAnnotator.ClearAnnotation();
			_codeAnnotationService.ClearAll();
			_fluentColorizer.ClearAnnotation();
			_flowExecutionService.ClearCache();
			_highlightColorizer.ClearAnnotation();
		}

		/// <summary>
		/// Evaluates one invocation's flow-tracer expression in the debuggee and writes the
		/// resulting counts, exception data and evaluation state into that invocation's parts.
		/// </summary>
		class InvocationPartsEvaluator : IDisposable
		{
			readonly SyntaxNode _operationCounterSyntaxNode;
			readonly ExpressionValuesObtainerFactory _expressionValuesObtainerFactory;
			readonly IFluentExceptionAnnotator _fluentExceptionAnnotator;
			readonly CompleteExpressionViewModelRepository _compleatExpressionViewModelRepository;
			readonly IEnumerable<FluentPart> _parts;
			/// <summary>
			/// When not blank, Evaluate skips the debuggee and sets this message as the error on
			/// every part.
			/// </summary>
			readonly string _errorMessage;
			/// <summary>
			/// At most one obtainer is kept. Each result handler and each new Evaluate detaches and
			/// disposes the previous one.
			/// </summary>
			ExpressionValuesObtainer _expressionValuesObtainer;

			public InvocationPartsEvaluator(
				SyntaxNode operationCounterSyntaxNode, ExpressionValuesObtainerFactory expressionValuesObtainerFactory, IFluentExceptionAnnotator fluentExceptionAnnotator,
				CompleteExpressionViewModelRepository compleatExpressionViewModelRepository, IEnumerable<FluentPart> parts, string errorMessage = null)
			{
				_operationCounterSyntaxNode = operationCounterSyntaxNode;
				_expressionValuesObtainerFactory = expressionValuesObtainerFactory;
				_fluentExceptionAnnotator = fluentExceptionAnnotator;
				_compleatExpressionViewModelRepository = compleatExpressionViewModelRepository;
				_parts = parts;
				_errorMessage = errorMessage;
			}

			/// <summary>
			/// The previous obtainer is detached and disposed first, so a late result from an
			/// earlier evaluation cannot overwrite the parts.
			/// </summary>
			public void Evaluate(string filePath)
			{
				var expressionValuesObtainer = _expressionValuesObtainer;
				if (expressionValuesObtainer != null)
				{
					expressionValuesObtainer.ExpressionValuesObtained -= ExpressionValuesObtainerOnExpressionValuesObtained;
					expressionValuesObtainer?.Dispose();
				}

				if (!string.IsNullOrWhiteSpace(_errorMessage))
				{
					foreach (var fluentPart in _parts)
					{
						fluentPart.UpdateError(_errorMessage);
					}

					return;
				}

				// The tracer node's full text, with a suffix appended, is sent as the single
				// expression in the sequence.
				var expressionToEvaluate = _operationCounterSyntaxNode.ToFullString() + " ,nse";
				_expressionValuesObtainer = _expressionValuesObtainerFactory.Create(filePath, expressionToEvaluate.Yield(), false, 400);
				_expressionValuesObtainer.ExpressionValuesObtained += ExpressionValuesObtainerOnExpressionValuesObtained;
			}

			/// <summary>
			/// Handles only one result: it detaches and disposes the obtainer. No result, a
			/// non-DebugValue, or a blank raw string clears the parts. A timed-out invalid value
			/// marks them timed out. Other invalid values and thrown exceptions become part errors.
			/// Anything else is parsed as trace counters.
			/// </summary>
			void ExpressionValuesObtainerOnExpressionValuesObtained(object sender, ExpressionValuesObtainedArgs e)
			{
				var expressionValuesObtainer = _expressionValuesObtainer;
				if (expressionValuesObtainer != null)
				{
					expressionValuesObtainer.ExpressionValuesObtained -= ExpressionValuesObtainerOnExpressionValuesObtained;
					expressionValuesObtainer.Dispose();
				}

				var expressionWithValue = e.ExpressionWithValues.FirstOrDefault();

				if (expressionWithValue == null)
				{
					ClearPartViewModelsResults();
					return;
				}

				var dataValue = expressionWithValue.Value;
				var dataValueAsInvalidDataValue = dataValue as ProfilingServerShared.InvalidDataValue;

				if (dataValueAsInvalidDataValue != null)
				{
					Logger.SolvaVex.Warn($"Failed to evaluate LINQ trace method:\r\n{_operationCounterSyntaxNode}\r\nError Message:\r\n{dataValueAsInvalidDataValue}");

					if (dataValueAsInvalidDataValue.HasTimedOut)
					{
						OnTimeOutWhileEvaluating();
						return;
					}

					OnErrorWhileEvaluating(dataValue.ToString());
					return;
				}

				var debugValue = dataValue as DebugValue;

				if (debugValue == null)
				{
					ClearPartViewModelsResults();
					return;
				}

				if (debugValue.RepresentsThrownException)
				{
					OnErrorWhileEvaluating(debugValue.ToString());
					return;
				}

				var rawString = debugValue.GetRawString();

				if (string.IsNullOrWhiteSpace(rawString))
				{
					ClearPartViewModelsResults();
					return;
				}

				UpdateParts(rawString);
			}

			/// <summary>
			/// Each path below ends by asking the repository for an update so views pick up the
			/// changed parts.
			/// </summary>
			void ClearPartViewModelsResults()
			{
				foreach (var fluentPart in _parts)
				{
					fluentPart.DestinationCount = null;
					fluentPart.SelectedIndexThrowException = false;
					fluentPart.Evaluation = FluentPartEvaluation.Empty;
				}

				_fluentExceptionAnnotator.ClearAnnotation();
				_compleatExpressionViewModelRepository.RequestUpdate();
			}

			void OnTimeOutWhileEvaluating()
			{
				foreach (var fluentPart in _parts)
				{
					fluentPart.UpdateTimeOut();
				}

				_fluentExceptionAnnotator.ClearAnnotation();
				_compleatExpressionViewModelRepository.RequestUpdate();
			}

			void OnErrorWhileEvaluating(string errorMessage)
			{
				foreach (var fluentPart in _parts)
				{
					fluentPart.UpdateError(errorMessage);
				}

				_fluentExceptionAnnotator.ClearAnnotation();
				_compleatExpressionViewModelRepository.RequestUpdate();

				ErrorNotificationLogger.LogErrorWithoutShowingErrorNotificationUI($"Error while getting Fluent trace results from debuggee. \n{errorMessage}");
			}

			/// <summary>
			/// Parses the raw counter string into trace info keyed by operation index.
			/// </summary>
			void UpdateParts(string counterAsString)
			{
				_fluentExceptionAnnotator.ClearAnnotation();
				var partsTraceInfos = FlowTracer.ParseIndexes(counterAsString);
				UpdatePartByTraceInfo(partsTraceInfos);
			}

			/// <summary>
			/// A part missing from the trace has its counts and exception fields reset. The
			/// throwing flag is overwritten only when the exception type can be reliably predicted;
			/// otherwise it keeps its earlier value. Every part, including missing ones, is marked
			/// Ok.
			/// </summary>
			void UpdatePartByTraceInfo(Dictionary<int, TraceInfo> partsTraceInfos)
			{
				foreach (var fluentPart in _parts)
				{
					if (partsTraceInfos.TryGetValue(fluentPart.OperationIndex, out TraceInfo traceInfo))
					{
						fluentPart.DestinationCount = traceInfo.NumberOfItems;

						if (VilUtils.ExceptionCanBeReliablyPredicted(traceInfo.ExceptionFullName))
						{
							fluentPart.SelectedIndexThrowException = traceInfo.HasException;
						}

						if (fluentPart.SelectedIndexThrowException)
						{
							fluentPart.ExceptionFullName = traceInfo.ExceptionType;
							fluentPart.ExceptionMessage = traceInfo.ExceptionMessage;

							_fluentExceptionAnnotator.Annotate();
						}
						else
						{
							fluentPart.ExceptionFullName = null;
						}
					}
					else
					{
						fluentPart.DestinationCount = null;
						fluentPart.SelectedIndexThrowException = false;
						fluentPart.ExceptionFullName = null;
						fluentPart.ExceptionMessage = null;
					}

					fluentPart.Evaluation = FluentPartEvaluation.Ok;
				}

				_compleatExpressionViewModelRepository.RequestUpdate();
			}

			public void Dispose()
			{
				_expressionValuesObtainer?.Dispose();
			}
		}
	}
}
